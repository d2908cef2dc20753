/*
 * Takes one terminal through a full payment on the shared Data databases. Provider and terminal
 * seeding must be idempotent, and a per-terminal lock allows only one open payment. The open
 * payment moves through Processing and an attempt to Approved, and then the timeout reaper marks
 * an abandoned payment while leaving the completed one alone.
 */
using System;
using System.Threading.Tasks;
using Jalsanix.Payments.Abstractions.Models;
using Xunit;

namespace Enterprise.Tests.Data;

[Collection("Data")]
public class PaymentTransactionTests(DataFixture db)
{
    /// <summary>
    /// Builds a sale for 10 with operation 1; callers choose the idempotency key and the creation
    /// time.
    /// </summary>
    private static PaymentTransaction Sale(int providerId, Guid terminalId, string key, DateTime created) => new()
    {
        ProviderId = providerId, TerminalId = terminalId, Operation = 1, Amount = 10m, IdempotencyKey = key, CreatedAtUtc = created,
    };

    [Fact]
    public async Task A_terminal_takes_one_active_payment_which_then_completes_or_times_out()
    {
        var ops = db.Payments();
        var providerId = await ops.GetOrSeedProviderAsync("EVO", "Evo Payments");
        Assert.True(providerId > 0);
        // A second call with the same code returns the same id instead of adding a row.
        Assert.Equal(providerId, await ops.GetOrSeedProviderAsync("EVO", "Evo Payments"));
        var terminal = await ops.GetOrSeedTerminalAsync("41", "DEFAULT");
        Assert.Equal(terminal, await ops.GetOrSeedTerminalAsync("41", "DEFAULT"));
        Assert.Equal("41", await ops.GetTerminalCodeAsync(terminal));

        var lockKey = $"EvoTerminal_{terminal}";
        var first = await ops.TryCreatePaymentTransactionAsync(Sale(providerId, terminal, "k1", DateTime.UtcNow), lockKey);
        Assert.NotEqual(Guid.Empty, first);
        // While "k1" is still open, a second payment under the same lock key is refused and
        // returns Guid.Empty.
        Assert.Equal(Guid.Empty, await ops.TryCreatePaymentTransactionAsync(Sale(providerId, terminal, "k2", DateTime.UtcNow), lockKey));
        Assert.Equal(first, (await ops.GetActivePaymentByTerminalAsync(terminal))!.PaymentId);
        Assert.Equal(first, (await ops.GetPaymentByIdempotencyKeyAsync("k1", terminal, 1))!.PaymentId);

        Assert.True(await ops.UpdatePaymentResultAsync(first, (int)PaymentStatus.Processing, "Processing", null));
        var attempt = await ops.CreatePaymentAttemptAsync(new PaymentAttempt { PaymentId = first, AttemptNo = 1, StartedAtUtc = DateTime.UtcNow });
        Assert.True(await ops.UpdatePaymentAttemptResultAsync(attempt, (int)PaymentStatus.Approved, DateTime.UtcNow.AddSeconds(2)));
        Assert.True(await ops.UpdatePaymentResultAsync(first, (int)PaymentStatus.Approved, "APROBADA", DateTime.UtcNow.AddSeconds(3), "900123", "AUTH7"));

        var done = await ops.GetPaymentTransactionByTrackingNumberAsync("900123");
        Assert.Equal(first, done!.PaymentId);
        Assert.Equal((int)PaymentStatus.Approved, done.Status);
        Assert.Equal("AUTH7", done.CorrelationId);
        // Creation is at "now" and completion at now + 3 s, so about 3000 ms is expected; the
        // range from 2500 to 4000 allows for timing slack.
        Assert.InRange(done.ElapsedMs!.Value, 2500, 4000);
        // An Approved payment is no longer the terminal's active one.
        Assert.Null(await ops.GetActivePaymentByTerminalAsync(terminal));

        // An abandoned payment is timed out by the reaper; a completed one is left alone.
        var stale = await ops.CreatePaymentTransactionAsync(Sale(providerId, terminal, "k3", DateTime.UtcNow.AddMinutes(-10)));
        // With a threshold of 120, the 10-minute-old open payment counts as stale, and exactly one
        // row changes because "k1" is already Approved.
        Assert.Equal(1, await ops.MarkTimedOutTransactionsAsync(120));
        Assert.Equal((int)PaymentStatus.Timeout, (await ops.GetPaymentTransactionAsync(stale))!.Status);
        Assert.Equal((int)PaymentStatus.Approved, (await ops.GetPaymentTransactionByIdempotencyKeyGlobalAsync("k1"))!.Status);
    }
}
