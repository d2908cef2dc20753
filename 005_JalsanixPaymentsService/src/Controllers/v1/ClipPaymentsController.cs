/*
 * Exposes an HTTP front for Clip terminal payments that hands all terminal work to
 * IClipPaymentsProvider and turns its results into status codes and ProblemDetails bodies.
 * Creating a payment is asynchronous. The provider records the payment under the caller's
 * Idempotency-Key, a Hangfire ClipPaymentJob is queued only for a newly created Pending payment,
 * and the client is pointed at a status URL to poll with Retry-After. The GET endpoints read a
 * payment back by id or by idempotency key. The DELETE cancels by pinpad request id, and a
 * device-status query checks one POS terminal.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading;
using System.Threading.Tasks;
using Hangfire;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Jalsanix.Payments.Abstractions.Models;
using Jalsanix.Payments.Providers.Clip.Interfaces;
using Jalsanix.Payments.Service.Jobs;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;

namespace Jalsanix.Payments.Service.Controllers.v1
{
    [ApiController]
    [Route("api/v1/clip")]
    [Produces("application/json")]
    public class ClipPaymentsController : ControllerBase
    {
        /// <summary>
        /// All terminal operations in this controller go through this provider.
        /// </summary>
        private readonly IClipPaymentsProvider _provider;
        /// <summary>
        /// Used only to queue ClipPaymentJob after a new Pending payment is created.
        /// </summary>
        private readonly IBackgroundJobClient _backgroundJobClient;
        /// <summary>
        /// Read only for the ClipPayments:RetryAfterSeconds fallback.
        /// </summary>
        private readonly IConfiguration _configuration;

        public ClipPaymentsController(IClipPaymentsProvider provider, IBackgroundJobClient backgroundJobClient, IConfiguration configuration)
        {
            _provider = provider;
            _backgroundJobClient = backgroundJobClient;
            _configuration = configuration;
        }

        /// <summary>
        /// With [ApiController], the [Required] header parameter makes a request without
        /// Idempotency-Key fail model validation with 400 before this method runs. The key is
        /// passed to the provider, which reports through IsExisting whether it matched an earlier
        /// payment.
        /// </summary>
        [HttpPost("payments")]
        [Consumes("application/json")]
        [ProducesResponseType(typeof(ClipCreatePaymentResponse), StatusCodes.Status202Accepted)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> CreatePayment([FromBody] ClipCreatePaymentRequest request, [FromHeader(Name = "Idempotency-Key"), Required] string idempotencyKey)
        {
               // Pos and Reference must contain non-whitespace text, otherwise the provider is
               // never called.
               if (String.IsNullOrWhiteSpace(request.Pos)  || String.IsNullOrWhiteSpace(request.Reference))
               {
                  return BadRequest(new ProblemDetails
                  {
                      Status = StatusCodes.Status400BadRequest,
                      Title = "Invalid Request",
                      Detail = "Pos y referencia son obligatorios."
                  });
               }

            var response = await _provider.InitiatePaymentAsync(request, idempotencyKey);

            if (!response.IsSuccess)
            {
                // A Busy result becomes 409 with the title "Terminal Busy". Every other failure is
                // titled "Clip Error" and carries the provider's error message as its detail.
                int statusCode = MapHttpStatusCode(response.StatusCode, response.Status);
                return StatusCode(statusCode, new ProblemDetails
                {
                    Status = statusCode,
                    Title = response.Status == "Busy" ? "Terminal Busy" : "Clip Error",
                    Detail = response.ErrorMessage
                });
            }

            // Si apenas se creó como Pending (no idempotente cache hit), enviar a Hangfire
            if (response.Status == "Pending" && !response.IsExisting)
            {
                // Skipping replays keeps a repeated request with the same key from queuing a
                // second job for the same payment.
                _backgroundJobClient.Enqueue<ClipPaymentJob>(job => job.ProcessPayment(response.PaymentId, CancellationToken.None));
            }

            // The relative URL matches the GetPaymentStatus route, so clients can poll it
            // directly.
            response.StatusUrl = $"/api/v1/clip/payments/{response.PaymentId}";
            // A provider-supplied delay wins; otherwise the configured value is used, and it
            // defaults to 3 when the key is absent. For example, a provider value of null with no
            // config gives Retry-After: 3.
            response.RetryAfterSeconds ??= _configuration.GetValue<int>("ClipPayments:RetryAfterSeconds", 3);

            // Location and Retry-After are set for both the 200 and the 202 responses.
            Response.Headers.Location = response.StatusUrl;
            if (response.RetryAfterSeconds is not null)
            {
                Response.Headers.RetryAfter = response.RetryAfterSeconds.Value.ToString();
            }

            if (response.IsExisting)
            {
                // 200 OK para replays / idempotentes ya completados
                return Ok(response);
            }

            // 202 Accepted para nuevos pagos asíncronos que acaban de entrar a la cola
            return Accepted(response.StatusUrl, response);
        }

        /// <summary>
        /// Busy always maps to 409, whatever the provider code. Provider codes 400, 404, 409 and
        /// 500 pass through unchanged, and any other code becomes 500. For example, a non-Busy
        /// failure with code 422 yields 500.
        /// </summary>
        private static int MapHttpStatusCode(int providerStatusCode, string providerStatus)
        {
            if (providerStatus == "Busy")
                return 409;

            return providerStatusCode is 400 or 404 or 409 or 500
                ? providerStatusCode
                : (providerStatusCode >= 100 && providerStatusCode <= 599 ? 500 : 500);
        }

        /// <summary>
        /// The :guid route constraint means a non-GUID id never reaches this method.
        /// </summary>
        [HttpGet("payments/{paymentId:guid}")]
        [ProducesResponseType(typeof(ClipPaymentStatusResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> GetPaymentStatus(Guid paymentId)
        {
            // A null result means no payment exists with this id.
            var response = await _provider.GetPaymentAsync(paymentId);
            if (response == null)
            {
                return NotFound(new ProblemDetails { Title = "Not Found", Detail = "Payment not found." });
            }
            return Ok(response);
        }

        [HttpGet("payments/idempotency/{key}")]
        [ProducesResponseType(typeof(ClipPaymentStatusResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> GetPaymentStatusByIdempotencyKey(string key)
        {
            // Looks the payment up by the Idempotency-Key sent at creation; null means no payment
            // is stored under it.
            var response = await _provider.GetPaymentByIdempotencyKeyAsync(key);
            if (response == null)
            {
                return NotFound(new ProblemDetails { Title = "Not Found", Detail = "Payment with that idempotency key not found." });
            }
            return Ok(response);
        }

        [HttpDelete("payments/{pinpadRequestId}")]
        [ProducesResponseType(typeof(ClipCancelPaymentResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status404NotFound)]
        public async Task<IActionResult> CancelPayment(string pinpadRequestId)
        {
            // Every provider failure is reported as 500 with the provider's error message.
            var response = await _provider.CancelPaymentAsync(pinpadRequestId);
            if (!response.IsSuccess)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, new ProblemDetails { Status = 500, Title = "Clip Error", Detail = response.ErrorMessage });
            }
            return Ok(response);
        }

        [HttpGet("devices/status")]
        [ProducesResponseType(typeof(ClipDeviceStatusResponse), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
        public async Task<IActionResult> GetDeviceStatus([FromQuery, Required] string pos)
        {
            // Rejects a blank POS with the same ProblemDetails shape that CreatePayment uses.
            if (string.IsNullOrWhiteSpace(pos))
            {
                return BadRequest(new ProblemDetails
                {
                    Status = StatusCodes.Status400BadRequest,
                    Title = "Invalid Request",
                    Detail = "La POS es obligatoria."
                });
            }

            var response = await _provider.GetDeviceStatusAsync(pos);
            
            // Failures map to 500 regardless of their cause.
            if (!response.IsSuccess)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, new ProblemDetails { Status = 500, Title = "Clip Error", Detail = response.ErrorMessage });
            }

            return Ok(response);
        }
    }
}
