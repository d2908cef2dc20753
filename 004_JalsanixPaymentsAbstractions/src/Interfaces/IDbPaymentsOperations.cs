/*
 * Declares the persistence contract for payments: per-POS EvoPaymentConfig settings, transaction
 * logging and log queries, the provider and terminal catalog, payment transactions with their
 * attempts, and idempotency lookups. PaymentTransaction and PaymentAttempt records are changed
 * through narrow Update calls that take the Guid the create methods return. Status arguments are
 * plain ints, so callers can pass PaymentStatus values cast to int.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalsanix.Payments.Abstractions.Models;

namespace Jalsanix.Payments.Abstractions.Interfaces;

public interface IDbPaymentsOperations
{
    Task<EvoPaymentConfig?> GetEvoConfigAsync(string pos);
    Task<bool> SaveEvoConfigAsync(string pos, EvoPaymentConfig config);
    Task<List<string>> GetConfiguredPosListAsync();
    Task<bool> UpdateFolioAsync(int ctaPtr, int folio);
    Task<bool> UpdateEvoTransactionFolioAsync(Guid paymentId, long accountPtr, string folio);
    /// <summary>
    /// Omitted optional arguments send 0 or an empty string rather than null. transactionSource is
    /// nullable yet still defaults to 0.
    /// </summary>
    Task<bool> LogEvoTransactionAsync(EvoPaymentTransactionResponse response, string pos, string cashier, long trackingNumber = 0, long accountPtr = 0, string accountNo = "", Guid? paymentId = null, bool isMock = false, string? idempotencyKey = null, int? transactionSource = 0, DateTime? saleDate = null);
    Task<EvoPaymentTransactionResponse?> GetEvoTransactionByIdempotencyKeyAsync(string idempotencyKey);
    Task<EvoPaymentTransactionResponse?> GetEvoTransactionByPaymentIdAsync(Guid paymentId);
    /// <summary>
    /// top defaults to 200 and every filter defaults to null.
    /// </summary>
    Task<List<TransactionLogSummary>> GetTransactionLogsAsync(string? pos = null, DateTime? from = null, DateTime? to = null, string? search = null, int top = 200);
    Task<TransactionLogDetail?> GetTransactionLogDetailAsync(int logId);
    /// <summary>
    /// Returns a bare Task, so any enrichment shows up only as changes to the response instance
    /// passed in.
    /// </summary>
    Task EnrichEvoResponseAsync(EvoPaymentTransactionResponse response, string pos);
    Task<int> GetOrSeedProviderAsync(string code, string name);
    Task<Guid> GetOrSeedTerminalAsync(string posCode, string clientId);
    Task<string> GetTerminalCodeAsync(Guid terminalId);
    Task<Guid> CreatePaymentTransactionAsync(PaymentTransaction transaction);
    Task<Guid> TryCreatePaymentTransactionAsync(PaymentTransaction transaction, string resourceLockKey);
    Task<Guid> CreatePaymentAttemptAsync(PaymentAttempt attempt);
    Task<bool> UpdatePaymentApiEnvelopeAsync(Guid paymentId, string? apiRequestJson = null, string? apiResponseJson = null);
    Task<bool> UpdatePaymentProviderTxnIdAsync(Guid paymentId, string providerTxnId);
    Task<bool> UpdatePaymentResultAsync(Guid paymentId, int finalStatus, string? reason, DateTime? completedAt, string? providerTxnId = null, string? authCode = null, DateTime? expiresAt = null, string? receipt = null);
    Task<bool> UpdatePaymentAttemptResultAsync(Guid attemptId, int finalStatus, DateTime? completedAt, string? error = null);
    Task<int> MarkTimedOutTransactionsAsync(int timeoutSeconds);
    Task<PaymentTransaction?> GetPaymentTransactionAsync(Guid paymentId);
    Task<PaymentTransaction?> GetActivePaymentByTerminalAsync(Guid terminalId);
    /// <summary>
    /// Scoped by key, terminal and operation, unlike
    /// GetPaymentTransactionByIdempotencyKeyGlobalAsync, which matches on the key alone.
    /// </summary>
    Task<PaymentTransaction?> GetPaymentByIdempotencyKeyAsync(string key, Guid terminalId, int operation);
    Task<PaymentTransaction?> GetPaymentTransactionByTrackingNumberAsync(string trackingNumber);
    Task<PaymentTransaction?> GetPaymentTransactionByIdempotencyKeyGlobalAsync(string key);
    Task<DateTime?> GetPdvSaleDateAsync();
}
