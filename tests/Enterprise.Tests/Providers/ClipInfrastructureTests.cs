/*
 * Tests the Clip data layer through the PaymentsDbFixture service container, which is shared by
 * the "ProvidersDb" collection. Each test creates its own DI scope and resolves its services from
 * that scope. The tests cover applying the schema scripts once, saving config encrypted with POS
 * codes padded to two digits, and the transaction lifecycle with one open payment per terminal
 * plus the timeout reaper. ScalarAsync reads stored values directly, outside the services, to show
 * what is really in the tables.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Jalsanix.Payments.Abstractions.Interfaces;
using Jalsanix.Payments.Abstractions.Models;
using Xunit;

namespace Enterprise.Tests.Providers;

[Collection("ProvidersDb")]
public class ClipInfrastructureTests
{
    private readonly PaymentsDbFixture _db;

    public ClipInfrastructureTests(PaymentsDbFixture db) => _db = db;

    private async Task<object> ScalarAsync(string sql)
    {
        // Opens a new connection for each query, to the fixture's payments database with a fixed
        // login.
        await using var conn = new SqlConnection($"Server=127.0.0.1;Database={_db.PaymentsDbName};User ID=postgres;Password=postgres;");
        await conn.OpenAsync();
        await using var cmd = new SqlCommand(sql, conn);
        return await cmd.ExecuteScalarAsync();
    }

    [Fact]
    public async Task InitializeAsync_applies_the_clip_scripts_once()
    {
        using var scope = _db.Services.CreateScope();
        Assert.True(await scope.ServiceProvider.GetRequiredService<IDbSchemaInitializer>().InitializeAsync());

        // Convert.ToInt32 accepts whatever numeric type the COUNT(*) scalar comes back as. A count
        // of 1 shows the script was recorded once.
        Assert.Equal(1, Convert.ToInt32(await ScalarAsync("SELECT COUNT(*) FROM [dbo].[ClipSchemaVersion]")));
        Assert.Equal("001_ClipSchema", await ScalarAsync("SELECT ScriptName FROM [dbo].[ClipSchemaVersion] WHERE Version = 1"));
    }

    [Fact]
    public async Task Config_is_saved_encrypted_and_read_back_by_two_digit_pos()
    {
        using var scope = _db.Services.CreateScope();
        var ops = scope.ServiceProvider.GetRequiredService<IClipPaymentsOperations>();

        // The second save uses "07" and reading "7" returns its serial "SN-7B", so "7" and "07"
        // refer to the same row and the later save replaces the earlier one.
        Assert.True(await ops.SaveClipConfigAsync(new ClipPaymentConfig { PosCode = "7", SerialNumberPos = "SN-7", ApiKey = "key-7", ApiSecret = "secret-7", PollingIntervalSeconds = 2 }));
        Assert.True(await ops.SaveClipConfigAsync(new ClipPaymentConfig { PosCode = "07", SerialNumberPos = "SN-7B", ApiKey = "key-7", ApiSecret = "secret-7" }));

        var config = await ops.GetClipConfigAsync("7");
        Assert.Equal(("07", "SN-7B", "key-7", "secret-7", "https://api.payclip.io"), (config.PosCode, config.SerialNumberPos, config.ApiKey, config.ApiSecret, config.ApiBaseUrl));
        // The stored ApiKey differs from the plaintext, while the read above returned "key-7", so
        // the key is encrypted in the table.
        Assert.NotEqual("key-7", await ScalarAsync("SELECT ApiKey FROM clip.ClipConfig WHERE PosCode = '07'"));
        Assert.Contains("07", await ops.GetConfiguredClipPosListAsync());
        // The three-digit code "100" matches no saved config and gives null.
        Assert.Null(await ops.GetClipConfigAsync("100"));
    }

    [Fact]
    public async Task Transaction_lifecycle_holds_one_open_payment_per_terminal()
    {
        using var scope = _db.Services.CreateScope();
        var ops = scope.ServiceProvider.GetRequiredService<IClipPaymentsOperations>();
        var providerId = await ops.GetOrSeedProviderAsync("CLIP", "Clip");
        Assert.Equal(providerId, await ops.GetOrSeedProviderAsync("CLIP", "Clip"));
        var terminalId = await ops.GetOrSeedTerminalAsync("21", "DEFAULT");
        Assert.Equal("21", await ops.GetTerminalCodeAsync(terminalId));

        // Each call uses a new creation time, so only the idempotency key sets one transaction
        // apart from another.
        ClipPaymentTransaction NewTxn(string key) => new()
        {
            ProviderId = providerId, TerminalId = terminalId, Operation = 1, Amount = 99.5m, PosCode = "21",
            IdempotencyKey = key, CreatedAtUtc = DateTime.UtcNow
        };
        var lockKey = $"ClipTerminal_{terminalId}";
        var first = await ops.TryCreateClipTransactionAsync(NewTxn("k-21-a"), lockKey);
        Assert.NotEqual(Guid.Empty, first);
        // While "k-21-a" is open, a second transaction under the same lock key is refused and
        // returns Guid.Empty.
        Assert.Equal(Guid.Empty, await ops.TryCreateClipTransactionAsync(NewTxn("k-21-b"), lockKey));
        Assert.Equal(first, (await ops.GetActiveClipTransactionByTerminalAsync(terminalId)).PaymentId);

        var attemptId = await ops.CreateClipPaymentAttemptAsync(new ClipPaymentAttempt { PaymentId = first, AttemptNo = 1, StartedAtUtc = DateTime.UtcNow });
        // "pp-21" is later the lookup key and comes back as PinpadRequestId, while authCode
        // "tx-21" comes back as TransactionId.
        Assert.True(await ops.UpdateClipTransactionProviderTxnIdAsync(first, "pp-21"));
        Assert.True(await ops.UpdateClipTransactionResultAsync(first, (int)PaymentStatus.Approved, "APPROVED", DateTime.UtcNow, authCode: "tx-21"));
        Assert.True(await ops.UpdateClipTransactionAttemptResultAsync(attemptId, (int)PaymentStatus.Approved, DateTime.UtcNow));

        var done = await ops.GetClipTransactionByProviderTxnIdAsync("pp-21");
        // Status 100 is the Approved value used throughout these tests.
        Assert.Equal((first, 100, "tx-21", "pp-21"), (done.PaymentId, done.Status, done.TransactionId, done.PinpadRequestId));
        Assert.NotNull(done.ElapsedMs);
        Assert.Equal(first, (await ops.GetClipTransactionByIdempotencyKeyAsync("k-21-a")).PaymentId);

        // The terminal is free again; an open payment past the reaper's timeout becomes Timeout (400).
        var second = await ops.TryCreateClipTransactionAsync(NewTxn("k-21-c"), lockKey);
        Assert.NotEqual(Guid.Empty, second);
        // A timeout of -60 makes every open transaction count as expired. The count can be above 1
        // because the database is shared across the collection.
        Assert.True(await ops.MarkTimedOutClipTransactionsAsync(-60) >= 1);
        Assert.Equal((int)PaymentStatus.Timeout, (await ops.GetClipTransactionAsync(second)).Status);
        // The Approved transaction is left at 100 by the reaper.
        Assert.Equal(100, (await ops.GetClipTransactionAsync(first)).Status);
    }
}
