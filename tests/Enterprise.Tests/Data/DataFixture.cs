/*
 * Creates both databases once for the "Data" collection, so every test class in that collection
 * works against the same pair. The constructor builds an in-memory configuration with unique
 * database names and runs the schema initializer synchronously, which means the readiness flags
 * are known before any test runs. Tests then get fresh repository instances and raw scalar queries
 * from it, and Dispose drops both databases.
 */
using System;
using System.Collections.Generic;
using Jalsanix.Payments.Infrastructure.SqlServer.Classes;
using Jalsanix.Payments.Infrastructure.SqlServer.Services;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Enterprise.Tests.Data;

/// <summary>
/// Both databases of a run, created from master by the project's DbSchemaInitializer on the local
/// PostgreSQL through stubs/SqlServer, under names of their own; dropped at the end.
/// </summary>
public sealed class DataFixture : IDisposable
{
    /// <summary>
    /// Also the base for Scalar, which only swaps in the catalog.
    /// </summary>
    public const string Master = "Server=localhost;Database=master;Integrated Security=true;TrustServerCertificate=True;Encrypt=False";
    /// <summary>
    /// The 8-hex-digit GUID suffix keeps database names from colliding between runs.
    /// </summary>
    public readonly string PaymentsDb = "BDPayments_T" + Guid.NewGuid().ToString("N")[..8];
    public readonly string AuthDb = "BDAuth_T" + Guid.NewGuid().ToString("N")[..8];
    public readonly IConfiguration Configuration;
    public readonly DbSchemaInitializer Initializer;
    public readonly DataEncryptionService Encryption;
    public readonly bool PaymentsReady, AuthReady;

    public DataFixture()
    {
        // The repositories and the initializer read only these in-memory keys, with no file or
        // environment source.
        Configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionStrings:Payments"] = Master,
            ["PaymentsDbName"] = PaymentsDb,
            ["AuthDbName"] = AuthDb,
            ["DbPath"] = "/nonexistent",
        }).Build();
        Initializer = new DbSchemaInitializer(NullLogger<DbSchemaInitializer>.Instance, Configuration);
        // A constructor cannot await, so the result is waited on synchronously. Failure is kept as
        // a flag instead of an exception, and SchemaTests asserts the flag.
        PaymentsReady = Initializer.EnsurePaymentsDatabaseAsync().GetAwaiter().GetResult();
        AuthReady = Initializer.EnsureAuthDatabaseAsync().GetAwaiter().GetResult();
        // Built only after both databases exist.
        Encryption = new DataEncryptionService(Configuration);
    }

    public DbPaymentsOperations Payments() => new(NullLogger<DbPaymentsOperations>.Instance, Configuration, Encryption);
    public SqlAuthRepository Auth() => new(NullLogger<SqlAuthRepository>.Instance, Configuration);

    public object? Scalar(string database, string sql)
    {
        // Opens a new connection for each call, with InitialCatalog set to the database that was
        // asked for.
        using var conn = new SqlConnection(new SqlConnectionStringBuilder(Master) { InitialCatalog = database }.ConnectionString);
        conn.Open();
        using var cmd = new SqlCommand(sql, conn);
        return cmd.ExecuteScalar();
    }

    public void Dispose()
    {
        // Pooled connections into the test databases are closed first, because SQL Server refuses
        // DROP DATABASE while a database is in use.
        SqlConnection.ClearAllPools();
        using var conn = new SqlConnection(Master);
        conn.Open();
        foreach (var db in new[] { PaymentsDb, AuthDb })
        {
            // IF EXISTS lets disposal pass over a database that was never created.
            using var cmd = new SqlCommand($"DROP DATABASE IF EXISTS [{db}]", conn);
            cmd.ExecuteNonQuery();
        }
    }
}

/// <summary>
/// Binds the fixture to every class marked [Collection("Data")], so all of them share one instance.
/// </summary>
[CollectionDefinition("Data")]
public sealed class DataCollection : ICollectionFixture<DataFixture> { }
