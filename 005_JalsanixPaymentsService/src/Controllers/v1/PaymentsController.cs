/*
 * Read-only payment status API behind authorization. A payment is looked up by its id or by its
 * idempotency key. The stored transaction is mapped to PaymentStatusResponse, which turns the
 * numeric status into a name. When the payment has a provider transaction id, its Evo record is
 * also loaded, run through SecureSensitiveData and attached. A payment that isn't found gives 404
 * ProblemDetails.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Jalsanix.Payments.Abstractions.Interfaces;
using Jalsanix.Payments.Abstractions.Models;

namespace Jalsanix.Payments.Service.Controllers.v1
{
    /// <summary>
    /// Every action needs an authenticated caller from any configured scheme, including the ApiKey
    /// handler's system identity.
    /// </summary>
    [ApiController]
    [Route("api/v1/payments")]
    [Authorize]
    public class PaymentsController : ControllerBase
    {
        private readonly IDbPaymentsOperations _db;
        private readonly ILogger<PaymentsController> _logger;

        public PaymentsController(IDbPaymentsOperations db, ILogger<PaymentsController> logger)
        {
            _db = db;
            _logger = logger;
        }

        /// <summary>
        /// Obtiene el estado de un pago.
        /// Si el pago fue procesado por Evo y existen datos adicionales, los incluye en la respuesta.
        /// </summary>
        [HttpGet("{paymentId}")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(PaymentStatusResponse), 200)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        [ProducesResponseType(typeof(ProblemDetails), 401)]
        public async Task<IActionResult> GetPaymentStatus(Guid paymentId)
        {
            // Pattern match binds tx only when the lookup returns non-null; null becomes 404.
            if (await _db.GetPaymentTransactionAsync(paymentId) is not { } tx)
            {
                return NotFound(new ProblemDetails
                {
                    Title = "Not Found",
                    Detail = "Payment not found"
                });
            }

            var response = MapToResponse(tx);

            if (!string.IsNullOrEmpty(tx.ProviderTxnId))
            {
                // The Evo record is looked up by PaymentId, not by ProviderTxnId. If none exists,
                // ProviderData is left unset and the response still returns 200.
                if (await _db.GetEvoTransactionByPaymentIdAsync(tx.PaymentId) is { } evoData)
                {
                    // Sanitizar datos sensibles antes de devolver
                    evoData.SecureSensitiveData();
                    response.ProviderData = evoData;
                }
            }

            return Ok(response);
        }

        /// <summary>
        /// Mapea PaymentTransaction a PaymentStatusResponse.
        /// </summary>
        private PaymentStatusResponse MapToResponse(PaymentTransaction t) => new()
        {
            PaymentId = t.PaymentId,
            ProviderId = t.ProviderId,
            Status = t.Status switch
            {
                0 => "Pending",
                10 => "WaitingForCard",
                20 => "WaitingForPin",
                30 => "Processing",
                100 => "Approved",
                200 => "Declined",
                500 => "Error",
                400 => "Timeout",
                300 => "Canceled",
                _ => "Unknown"
            },
            StatusCode = t.Status,
            Amount = t.Amount,
            Tip = t.TipAmount,
            Currency = t.Currency,
            ProviderTxnId = t.ProviderTxnId,
            AuthCode = t.CorrelationId,
            OrderId = t.OrderId,
            Folio = t.Folio,
            AccountPtr = long.TryParse(t.Folio, out var accountPtr) ? 0 : 0, // placeholder
            Reason = t.StatusReason,
            Receipt = t.Receipt,
            CreatedAtUtc = t.CreatedAtUtc,
            CompletedAtUtc = t.CompletedAtUtc,
            IdempotencyKey = t.IdempotencyKey
        };

        /// <summary>
        /// Obtiene el estado de un pago a partir de su IdempotencyKey.
        /// </summary>
        [HttpGet("idempotency/{key}")]
        [ProducesResponseType(typeof(PaymentStatusResponse), 200)]
        [ProducesResponseType(typeof(ProblemDetails), 404)]
        public async Task<IActionResult> GetPaymentStatusByIdempotencyKey(string key)
        {
            // Looks up by idempotency key alone, with no provider or other scope given.
            var tx = await _db.GetPaymentTransactionByIdempotencyKeyGlobalAsync(key);
            if (tx == null)
            {
                return NotFound(new ProblemDetails
                {
                    Title = "Not Found",
                    Detail = "Payment with that idempotency key not found."
                });
            }

            // Produces the same shape as MapToResponse, so both endpoints return identical
            // responses for the same transaction.
            var response = MapToStatusResponse(tx);

            if (!string.IsNullOrEmpty(tx.ProviderTxnId))
            {
                // Same enrichment as GetPaymentStatus: it happens only when ProviderTxnId is
                // non-empty, and a missing Evo record leaves ProviderData unset.
                if (await _db.GetEvoTransactionByPaymentIdAsync(tx.PaymentId) is { } evoData)
                {
                    // Sanitizar datos sensibles antes de devolver
                    evoData.SecureSensitiveData();
                    response.ProviderData = evoData;
                }
            }

            return Ok(response);
        }

        /// <summary>
        /// Mapea tu entidad PaymentTransaction a PaymentStatusResponse.
        /// </summary>
        private PaymentStatusResponse MapToStatusResponse(PaymentTransaction t)
        {
            // Codes 100–500 (PaymentStatus) are final outcomes and 0/10/20/30 are in-progress states. Any other code
            // maps to "Unknown", but StatusCode still carries the raw value.
            string statusText = t.Status switch
            {
                0 => "Pending",
                10 => "WaitingForCard",
                20 => "WaitingForPin",
                30 => "Processing",
                100 => "Approved",
                200 => "Declined",
                500 => "Error",
                400 => "Timeout",
                300 => "Canceled",
                _ => "Unknown"
            };

            return new PaymentStatusResponse
            {
                PaymentId = t.PaymentId,
                ProviderId = t.ProviderId,
                Status = statusText,
                StatusCode = t.Status,
                Amount = t.Amount,
                Tip = t.TipAmount,
                Currency = t.Currency,
                ProviderTxnId = t.ProviderTxnId,
                AuthCode = t.CorrelationId,
                OrderId = t.OrderId,
                Folio = t.Folio,
                AccountPtr = 0, // placeholder
                Reason = t.StatusReason,
                Receipt = t.Receipt,
                CreatedAtUtc = t.CreatedAtUtc,
                CompletedAtUtc = t.CompletedAtUtc,
                IdempotencyKey = t.IdempotencyKey
            };
        }
    }
}
