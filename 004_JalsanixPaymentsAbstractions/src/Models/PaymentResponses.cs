/*
 * Response models of the payments API, with only settable properties and no logic.
 * AcceptedPaymentResponse and PaymentStatusResponse serve the Evo flow, which BackendApiService
 * reads with JsonSerializerDefaults.Web (camelCase, case-insensitive). The Clip types cover
 * create, status, cancel and device status. Initializers such as empty strings and "MXN" stay in
 * place whenever the JSON omits the property.
 */
namespace Jalsanix.Payments.Abstractions.Models;

/// <summary>
/// Respuesta 202 al iniciar un pago asíncrono; StatusUrl es la ruta que el cliente consulta.
/// </summary>
public class AcceptedPaymentResponse
{
    public Guid PaymentId { get; set; }
    public string Status { get; set; } = string.Empty;
    public int StatusCode { get; set; }
    public string StatusUrl { get; set; } = string.Empty;
    /// <summary>
    /// An int that defaults to 0 when missing, unlike ClipCreatePaymentResponse's nullable one.
    /// </summary>
    public int RetryAfterSeconds { get; set; }
    public DateTime CreatedAtUtc { get; set; }
    /// <summary>
    /// Echoes the Idempotency-Key sent with the sale; BackendApiService can look the payment up
    /// again by this key.
    /// </summary>
    public string? IdempotencyKey { get; set; }
}

/// <summary>
/// Estado de un pago para el cliente que lo consulta; ProviderData lleva el detalle del proveedor.
/// </summary>
public class PaymentStatusResponse
{
    public Guid PaymentId { get; set; }
    public int ProviderId { get; set; }
    public string Status { get; set; } = string.Empty;
    public int StatusCode { get; set; }
    public decimal Amount { get; set; }
    public decimal Tip { get; set; }
    /// <summary>
    /// Stays "MXN" when the body carries no currency, because the deserializer sets only the
    /// properties present.
    /// </summary>
    public string Currency { get; set; } = "MXN";
    public string? ProviderTxnId { get; set; }
    public string? AuthCode { get; set; }
    public string? OrderId { get; set; }
    public string? Folio { get; set; }
    /// <summary>
    /// A long, matching the accountPtr that UpdateMetadataAsync sends together with the folio.
    /// </summary>
    public long AccountPtr { get; set; }
    public string? Reason { get; set; }
    public string? Receipt { get; set; }
    public DateTime CreatedAtUtc { get; set; }
    /// <summary>
    /// Nullable, unlike CreatedAtUtc, so an absent value reads as null rather than
    /// DateTime.MinValue.
    /// </summary>
    public DateTime? CompletedAtUtc { get; set; }
    public string? IdempotencyKey { get; set; }
    /// <summary>
    /// Typed to the Evo transaction model; the Clip status carries ClipPaymentProviderData in its
    /// own type.
    /// </summary>
    public EvoPaymentTransactionResponse? ProviderData { get; set; }
}

public class ClipCreatePaymentResponse
{
    public bool IsSuccess { get; set; }
    public int StatusCode { get; set; }
    public string Status { get; set; } = string.Empty;
    public string? ErrorMessage { get; set; }
    /// <summary>
    /// True cuando la llave de idempotencia ya tenía un pago; no se encola otro trabajo.
    /// </summary>
    public bool IsExisting { get; set; }
    public Guid PaymentId { get; set; }
    public string StatusUrl { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so a missing value stays null instead of becoming 0.
    /// </summary>
    public int? RetryAfterSeconds { get; set; }
}

public class ClipPaymentStatusResponse
{
    public bool IsSuccess { get; set; }
    public string? ErrorMessage { get; set; }
    public Guid PaymentId { get; set; }
    public string Status { get; set; } = string.Empty;
    public int StatusCode { get; set; }
    public string? StatusReason { get; set; }
    public decimal Amount { get; set; }
    /// <summary>
    /// Named TipAmount here and Tip in PaymentStatusResponse, so the two map to different JSON
    /// names.
    /// </summary>
    public decimal TipAmount { get; set; }
    public string Currency { get; set; } = "MXN";
    public string? PosCode { get; set; }
    public string? Reference { get; set; }
    public string? PinpadRequestId { get; set; }
    public string? ProviderTxnId { get; set; }
    public string? Receipt { get; set; }
    public string? IdempotencyKey { get; set; }
    public DateTime CreatedAtUtc { get; set; }
    public DateTime? CompletedAtUtc { get; set; }
    public ClipPaymentProviderData? ProviderData { get; set; }
}

public class ClipCancelPaymentResponse
{
    public bool IsSuccess { get; set; }
    public string? ErrorMessage { get; set; }
    public string? PinpadRequestId { get; set; }
    public string? Status { get; set; }
    /// <summary>
    /// The body is kept as raw JSON text rather than parsed.
    /// </summary>
    public string? RawResponseJson { get; set; }
}

public class ClipDeviceStatusResponse
{
    public bool IsSuccess { get; set; }
    public string? ErrorMessage { get; set; }
    public string? SerialNumberPos { get; set; }
    public string? Status { get; set; }
    public string? RawResponseJson { get; set; }
}
