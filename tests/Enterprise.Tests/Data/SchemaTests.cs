/*
 * Checks that the fixture's schema setup can run again without applying anything new, and that
 * encryption works with the key kept in the database.
 */
using System.Threading.Tasks;
using Xunit;

namespace Enterprise.Tests.Data;

[Collection("Data")]
public class SchemaTests(DataFixture db)
{
    [Fact]
    public async Task Both_databases_are_created_from_master_and_a_second_run_applies_nothing()
    {
        Assert.True(db.PaymentsReady);
        Assert.True(db.AuthReady);
        // At least three schema versions are recorded after creation.
        var versions = db.Scalar(db.PaymentsDb, "SELECT COUNT(*) FROM [dbo].[SchemaVersion]");
        Assert.True((int)versions! >= 3);

        // Running the initializer a second time still reports success.
        Assert.True(await db.Initializer.EnsurePaymentsDatabaseAsync());
        Assert.True(await db.Initializer.EnsureAuthDatabaseAsync());

        Assert.Equal(versions, db.Scalar(db.PaymentsDb, "SELECT COUNT(*) FROM [dbo].[SchemaVersion]"));
        // Exactly one encryption key is active.
        Assert.Equal(1, db.Scalar(db.PaymentsDb, "SELECT COUNT(*) FROM pay.EncryptionConfig WHERE IsActive = 1"));
        // The options set right after creating the auth database are kept (DISABLE_BROKER).
        Assert.Equal(false, db.Scalar("master", $"SELECT is_broker_enabled FROM sys.databases WHERE name = N'{db.AuthDb}'"));
        // A non-null scalar shows that the named index exists on AuditLog.
        Assert.NotNull(db.Scalar(db.AuthDb, "SELECT 1 FROM sys.indexes WHERE name = 'IX_AuditLog_AttemptedUsername_CreatedAtUtc' AND object_id = OBJECT_ID('AuditLog')"));
    }

    [Fact]
    public void Encryption_round_trips_with_the_key_kept_in_the_database()
    {
        var cipher = db.Encryption.Encrypt("clave-secreta");
        Assert.NotEqual("clave-secreta", cipher);
        Assert.NotEqual(cipher, db.Encryption.Encrypt("clave-secreta"));   // random IV per value
        // A new instance built from the same configuration can decrypt, so the key does not live
        // only in the first instance.
        var fresh = new Jalsanix.Payments.Infrastructure.SqlServer.Services.DataEncryptionService(db.Configuration);
        Assert.Equal("clave-secreta", fresh.Decrypt(cipher));
    }
}
