/*
 * Defines the Clip payment data: the service configuration, the create-payment request with its
 * preference flags, the provider data with snake_case JSON names, and the stored transaction and
 * per-attempt records. The request maps both camelCase and snake_case keys onto the same values
 * and keeps Preferences from ever being null. Provider amounts are held as strings, while the
 * stored transaction keeps them as decimals.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Jalsanix.Payments.Abstractions.Models;

/// <summary>
/// Records a single attempt for the payment whose Guid is in PaymentId. The completion time, error
/// and elapsed milliseconds are nullable and may be absent.
/// </summary>
public class ClipPaymentAttempt
{
    public Guid AttemptId { get; set; }
    public Guid PaymentId { get; set; }
    public int AttemptNo { get; set; }
    public int Status { get; set; }
    public DateTime StartedAtUtc { get; set; }
    public DateTime? CompletedAtUtc { get; set; }
    public string? LastError { get; set; }
    public int? ElapsedMs { get; set; }
}

public class ClipPaymentConfig
{
    public string PosCode { get; set; } = string.Empty;
    public string SerialNumberPos { get; set; } = string.Empty;
    public string WebApiUrl { get; set; } = string.Empty;
    public string WebApiApiKey { get; set; } = string.Empty;
    public string ApiBaseUrl { get; set; } = "https://api.payclip.io";
    public string ApiKey { get; set; } = string.Empty;
    public string ApiSecret { get; set; } = string.Empty;
    public string? WebhookUrl { get; set; }
    /// <summary>
    /// With the defaults, the 120-second polling window ends before the 180-second reaper window.
    /// </summary>
    public int PollingIntervalSeconds { get; set; } = 3;
    public int PollingTimeoutSeconds { get; set; } = 120;
    public int ReaperTimeoutSeconds { get; set; } = 180;
    public int RequestTimeoutSeconds { get; set; } = 30;
    public int RetryAfterSeconds { get; set; } = 3;
    /// <summary>
    /// The defaults give a mock latency range of 15 to 30.
    /// </summary>
    public int MockLatencyMinSeconds { get; set; } = 15;
    public int MockLatencyMaxSeconds { get; set; } = 30;
    public bool IsActive { get; set; } = true;
}

/// <summary>
/// Flags sent under snake_case keys. Tip, retry, auto-return and auto-print-receipt default to
/// true, and the rest default to false.
/// </summary>
public class ClipPaymentPreferences
{
    [JsonPropertyName("is_msi_enabled")]
    public bool IsMsiEnabled { get; set; }

    [JsonPropertyName("is_mci_enabled")]
    public bool IsMciEnabled { get; set; }

    [JsonPropertyName("is_dcc_enabled")]
    public bool IsDccEnabled { get; set; }

    [JsonPropertyName("is_split_payment_enabled")]
    public bool IsSplitPaymentEnabled { get; set; }

    [JsonPropertyName("is_share_enabled")]
    public bool IsShareEnabled { get; set; }

    [JsonPropertyName("is_tip_enabled")]
    public bool IsTipEnabled { get; set; } = true;

    [JsonPropertyName("is_retry_enabled")]
    public bool IsRetryEnabled { get; set; } = true;

    [JsonPropertyName("is_auto_return_enabled")]
    public bool IsAutoReturnEnabled { get; set; } = true;

    [JsonPropertyName("is_auto_print_receipt_enabled")]
    public bool IsAutoPrintReceiptEnabled { get; set; } = true;
}

public class ClipCreatePaymentRequest
{
    [Required]
    [JsonPropertyName("pos")]
    public string Pos { get; set; } = string.Empty;

    [Required]
    [JsonPropertyName("reference")]
    public string Reference { get; set; } = string.Empty;

    [Required]
    [JsonPropertyName("amount")]
    public decimal Amount { get; set; }

    /// <summary>
    /// Set directly by the camelCase key isMock, or indirectly through IsMockLegacy.
    /// </summary>
    [JsonPropertyName("isMock")]
    [DefaultValue(false)]
    public bool IsMock { get; set; }

    /// <summary>
    /// Write-only alias: a payload using is_mock sets IsMock, so either spelling lands in one
    /// value, and if both are present the one assigned last wins. Having no getter, it is never
    /// written back out.
    /// </summary>
    [JsonPropertyName("is_mock")]
    public bool IsMockLegacy { set => IsMock = value; }

    [JsonPropertyName("mockCommand")]
    public string? MockCommand { get; set; }

    /// <summary>
    /// The same alias pattern, mapping mock_command onto MockCommand.
    /// </summary>
    [JsonPropertyName("mock_command")]
    public string? MockCommandLegacy { set => MockCommand = value; }

    [JsonPropertyName("tip_amount")]
    public decimal? TipAmount { get; set; }

    /// <summary>
    /// The backing field starts as a default preferences object, so a request built in code has one
    /// without Preferences being set.
    /// </summary>
    private ClipPaymentPreferences _preferences = new();

    [JsonPropertyName("preferences")]
    public ClipPaymentPreferences Preferences
    {
        get => _preferences;
        // A null assignment, such as "preferences": null in JSON, is replaced by a fresh default
        // object, so readers never see null.
        set => _preferences = value ?? new ClipPaymentPreferences();
    }

    [JsonPropertyName("webhook_url")]
    public string? WebhookUrl { get; set; }
}

/// <summary>
/// Provider-side view of a payment with snake_case JSON names. Amounts are kept as text, unlike the
/// decimal fields of ClipPaymentTransaction.
/// </summary>
public class ClipPaymentProviderData
{
    [JsonPropertyName("pinpad_request_id")]
    public string? PinpadRequestId { get; set; }

    [JsonPropertyName("reference")]
    public string? Reference { get; set; }

    [JsonPropertyName("amount")]
    public string? Amount { get; set; }

    [JsonPropertyName("amount_paid")]
    public string? AmountPaid { get; set; }

    [JsonPropertyName("tip_amount")]
    public string? TipAmount { get; set; }

    [JsonPropertyName("create_date")]
    public DateTime? CreateDate { get; set; }

    [JsonPropertyName("status")]
    public string? Status { get; set; }

    [JsonPropertyName("transaction_id")]
    public string? TransactionId { get; set; }

    [JsonPropertyName("entry_mode")]
    public string? EntryMode { get; set; }

    [JsonPropertyName("serial_number_pos")]
    public string? SerialNumberPos { get; set; }

    [JsonPropertyName("error_code")]
    public string? ErrorCode { get; set; }

    [JsonPropertyName("error_message")]
    public string? ErrorMessage { get; set; }

    [JsonPropertyName("raw_response_json")]
    public string? RawResponseJson { get; set; }
}

/// <summary>
/// Stored record of one payment: request and response JSON, idempotency key, request hash, and UTC
/// timestamps that are all nullable except CreatedAtUtc.
/// </summary>
public class ClipPaymentTransaction
{
    public Guid PaymentId { get; set; }
    public int ProviderId { get; set; }
    public Guid TerminalId { get; set; }
    public int Operation { get; set; }
    public int Status { get; set; }
    public string? StatusReason { get; set; }
    public decimal Amount { get; set; }
    /// <summary>
    /// Non-nullable here, so it reads 0 unless set, while the request's TipAmount can be null.
    /// </summary>
    public decimal TipAmount { get; set; }
    public string Currency { get; set; } = "MXN";
    public string? PosCode { get; set; }
    public string? OrderId { get; set; }
    public string? Reference1 { get; set; }
    public string? Reference2 { get; set; }
    public string? SerialNumberPos { get; set; }
    public string? MerchantId { get; set; }
    public string? PinpadRequestId { get; set; }
    public string? ProviderTxnId { get; set; }
    public string? TransactionId { get; set; }
    public string? AuthCode { get; set; }
    public string? MockCommand { get; set; }
    public string? IdempotencyKey { get; set; }
    public string? RequestHash { get; set; }
    public string? WebhookUrl { get; set; }
    public string? ApiRequestJson { get; set; }
    public string? ApiResponseJson { get; set; }
    public string? CancelResponseJson { get; set; }
    public string? Receipt { get; set; }
    public DateTime CreatedAtUtc { get; set; }
    public DateTime? UpdatedAtUtc { get; set; }
    public DateTime? SentAtUtc { get; set; }
    public DateTime? CompletedAtUtc { get; set; }
    public DateTime? ExpiresAtUtc { get; set; }
    public int? ElapsedMs { get; set; }
    public bool IsMock { get; set; }
    public DateTime? SaleDate { get; set; }
}
