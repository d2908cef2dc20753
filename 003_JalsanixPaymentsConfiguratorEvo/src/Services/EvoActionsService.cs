/*
 * Each method forwards its arguments unchanged to the injected IEvoPaymentsProvider and returns
 * the provider's task. It adds no state, validation or error handling, so results and exceptions
 * come straight from the provider. Two names differ from the provider's: CancelAsync calls
 * CancellationAsync, and InitializePinpadAsync calls InitializePinpadStunnelAsync.
 */
using Jalsanix.Payments.Abstractions.Models;
using Jalsanix.Payments.Providers.Evo.Interfaces;

namespace Jalsanix.Payments.Configurator.Evo.Services;

/// <summary>
/// Actions of the configurator forms on the Evo relay (stunnel): terminal config read/write, sale,
/// cancellation, reprint, pin pad initialization and transaction look-up, through the Evo provider.
/// </summary>
public class EvoActionsService
{
    private readonly IEvoPaymentsProvider _provider;

    public EvoActionsService(IEvoPaymentsProvider provider)
    {
        _provider = provider;
    }

    public Task<EvoPaymentConfig> LeerConfiguracionStunnelAsync(string pos) => _provider.LeerConfiguracionStunnelAsync(pos);

    public Task<EvoPaymentConfig> GrabarConfiguracionStunnelAsync(string pos, EvoPaymentConfig config) => _provider.GrabarConfiguracionStunnelAsync(pos, config);

    /// <summary>
    /// Amount and tip are passed as separate decimals; ref1 and ref2 reach the provider in the same
    /// order.
    /// </summary>
    public Task<EvoPaymentTransactionResponse> SaleAsync(decimal amount, decimal tip, string pos, string cashier, string account, int ctaPtr, string ref1, string ref2)
        => _provider.SaleAsync(amount, tip, pos, cashier, account, ctaPtr, ref1, ref2);

    public Task<EvoPaymentTransactionResponse> CancelAsync(long trackingNumber, string pos, string cashier) => _provider.CancellationAsync(trackingNumber, pos, cashier);

    public Task<EvoPaymentTransactionResponse> ReprintAsync(long trackingNumber, string pos, string cashier) => _provider.ReprintAsync(trackingNumber, pos, cashier);

    /// <summary>
    /// modifyPort is passed through as is; its effect is up to the provider.
    /// </summary>
    public Task<EvoPaymentsRespuestaPinpad> InitializePinpadAsync(string pos, string cashier, bool modifyPort) => _provider.InitializePinpadStunnelAsync(pos, cashier, modifyPort);

    /// <summary>
    /// The result type allows null, so callers must handle a look-up that returns nothing.
    /// </summary>
    public Task<EvoPaymentTransactionResponse?> GetEvoTransactionAsync(Guid paymentId) => _provider.GetEvoTransactionAsync(paymentId);
}
