/*
 * Hangfire job that asks the payment database operations to mark transactions past a fixed limit
 * as timed out, and warns with the count.
 */
using Jalsanix.Payments.Abstractions.Interfaces;
using System.ComponentModel;
using Hangfire;

namespace Jalsanix.Payments.Service.Jobs;

public class PaymentReaperJob
{
    private readonly IDbPaymentsOperations _db;
    private readonly ILogger<PaymentReaperJob> _logger;

    public PaymentReaperJob(IDbPaymentsOperations db, ILogger<PaymentReaperJob> logger)
    {
        _db = db;
        _logger = logger;
    }

    [DisplayName("Payment Timeout Reaper")]
    [AutomaticRetry(Attempts = 0)]
    public async Task CheckTimeouts(CancellationToken cancellationToken)
    {
        int count;
        var result = await _db.MarkTimedOutTransactionsAsync(120); // 120s timeout
        count = result;
        // A run that reaps nothing produces no log entry, and with retries disabled, a failed run
        // is not repeated.
        if (count > 0)
        {
            _logger.LogWarning("Reaped {Count} timed out transactions.", count);
        }
    }
}
