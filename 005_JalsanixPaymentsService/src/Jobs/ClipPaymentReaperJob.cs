/*
 * Hangfire job that asks the Clip database operations to mark transactions older than a timeout as
 * timed out, and logs how many were reaped.
 */
using Jalsanix.Payments.Abstractions.Interfaces;
using System.ComponentModel;
using Hangfire;

namespace Jalsanix.Payments.Service.Jobs;

public class ClipPaymentReaperJob
{
    private readonly IClipPaymentsOperations _db;
    private readonly ILogger<ClipPaymentReaperJob> _logger;
    private readonly IConfiguration _configuration;

    public ClipPaymentReaperJob(IClipPaymentsOperations db, ILogger<ClipPaymentReaperJob> logger, IConfiguration configuration)
    {
        _db = db;
        _logger = logger;
        _configuration = configuration;
    }

    [DisplayName("Clip Payment Timeout Reaper")]
    [AutomaticRetry(Attempts = 0)]
    public async Task CheckTimeouts(CancellationToken cancellationToken)
    {
        // The timeout in seconds comes from ClipPayments:ReaperTimeoutSeconds and falls back to
        // 180 when the key is absent. A setting of 300 is passed as 300.
        var timeoutSeconds = _configuration.GetValue<int?>("ClipPayments:ReaperTimeoutSeconds") ?? 180;

        int count;
        var result = await _db.MarkTimedOutClipTransactionsAsync(timeoutSeconds);
        count = result;
        // A run that reaps nothing writes no log; with retries disabled, a failed run is not
        // repeated.
        if (count > 0)
        {
            _logger.LogWarning("Reaped {Count} timed out Clip transactions.", count);
        }
    }
}
