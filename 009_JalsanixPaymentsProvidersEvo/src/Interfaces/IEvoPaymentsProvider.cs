/*
 * Declares the pinpad payment operations. A sale can be blocking, or split in two:
 * InitiateSaleAsync returns a payment id and ProcessSaleAsync later carries it out. Cancellation
 * and reprint work by tracking number, and there are calls to look up a logged transaction and to
 * handle per-POS key and tunnel configuration.
 */
using System;
using System.Threading.Tasks;
using Jalsanix.Payments.Abstractions.Models;

namespace Jalsanix.Payments.Providers.Evo.Interfaces
{
    public interface IEvoPaymentsProvider
    {
        Task<EvoPaymentTransactionResponse> SaleAsync(decimal amount, decimal tip, string pos, string cashier, string account, int ctaPtr = 0, string ref1 = "", string ref2 = "");
        /// <summary>
        /// A repeated idempotencyKey returns the payment already created for it. isMock and
        /// mockCommand are stored so that processing later simulates the device.
        /// </summary>
        Task<EvoPaymentAsyncResponse> InitiateSaleAsync(decimal amount, decimal tip, string pos, string cashier, string account, string idempotencyKey, string ref1 = "", string ref2 = "", bool isMock = false, string? mockCommand = null, DateTime? saleDate = null);
        Task ProcessSaleAsync(Guid paymentId, string ctaPtrContext = "");
        Task<EvoPaymentTransactionResponse> CancellationAsync(long trackingNumber, string pos, string cashier);
        Task<EvoPaymentTransactionResponse> ReprintAsync(long trackingNumber, string pos, string cashier);
        Task<EvoPaymentTransactionResponse?> GetEvoTransactionAsync(Guid paymentId);
        Task<EvoPaymentsRespuestaPinpad> InitializePinpadStunnelAsync(string pos, string cashier, bool modifyPort = false);
        Task<EvoPaymentConfig> LeerConfiguracionStunnelAsync(string pos);
        Task<EvoPaymentConfig> GrabarConfiguracionStunnelAsync(string pos, EvoPaymentConfig config);
    }
}
