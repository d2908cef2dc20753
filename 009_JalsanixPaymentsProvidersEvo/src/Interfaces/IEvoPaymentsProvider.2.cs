using System;
using System.Threading.Tasks;
using Jalsanix.Payments.Abstractions.Models;

namespace Jalsanix.Payments.Providers.Evo.Interfaces
{
    /// <summary>
    /// Reply to starting a sale that completes later; the caller polls PollUrl until ExpiresAt for
    /// the final result.
    /// </summary>
    public class EvoPaymentAsyncResponse
    {
        public Guid PaymentId { get; set; }
        public string Status { get; set; } = "Pending";
        public string PollUrl { get; set; } = "";
        public DateTime ExpiresAt { get; set; }
        public string? ErrorMessage { get; set; }
        /// <summary>
        /// Starts true and Status starts as "Pending", so a new instance reads as a successfully
        /// queued request until set otherwise.
        /// </summary>
        public bool IsSuccess { get; set; } = true;
        /// <summary>
        /// Set when the idempotency key matches a sale that already finished, so no new sale is
        /// begun.
        /// </summary>
        public bool AlreadyCompleted { get; set; }
    }

    public interface IEvoPaymentsProvider
    {
        Task<EvoPaymentTransactionResponse> SaleAsync(decimal amount
                                                     , decimal tip
                                                     , string pos
                                                     , string cashier
                                                     , string account
                                                     , int ctaPtr = 0
                                                     , string ref1 = ""
                                                     , string ref2 = "");
        /// <summary>
        /// Repeating a call with the same idempotencyKey is meant to refer to the same sale rather
        /// than charge twice.
        /// </summary>
        Task<EvoPaymentAsyncResponse> InitiateSaleAsync(decimal amount, decimal tip, string pos, string cashier,
            string account, string idempotencyKey, string ref1 = "", string ref2 = "", bool isMock = false,
            string? mockCommand = null, DateTime? saleDate = null);
        /// <summary>
        /// Runs a sale previously started with InitiateSaleAsync, found by its PaymentId.
        /// </summary>
        Task ProcessSaleAsync(Guid paymentId, string ctaPtrContext = "");
        /// <summary>
        /// Cancellation and reprint find the original transaction by its tracking number.
        /// </summary>
        Task<EvoPaymentTransactionResponse> CancellationAsync(long trackingNumber
                                                      , string pos
                                                      , string cashier);
        Task<EvoPaymentTransactionResponse> ReprintAsync(long trackingNumber
                                                      , string pos
                                                      , string cashier);
        Task<EvoPaymentTransactionResponse> GetEvoTransactionAsync(Guid paymentId);

        Task<EvoPaymentsRespuestaPinpad> InitializePinpadStunnelAsync(string pos
              , string cashier
              , bool modifyPort = false);

        Task<EvoPaymentConfig> LeerConfiguracionStunnelAsync(string pos);

        Task<EvoPaymentConfig> GrabarConfiguracionStunnelAsync(string pos
                                                                , EvoPaymentConfig? config);
    }
}
