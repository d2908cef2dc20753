/*
 * Declares the persistence contract behind the ClipPayment* models: per-POS configuration,
 * provider and terminal seeding, transaction and attempt records, and their later updates. The
 * Guid from GetOrSeedTerminalAsync feeds GetActiveClipTransactionByTerminalAsync. The Guid from
 * TryCreateClipTransactionAsync keys the transaction lookups and Update calls. The Guid from
 * CreateClipPaymentAttemptAsync feeds UpdateClipTransactionAttemptResultAsync. The provider and
 * terminal methods have exactly the same signatures as in IDbPaymentsOperations, so one class
 * implementing both interfaces satisfies both with a single method each.
 */
namespace Jalsanix.Payments.Abstractions.Interfaces;

public interface IClipPaymentsOperations
{
    Task<Jalsanix.Payments.Abstractions.Models.ClipPaymentConfig?> GetClipConfigAsync(string posCode);
    Task<bool> SaveClipConfigAsync(Jalsanix.Payments.Abstractions.Models.ClipPaymentConfig config);
    Task<List<string>> GetConfiguredClipPosListAsync();

    Task<int> GetOrSeedProviderAsync(string code, string name);
    Task<Guid> GetOrSeedTerminalAsync(string posCode, string clientId);
    Task<string> GetTerminalCodeAsync(Guid terminalId);

    Task<Guid> TryCreateClipTransactionAsync(Jalsanix.Payments.Abstractions.Models.ClipPaymentTransaction transaction, string resourceLockKey);
    Task<Guid> CreateClipPaymentAttemptAsync(Jalsanix.Payments.Abstractions.Models.ClipPaymentAttempt attempt);

    Task<Jalsanix.Payments.Abstractions.Models.ClipPaymentTransaction?> GetClipTransactionAsync(Guid paymentId);
    Task<Jalsanix.Payments.Abstractions.Models.ClipPaymentTransaction?> GetClipTransactionByIdempotencyKeyAsync(string key);
    Task<Jalsanix.Payments.Abstractions.Models.ClipPaymentTransaction?> GetClipTransactionByProviderTxnIdAsync(string providerTxnId);
    Task<Jalsanix.Payments.Abstractions.Models.ClipPaymentTransaction?> GetActiveClipTransactionByTerminalAsync(Guid terminalId);

    Task<bool> UpdateClipTransactionApiEnvelopeAsync(Guid paymentId, string? apiRequestJson = null, string? apiResponseJson = null, string? cancelResponseJson = null);
    Task<bool> UpdateClipTransactionProviderTxnIdAsync(Guid paymentId, string providerTxnId);
    Task<bool> UpdateClipTransactionResultAsync(Guid paymentId, int finalStatus, string? reason, DateTime? completedAt, string? providerTxnId = null, string? authCode = null, DateTime? expiresAt = null, string? receipt = null);
    Task<bool> UpdateClipTransactionAttemptResultAsync(Guid attemptId, int finalStatus, DateTime? completedAt, string? error = null);
    /// <summary>
    /// The timeout is given in seconds, so a two-minute limit is passed as 120.
    /// </summary>
    Task<int> MarkTimedOutClipTransactionsAsync(int timeoutSeconds);
}
