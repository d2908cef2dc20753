/*
 * Hangfire entry points for the Evo provider. One runs a sale for a payment id; the other two
 * cancel or reprint a transaction by tracking number for a given POS and cashier.
 */
using Jalsanix.Payments.Abstractions.Interfaces;
using System.ComponentModel;
using Hangfire;

namespace Jalsanix.Payments.Service.Jobs;

public class EvoPaymentJob
{
    private readonly Jalsanix.Payments.Providers.Evo.Interfaces.IEvoPaymentsProvider _provider;

    public EvoPaymentJob(Jalsanix.Payments.Providers.Evo.Interfaces.IEvoPaymentsProvider provider)
    {
        _provider = provider;
    }

    /// <summary>
    /// With zero retries, a failure is final. The {0} in the display name shows the first argument,
    /// a payment id or tracking number, in the dashboard.
    /// </summary>
    [AutomaticRetry(Attempts = 0)]
    [DisplayName("Evo Payment Processing {0}")]
    public async Task ProcessSale(Guid paymentId, CancellationToken cancellationToken)
    {
        await _provider.ProcessSaleAsync(paymentId, "");
    }

    [AutomaticRetry(Attempts = 0)]
    [DisplayName("Evo Payment Cancellation {0}")]
    public async Task ProcessCancel(long trackingNumber, string pos, string cashier, CancellationToken cancellationToken)
    {
        await _provider.CancellationAsync(trackingNumber, pos, cashier);
    }

    [AutomaticRetry(Attempts = 0)]
    [DisplayName("Evo Payment Reprint {0}")]
    public async Task ProcessReprint(long trackingNumber, string pos, string cashier, CancellationToken cancellationToken)
    {
        await _provider.ReprintAsync(trackingNumber, pos, cashier);
    }
}
