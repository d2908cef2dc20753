/*
 * Drives pin-pad card payments through the Clip HTTP API in two steps: InitiatePaymentAsync checks
 * the idempotency key, records a Pending transaction holding the exact request body, and returns
 * without calling the API. ProcessPaymentAsync later picks up that Pending row, posts the body,
 * then polls until a final status or its deadline and writes the outcome back. The database row,
 * reached through IClipPaymentsOperations, is the only state the methods share; the instance keeps
 * no per-payment fields. GetPaymentAsync and GetPaymentByIdempotencyKeyAsync read that row back,
 * CancelPaymentAsync finds it by the pin-pad request id saved during processing, and
 * GetDeviceStatusAsync queries the device of a POS. Every HTTP call goes through SendAsync, which
 * uses the POS's own base URL, credentials and timeout.
 */
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Jalsanix.Payments.Abstractions.Interfaces;
using Jalsanix.Payments.Abstractions.Models;
using Jalsanix.Payments.Providers.Clip.Interfaces;
using Jalsanix.Payments.Providers.Clip.Models;

namespace Jalsanix.Payments.Providers.Clip.Services;

/// <summary>
/// Pin-pad payments through the Clip HTTP API at the POS's ApiBaseUrl, authenticated with HTTP
/// Basic ApiKey:ApiSecret (both stored encrypted in clip.ClipConfig and decrypted on read).
/// Calls: POST pinpad/payments, GET and DELETE pinpad/payments/{pinpadRequestId},
/// GET pinpad/devices/{serialNumberPos}. Statuses are stored as PaymentStatus values.
/// </summary>
public class ClipPaymentsProvider : IClipPaymentsProvider
{
    /// <summary>
    /// Named client registered by AddPaymentProviderServices and requested again in SendAsync, so
    /// both must use this same constant.
    /// </summary>
    public const string HttpClientName = "ClipApi";
    private const string PaymentsPath = "pinpad/payments";
    private const string DevicesPath = "pinpad/devices";

    private readonly ILogger<ClipPaymentsProvider> _logger;
    private readonly IClipPaymentsOperations _db;
    private readonly IHttpClientFactory _httpClientFactory;

    public ClipPaymentsProvider(ILogger<ClipPaymentsProvider> logger, IClipPaymentsOperations db, IHttpClientFactory httpClientFactory)
    {
        _logger = logger;
        _db = db;
        _httpClientFactory = httpClientFactory;
    }

    public async Task<ClipCreatePaymentResponse> InitiatePaymentAsync(ClipCreatePaymentRequest request, string idempotencyKey)
    {
        var config = await _db.GetClipConfigAsync(request.Pos);
        // A missing config stops the request before any provider or terminal row is seeded.
        if (config == null) return CreateFailure(404, "Error", $"Clip config not found for POS {request.Pos}");

        var now = DateTime.UtcNow;
        int providerId = await _db.GetOrSeedProviderAsync("CLIP", "Clip");
        Guid terminalId = await _db.GetOrSeedTerminalAsync(config.PosCode, "DEFAULT");
        // A non-positive provider id or an empty terminal Guid is treated as a seeding failure.
        if (providerId <= 0 || terminalId == Guid.Empty) return CreateFailure(500, "Error", "Failed to seed provider/terminal.");

        // Same key and same request: the stored payment is returned; same key, other request: conflict.
        var tip = request.TipAmount ?? 0m;
        // The hash covers terminal, operation 1, amount, tip, reference, POS code and IsMock only.
        // Two requests that differ only in WebhookUrl, Preferences or MockCommand therefore hash
        // alike and count as the same payment. A null TipAmount enters the hash as 0.
        var requestHash = ComputeSha256($"{terminalId}|1|{request.Amount}|{tip}|{request.Reference}|{config.PosCode}|{request.IsMock}");
        // The lookup uses the key alone, so a key already used on any terminal is matched here.
        var existing = await _db.GetClipTransactionByIdempotencyKeyAsync(idempotencyKey);
        if (existing != null)
        {
            if (existing.RequestHash != requestHash)
                return CreateFailure(409, "Conflict", $"Idempotency key {idempotencyKey} was used for another payment.");

            // A replay answers 200 with IsExisting set, while a new payment answers 202. The
            // status reported is whatever the stored row holds now, which may already be final.
            return new ClipCreatePaymentResponse
            {
                IsSuccess = true,
                StatusCode = 200,
                Status = StatusName(existing.Status),
                IsExisting = true,
                PaymentId = existing.PaymentId,
                RetryAfterSeconds = config.RetryAfterSeconds
            };
        }

        // The body sent to the pin-pad API is kept with the payment and sent as is by ProcessPaymentAsync.
        var p = request.Preferences;
        var apiRequestJson = JsonSerializer.Serialize(new
        {
            reference = request.Reference,
            amount = request.Amount,
            tip_amount = tip,
            serial_number_pos = config.SerialNumberPos,
            preferences = new ClipApiPreferences
            {
                IsTipEnabled = p.IsTipEnabled, IsMsiEnabled = p.IsMsiEnabled, IsMciEnabled = p.IsMciEnabled,
                IsDccEnabled = p.IsDccEnabled, IsSplitPaymentEnabled = p.IsSplitPaymentEnabled, IsShareEnabled = p.IsShareEnabled,
                IsRetryEnabled = p.IsRetryEnabled, IsAutoReturnEnabled = p.IsAutoReturnEnabled, IsAutoPrintReceiptEnabled = p.IsAutoPrintReceiptEnabled
            },
            webhook_url = request.WebhookUrl ?? config.WebhookUrl
        });

        // ExpiresAtUtc is counted from creation, whereas ProcessPaymentAsync measures its own
        // polling deadline from when it starts.
        var txn = new ClipPaymentTransaction
        {
            ProviderId = providerId,
            TerminalId = terminalId,
            Operation = 1, // Sale
            Status = (int)PaymentStatus.Pending,
            StatusReason = "Initiated",
            Amount = request.Amount,
            TipAmount = tip,
            PosCode = config.PosCode,
            OrderId = request.Reference,
            Reference1 = request.Reference,
            SerialNumberPos = config.SerialNumberPos,
            IdempotencyKey = idempotencyKey,
            RequestHash = requestHash,
            WebhookUrl = request.WebhookUrl ?? config.WebhookUrl,
            ApiRequestJson = apiRequestJson,
            CreatedAtUtc = now,
            ExpiresAtUtc = now.AddSeconds(config.PollingTimeoutSeconds),
            IsMock = request.IsMock,
            MockCommand = request.MockCommand
        };

        // Guid.Empty means no row was created. The second argument is a name built from the
        // terminal id.
        var paymentId = await _db.TryCreateClipTransactionAsync(txn, $"ClipTerminal_{terminalId}");
        if (paymentId == Guid.Empty)
        {
            // An active transaction on the terminal turns the failure into 409 Busy; otherwise it
            // is reported as a generic 500.
            var active = await _db.GetActiveClipTransactionByTerminalAsync(terminalId);
            return active != null
                ? CreateFailure(409, "Busy", $"Terminal {config.PosCode} is busy with Payment {active.PaymentId}")
                : CreateFailure(500, "Error", "Failed to initiate payment. System busy.");
        }

        return new ClipCreatePaymentResponse
        {
            IsSuccess = true,
            StatusCode = 202,
            Status = StatusName(txn.Status),
            PaymentId = paymentId,
            RetryAfterSeconds = config.RetryAfterSeconds
        };
    }

    /// <summary>
    /// Sends the stored request to the pin-pad and polls it every PollingIntervalSeconds until a
    /// final status or PollingTimeoutSeconds (then Timeout). Mock payments wait MockLatency seconds
    /// and end by MockCommand instead.
    /// </summary>
    public async Task ProcessPaymentAsync(Guid paymentId, CancellationToken cancellationToken = default)
    {
        var txn = await _db.GetClipTransactionAsync(paymentId);
        // Only Pending rows are processed. Once the status is moved to Processing below, a
        // repeated call for the same payment returns here.
        if (txn == null || txn.Status != (int)PaymentStatus.Pending) return;

        var started = DateTime.UtcNow;
        // Each run records a single attempt, always numbered 1, and its result is written at the
        // end of the method.
        var attemptId = await _db.CreateClipPaymentAttemptAsync(new ClipPaymentAttempt
        {
            PaymentId = paymentId,
            AttemptNo = 1,
            Status = (int)PaymentStatus.Processing,
            StartedAtUtc = started
        });
        await _db.UpdateClipTransactionResultAsync(paymentId, (int)PaymentStatus.Processing, "Processing", null);

        int status;
        string? reason, error = null, pinpadRequestId = null, transactionId = null;
        try
        {
            // A null PosCode is looked up as "". A missing config throws into the catch below, so
            // the payment ends as Error.
            var config = await _db.GetClipConfigAsync(txn.PosCode ?? "")
                         ?? throw new InvalidOperationException($"Clip config not found for POS {txn.PosCode}");

            if (txn.IsMock)
            {
                // Random.Next excludes its upper bound, hence the +1. Math.Max keeps the range
                // valid when the max is below the min. With min 2 and max 5 the call is Next(2,
                // 6), giving 2 to 5 seconds; with min 3 and max 1 it is Next(3, 4), giving exactly
                // 3.
                var latency = Random.Shared.Next(config.MockLatencyMinSeconds, Math.Max(config.MockLatencyMinSeconds, config.MockLatencyMaxSeconds) + 1);
                _logger.LogInformation("Processing mock Clip payment {PaymentId} with command {MockCommand}, {Latency}s", paymentId, txn.MockCommand, latency);
                await Task.Delay(TimeSpan.FromSeconds(latency), cancellationToken);
                // Matching is case-insensitive. A null or unrecognised MockCommand approves the
                // payment.
                status = txn.MockCommand?.ToUpperInvariant() switch
                {
                    "FAIL" or "DECLINED" => (int)PaymentStatus.Declined,
                    "USER_CANCEL" => (int)PaymentStatus.Canceled,
                    "TIMEOUT" => (int)PaymentStatus.Timeout,
                    "ERROR" => (int)PaymentStatus.Error,
                    _ => (int)PaymentStatus.Approved
                };
                reason = "Mock " + StatusName(status);
                // The upper bound is exclusive, so mock ids run from MOCK-100000 to MOCK-999998.
                transactionId = status == (int)PaymentStatus.Approved ? "MOCK-" + Random.Shared.Next(100000, 999999) : null;
            }
            else
            {
                using var created = await SendAsync(config, HttpMethod.Post, PaymentsPath, txn.ApiRequestJson, cancellationToken);
                var json = await created.Content.ReadAsStringAsync(cancellationToken);
                // The response body is saved before the success check, so error bodies are kept on
                // the transaction too.
                await _db.UpdateClipTransactionApiEnvelopeAsync(paymentId, apiResponseJson: json);
                if (!created.IsSuccessStatusCode)
                    throw new HttpRequestException($"Clip API {(int)created.StatusCode}: {json}");

                pinpadRequestId = JsonSerializer.Deserialize<ClipApiCreatePaymentResponse>(json)?.PinpadRequestId
                                  ?? throw new InvalidOperationException("Clip API returned no pinpad_request_id.");
                // Saving the pin-pad request id is what lets CancelPaymentAsync find this
                // transaction later.
                await _db.UpdateClipTransactionProviderTxnIdAsync(paymentId, pinpadRequestId);

                // The deadline counts from the start of processing, so time spent on the POST uses
                // up part of the polling window.
                var deadline = started.AddSeconds(config.PollingTimeoutSeconds);
                ClipPaymentProviderData? data;
                while (true)
                {
                    // The delay comes before each poll, so the first status request is sent one
                    // interval after the POST. Cancelling the token throws here, and the catch
                    // turns that into Error.
                    await Task.Delay(TimeSpan.FromSeconds(config.PollingIntervalSeconds), cancellationToken);
                    using var polled = await SendAsync(config, HttpMethod.Get, $"{PaymentsPath}/{Uri.EscapeDataString(pinpadRequestId)}", null, cancellationToken);
                    json = await polled.Content.ReadAsStringAsync(cancellationToken);
                    // A non-success poll yields null data, which maps to Processing and keeps the
                    // loop going. A body that fails to deserialize throws into the catch instead.
                    data = polled.IsSuccessStatusCode ? JsonSerializer.Deserialize<ClipPaymentProviderData>(json) : null;
                    // Only polls that deserialized are saved, so the envelope keeps the last
                    // readable status.
                    if (data != null) await _db.UpdateClipTransactionApiEnvelopeAsync(paymentId, apiResponseJson: json);
                    status = MapApiStatus(data?.Status);
                    // Any mapped value at or above Approved in PaymentStatus's numeric order ends
                    // polling. MapApiStatus's fallback value, Processing, has to sort below
                    // Approved for polling to continue.
                    if (status >= (int)PaymentStatus.Approved) break;
                    // The deadline is checked only after a poll, so the last poll can end up to
                    // one interval plus one request time after it.
                    if (DateTime.UtcNow >= deadline)
                    {
                        status = (int)PaymentStatus.Timeout;
                        break;
                    }
                }

                // The error message is preferred, then the raw API status word. "Polling Timeout"
                // is used only when the last poll gave no data, so a timeout after a PENDING reply
                // has the reason "PENDING".
                reason = data?.ErrorMessage ?? data?.Status ?? "Polling Timeout";
                transactionId = data?.TransactionId;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error processing Clip payment {PaymentId}", paymentId);
            status = (int)PaymentStatus.Error;
            reason = "System Error: " + ex.Message;
            error = ex.Message;
        }

        var completedAt = DateTime.UtcNow;
        // The transaction gets its final status, and the attempt gets the same status with the
        // exception message, which is set only when the catch ran.
        await _db.UpdateClipTransactionResultAsync(paymentId, status, reason, completedAt, pinpadRequestId, transactionId);
        await _db.UpdateClipTransactionAttemptResultAsync(attemptId, status, completedAt, error);
    }

    public async Task<ClipPaymentStatusResponse?> GetPaymentAsync(Guid paymentId)
    {
        // Returns null when no row exists; otherwise the row as it is stored, in whatever state it
        // has reached.
        var txn = await _db.GetClipTransactionAsync(paymentId);
        return txn == null ? null : ToStatusResponse(txn);
    }

    public async Task<ClipPaymentStatusResponse?> GetPaymentByIdempotencyKeyAsync(string idempotencyKey)
    {
        var txn = await _db.GetClipTransactionByIdempotencyKeyAsync(idempotencyKey);
        return txn == null ? null : ToStatusResponse(txn);
    }

    /// <summary>
    /// The result is never null, even though the return type allows it. Failures are reported
    /// through ErrorMessage with IsSuccess left false.
    /// </summary>
    public async Task<ClipCancelPaymentResponse?> CancelPaymentAsync(string pinpadRequestId)
    {
        var result = new ClipCancelPaymentResponse { PinpadRequestId = pinpadRequestId };
        var txn = await _db.GetClipTransactionByProviderTxnIdAsync(pinpadRequestId);
        // The config is looked up only when the transaction exists, so its message takes priority.
        var config = txn == null ? null : await _db.GetClipConfigAsync(txn.PosCode ?? "");
        if (txn == null || config == null)
        {
            result.ErrorMessage = txn == null ? "Payment not found." : $"Clip config not found for POS {txn.PosCode}";
            return result;
        }

        try
        {
            // The call uses CancellationToken.None, so only the client timeout set in SendAsync
            // limits it.
            using var resp = await SendAsync(config, HttpMethod.Delete, $"{PaymentsPath}/{Uri.EscapeDataString(pinpadRequestId)}", null, CancellationToken.None);
            result.RawResponseJson = await resp.Content.ReadAsStringAsync();
            result.Status = ReadJsonString(result.RawResponseJson, "status");
            // The cancel response is stored before the success check, so rejected cancels are
            // recorded as well.
            await _db.UpdateClipTransactionApiEnvelopeAsync(txn.PaymentId, cancelResponseJson: result.RawResponseJson);
            if (!resp.IsSuccessStatusCode)
            {
                // The API's error_message field is preferred; if the body is not a JSON object or
                // lacks that field, the raw body is shown.
                result.ErrorMessage = $"Clip API {(int)resp.StatusCode}: {ReadJsonString(result.RawResponseJson, "error_message") ?? result.RawResponseJson}";
                return result;
            }

            // Any success status code marks the payment Canceled locally, whatever status word the
            // body contains.
            await _db.UpdateClipTransactionResultAsync(txn.PaymentId, (int)PaymentStatus.Canceled, "Canceled", DateTime.UtcNow);
            result.IsSuccess = true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error canceling Clip payment {PinpadRequestId}", pinpadRequestId);
            result.ErrorMessage = ex.Message;
        }
        return result;
    }

    /// <summary>
    /// The caller (005) passes the POS code; the device is the SerialNumberPos of that POS's
    /// clip.ClipConfig row, asked with that POS's credentials.
    /// </summary>
    public async Task<ClipDeviceStatusResponse?> GetDeviceStatusAsync(string serialNumberPos)
    {
        var result = new ClipDeviceStatusResponse();
        // The argument is used as the POS code for the config lookup. The device queried is the
        // serial number taken from that config.
        var config = await _db.GetClipConfigAsync(serialNumberPos);
        if (config == null)
        {
            result.ErrorMessage = $"Clip config not found for POS {serialNumberPos}";
            return result;
        }

        result.SerialNumberPos = config.SerialNumberPos;
        try
        {
            using var resp = await SendAsync(config, HttpMethod.Get, $"{DevicesPath}/{Uri.EscapeDataString(config.SerialNumberPos)}", null, CancellationToken.None);
            result.RawResponseJson = await resp.Content.ReadAsStringAsync();
            result.Status = ReadJsonString(result.RawResponseJson, "status");
            // A non-success reply still fills RawResponseJson and Status, so callers can inspect
            // the device answer.
            result.IsSuccess = resp.IsSuccessStatusCode;
            if (!result.IsSuccess)
                result.ErrorMessage = $"Clip API {(int)resp.StatusCode}: {ReadJsonString(result.RawResponseJson, "error_message") ?? result.RawResponseJson}";
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Clip device status for POS {PosCode}", serialNumberPos);
            result.ErrorMessage = ex.Message;
        }
        return result;
    }

    private async Task<HttpResponseMessage> SendAsync(ClipPaymentConfig config, HttpMethod method, string path, string? jsonBody, CancellationToken cancellationToken)
    {
        // A fresh client is taken from the factory on each call, and its Timeout is set from this
        // POS's config before it is used.
        var http = _httpClientFactory.CreateClient(HttpClientName);
        http.Timeout = TimeSpan.FromSeconds(config.RequestTimeoutSeconds);

        var message = new HttpRequestMessage(method, new Uri(new Uri(config.ApiBaseUrl.TrimEnd('/') + "/"), path));
        // Basic authentication is the Base64 of "ApiKey:ApiSecret" in UTF-8, sent with every call.
        message.Headers.Authorization = new AuthenticationHeaderValue("Basic",
            Convert.ToBase64String(Encoding.UTF8.GetBytes($"{config.ApiKey}:{config.ApiSecret}")));
        // Only the POST passes a body; the GET and DELETE calls pass null and send no content.
        if (jsonBody != null) message.Content = new StringContent(jsonBody, Encoding.UTF8, "application/json");

        return await http.SendAsync(message, cancellationToken);
    }

    /// <summary>
    /// Pin-pad status words to PaymentStatus; anything else (PENDING, IN_PROGRESS, unknown) is still open.
    /// </summary>
    private static int MapApiStatus(string? apiStatus) => apiStatus?.ToUpperInvariant() switch
    {
        "APPROVED" => (int)PaymentStatus.Approved,
        "DECLINED" or "REJECTED" => (int)PaymentStatus.Declined,
        "CANCELED" or "CANCELLED" => (int)PaymentStatus.Canceled,
        "EXPIRED" => (int)PaymentStatus.Timeout,
        "ERROR" => (int)PaymentStatus.Error,
        _ => (int)PaymentStatus.Processing
    };

    /// <summary>
    /// Numbers outside the PaymentStatus enum give "Unknown" instead of a bare number.
    /// </summary>
    private static string StatusName(int status)
        => Enum.IsDefined(typeof(PaymentStatus), status) ? ((PaymentStatus)status).ToString() : "Unknown";

    /// <summary>
    /// Always reports IsSuccess true, since it only describes a row that was found.
    /// </summary>
    private static ClipPaymentStatusResponse ToStatusResponse(ClipPaymentTransaction t)
    {
        ClipPaymentProviderData? data = null;
        if (!string.IsNullOrEmpty(t.ApiResponseJson))
        {
            // A malformed stored body becomes an empty data object, so ProviderData is still
            // present and carries the raw text. A stored literal "null" leaves data null.
            try { data = JsonSerializer.Deserialize<ClipPaymentProviderData>(t.ApiResponseJson); }
            catch (JsonException) { data = new ClipPaymentProviderData(); }
            if (data != null) data.RawResponseJson = t.ApiResponseJson;
        }

        return new ClipPaymentStatusResponse
        {
            IsSuccess = true,
            PaymentId = t.PaymentId,
            Status = StatusName(t.Status),
            StatusCode = t.Status,
            StatusReason = t.StatusReason,
            Amount = t.Amount,
            TipAmount = t.TipAmount,
            Currency = t.Currency,
            PosCode = t.PosCode,
            Reference = t.Reference1,
            PinpadRequestId = t.PinpadRequestId,
            ProviderTxnId = t.ProviderTxnId,
            Receipt = t.Receipt,
            IdempotencyKey = t.IdempotencyKey,
            CreatedAtUtc = t.CreatedAtUtc,
            CompletedAtUtc = t.CompletedAtUtc,
            ProviderData = data
        };
    }

    /// <summary>
    /// Returns null for a body that is not JSON, whose root is not an object, or that lacks the
    /// property. For a plain-text "Bad Gateway" body the parse throws, null comes back, and callers
    /// fall back to the raw text. Non-string values come back as their JSON text.
    /// </summary>
    private static string? ReadJsonString(string json, string name)
    {
        try
        {
            using var doc = JsonDocument.Parse(json);
            return doc.RootElement.ValueKind == JsonValueKind.Object && doc.RootElement.TryGetProperty(name, out var v) ? v.ToString() : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Used only by InitiatePaymentAsync; the numeric status codes carry HTTP meaning such as 404,
    /// 409 and 500.
    /// </summary>
    private static ClipCreatePaymentResponse CreateFailure(int statusCode, string status, string message)
        => new() { IsSuccess = false, StatusCode = statusCode, Status = status, ErrorMessage = message };

    /// <summary>
    /// Produces 64 lowercase hex characters. The result is compared as text with the stored
    /// RequestHash, so its case must not change.
    /// </summary>
    private static string ComputeSha256(string rawData)
        => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(rawData))).ToLowerInvariant();
}
