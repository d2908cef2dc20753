/*
 * Hangfire entry point that passes a payment id to the Clip provider for processing.
 */
using Jalsanix.Payments.Abstractions.Interfaces;
using System.ComponentModel;
using Hangfire;

namespace Jalsanix.Payments.Service.Jobs;

public class ClipPaymentJob
{
    private readonly Jalsanix.Payments.Providers.Clip.Interfaces.IClipPaymentsProvider _provider;

    public ClipPaymentJob(Jalsanix.Payments.Providers.Clip.Interfaces.IClipPaymentsProvider provider)
    {
        _provider = provider;
    }

    /// <summary>
    /// With zero retries, a run that throws goes straight to Failed. The {0} in the display name
    /// shows the payment id in the dashboard.
    /// </summary>
    [AutomaticRetry(Attempts = 0)]
    [DisplayName("Clip Payment Processing {0}")]
    public async Task ProcessPayment(Guid paymentId, CancellationToken cancellationToken)
    {
        await _provider.ProcessPaymentAsync(paymentId, cancellationToken);
    }
}
