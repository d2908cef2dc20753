/*
 * Exposes HTTP endpoints for EVO card terminal operations: starting a sale, cancelling it,
 * reprinting its ticket, initializing a pinpad and storing folio and PTR metadata. A sale passes a
 * mock check and resolves its sale date before the provider starts it under the caller's
 * idempotency key. A pending sale is handed to a Hangfire job, the request and response envelope
 * is saved, and the caller gets a 202 pointing at a status URL to poll. Cancel and reprint share
 * one path: look up the stored transaction by tracking number, turn its EVO number into a long,
 * and call the provider.
 */
using Hangfire;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Jalsanix.Payments.Abstractions.Interfaces;
using Jalsanix.Payments.Abstractions.Models;
using Jalsanix.Payments.Service.Jobs;
using Jalsanix.Payments.Providers.Evo.Interfaces;
using Microsoft.Extensions.Configuration;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;

namespace Jalsanix.Payments.Service.Controllers.v1;

/// <summary>
/// Because of [ApiController], a request that fails binding or validation gets an automatic 400
/// before any action runs, for example one missing the required Idempotency-Key header or one with
/// a non-Guid paymentId.
/// </summary>
[ApiController]
[Route("api/v1/evo")]
[Produces("application/json")]
public class EvoPaymentsController : ControllerBase
{
    /// <summary>
    /// Every terminal operation (sale, cancellation, reprint, pinpad init) goes through this
    /// provider.
    /// </summary>
    private readonly IEvoPaymentsProvider _provider;
    /// <summary>
    /// Only CreatePayment uses this, to queue the follow-up processing of a pending sale.
    /// </summary>
    private readonly IBackgroundJobClient _backgroundJobClient;
    private readonly IDbPaymentsOperations _db;
    /// <summary>
    /// Read on each request, so changes to EnableMock or RetryAfterSeconds apply without rebuilding
    /// the controller.
    /// </summary>
    private readonly IConfiguration _configuration;

    public EvoPaymentsController(IEvoPaymentsProvider provider, IBackgroundJobClient backgroundJobClient, IDbPaymentsOperations db, IConfiguration configuration)
    {
        _provider = provider;
        _backgroundJobClient = backgroundJobClient;
        _db = db;
        _configuration = configuration;
    }

    /// <summary>
    /// Creates a new EVO payment (Sale) and enqueues it for background processing.
    /// </summary>
    [HttpPost("payments")]
    [Consumes("application/json")]
    [ProducesResponseType(typeof(AcceptedPaymentResponse), StatusCodes.Status202Accepted)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> CreatePayment(
        [FromBody] CreatePaymentRequest request,
        [FromHeader(Name = "Idempotency-Key")][Required] string idempotencyKey)
    {
        // GetValue<bool> yields false when the key is absent, so mock payments stay rejected
        // unless EnableMock is set to true. The check runs before any database or provider call,
        // so a rejected mock leaves no record behind.
        if (request.IsMock && !_configuration.GetValue<bool>("EvoPayments:EnableMock"))
        {
            return BadRequest(new ProblemDetails 
            { 
                Status = 400, 
                Title = "Mock Not Allowed", 
                Detail = "Mock payments are disabled in this environment for security reasons." 
            });
        }

        // Obtenemos la fecha comercial del PDV
        var saleDate = request.SaleDate ?? await _db.GetPdvSaleDateAsync();

        // Request Sale
        var result = await _provider.InitiateSaleAsync(request.Amount, request.Tip, request.Pos, request.Cashier, request.Account, idempotencyKey, request.Ref1, request.Ref2, request.IsMock, request.MockCommand, saleDate);

        // Failures return here, before any job is queued or envelope saved.
        if (!result.IsSuccess)
        {
            // The status is compared exactly and case-sensitively with "Busy", and only that value
            // maps to 409.
            if (result.Status == "Busy")
            {
                // Busy means someone else is using the terminal
                return Conflict(new ProblemDetails 
                { 
                    Status = 409, 
                    Title = "Terminal Busy", 
                    Detail = result.ErrorMessage 
                });
            }
            
            // Every other failure becomes a 500 that carries the provider's ErrorMessage as its
            // detail.
            return StatusCode(StatusCodes.Status500InternalServerError, new ProblemDetails 
            { 
                Status = 500, 
                Title = "Initiation Failed", 
                Detail = result.ErrorMessage 
            });
        }

        // Return 202 and enqueue job ONLY if it wasn't completed idempotently
        if (!result.AlreadyCompleted && result.Status == "Pending")
        {
            // The job receives only the PaymentId. It gets CancellationToken.None because the
            // request's token stops being useful once this response is sent. The job is queued
            // before the envelope is saved, so it may start while that write is still running.
            _backgroundJobClient.Enqueue<EvoPaymentJob>(job => job.ProcessSale(result.PaymentId, CancellationToken.None));
        }

        // Falls back to 2 seconds when the key is missing. The same number goes into both the body
        // and the Retry-After header.
        var retryAfter = _configuration.GetValue<int>("EvoPayments:RetryAfterSeconds", 2);
        // StatusUrl points at the generic payments route rather than this controller's evo route.
        // A replayed idempotent request gets a fresh CreatedAtUtc and the provider's current
        // Status.
        var response = new AcceptedPaymentResponse
        {
            PaymentId = result.PaymentId,
            Status = result.Status,
            StatusCode = 0,
            StatusUrl = $"/api/v1/payments/{result.PaymentId}",
            RetryAfterSeconds = retryAfter,
            CreatedAtUtc = DateTime.UtcNow,
            IdempotencyKey = idempotencyKey
        };

        // Save request and response envelope for tracing
        await _db.UpdatePaymentApiEnvelopeAsync(result.PaymentId, JsonSerializer.Serialize(request), JsonSerializer.Serialize(response));

        Response.Headers.Location = response.StatusUrl;
        // Retry-After is sent as whole seconds, for example "2".
        Response.Headers.RetryAfter = retryAfter.ToString();

        // The reply is 202 even when the provider reports AlreadyCompleted. Accepted with a URL
        // also writes Location, so the header matches StatusUrl.
        return Accepted(response.StatusUrl, response);
    }

    /// <summary>
    /// Cancels an EVO transaction by TransactionNumber (from previous Sale result).
    /// </summary>
    [HttpPost("payments/{trackingNumber}/cancel")]
    [Consumes("application/json")]
    [ProducesResponseType(typeof(EvoPaymentTransactionResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> CancelPayment(string trackingNumber, [FromBody] CancelPaymentRequest request)
    {
        // Find the transaction by tracking number
        var transaction = await _db.GetPaymentTransactionByTrackingNumberAsync(trackingNumber);
        // This branch has no Status set on its ProblemDetails, unlike the ones in CreatePayment.
        if (transaction is null)
            return NotFound(new ProblemDetails { Title = "Payment Not Found", Detail = $"Payment with tracking number {trackingNumber} does not exist." });

        // Attempt to parse the raw Evo TransactionNumber -> This is what EVO uses to cancel
        if (!long.TryParse(transaction.NoSeguimiento?.ToString() ?? transaction.ProviderTxnId, out long evoAuthNumber))
            return Conflict(new ProblemDetails { Title = "Invalid State", Detail = "Payment does not have a valid Tracking Number for cancellation." });

        // evoAuthNumber comes from NoSeguimiento when it is non-null, otherwise from
        // ProviderTxnId. For example, a ProviderTxnId of "00123" parses to 123. A null value or
        // non-numeric text has already been answered with 409.
        var result = await _provider.CancellationAsync(evoAuthNumber, request.Pos, request.Cashier);
        // The provider's result is returned with 200 whatever its outcome. This action does not
        // map cancellation failures to other status codes.
        return Ok(result);
    }

    /// <summary>
    /// Reprints a past transaction on the ticket using the TransactionNumber.
    /// </summary>
    [HttpPost("payments/{trackingNumber}/reprint")]
    [Consumes("application/json")]
    [ProducesResponseType(typeof(EvoPaymentTransactionResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> ReprintPayment(string trackingNumber, [FromBody] ReprintPaymentRequest request)
    {
        // Find the transaction by tracking number
        var transaction = await _db.GetPaymentTransactionByTrackingNumberAsync(trackingNumber);
        // Same lookup and numeric parsing as CancelPayment, so a payment that can be cancelled can
        // also be reprinted.
        if (transaction is null)
            return NotFound(new ProblemDetails { Title = "Payment Not Found", Detail = $"Payment with tracking number {trackingNumber} does not exist." });

        // Attempt to parse the raw Evo TransactionNumber -> This is what EVO uses to reprint
        if (!long.TryParse(transaction.NoSeguimiento?.ToString() ?? transaction.ProviderTxnId, out long evoAuthNumber))
            return Conflict(new ProblemDetails { Title = "Invalid State", Detail = "Payment does not have a valid Tracking Number." });

        // As with cancellation, the provider's result comes back as 200 without inspection.
        var result = await _provider.ReprintAsync(evoAuthNumber, request.Pos, request.Cashier);
        return Ok(result);
    }

    /// <summary>
    /// Initializes the PinPad terminal connection.
    /// </summary>
    [HttpPost("pinpads/init")]
    [Consumes("application/json")]
    [ProducesResponseType(typeof(EvoPaymentsRespuestaPinpad), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> InitPinpad([FromBody] InitPinpadRequest request)
    {
        // Pos, Cashier and ModifyPort pass straight through, and the result is returned as 200
        // whatever it says.
        var result = await _provider.InitializePinpadStunnelAsync(request.Pos, request.Cashier, request.ModifyPort);
        return Ok(result);
    }

    /// <summary>
    /// Updates the metadata (Folio and PTR) of a specific transaction.
    /// </summary>
    [HttpPatch("payments/{paymentId}/metadata")]
    [Consumes("application/json")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> UpdateTransactionMetadata(Guid paymentId, [FromBody] UpdateTransactionMetadataRequest request)
    {
        // Keyed by the payment's Guid, unlike cancel and reprint, which use the tracking number.
        // The database call signals success only through its bool.
        var result = await _db.UpdateEvoTransactionFolioAsync(paymentId, request.AccountPtr, request.Folio);
        if (!result)
        {
            // A false result gives no further reason, so the detail names only the payment id.
            return StatusCode(StatusCodes.Status500InternalServerError, new ProblemDetails
            {
                Status = 500,
                Title = "Update Failed",
                Detail = $"Failed to update metadata for transaction {paymentId}."
            });
        }
        
        // A successful update returns an empty 200 body.
        return Ok();
    }
}
