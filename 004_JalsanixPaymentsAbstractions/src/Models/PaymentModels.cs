/*
 * Defines the payment status codes, the full record of one payment transaction, and the summary
 * and detail shapes returned by the transaction-log queries. PaymentTransaction stores its status
 * as an int, so PaymentStatus values are cast in and out. TransactionLogDetail inherits every
 * summary column and adds identifiers, card data and raw payloads, so one detail object can stand
 * in wherever a summary is expected. DisplayName attributes carry the Spanish captions for those
 * columns.
 */
using System.ComponentModel;

namespace Jalsanix.Payments.Abstractions.Models;

/// <summary>
/// Estatus canónico de una transacción.
/// </summary>
public enum PaymentStatus
{
    /// <summary>
    /// Values are explicit. The stages below 100 step by 10 (0, 10, 20, 30), and Approved through
    /// Error step by 100 from 100 to 500, so comparing a status with 100 separates the two groups.
    /// </summary>
    Pending         = 0,
    WaitingForCard  = 10,
    WaitingForPin   = 20,
    Processing      = 30,
    Approved        = 100,
    Declined        = 200,
    Canceled        = 300,
    Timeout         = 400,
    Error           = 500,
}

/// <summary>Registro de una transacción de pago.</summary>
public class PaymentTransaction
{
    public Guid PaymentId { get; set; }
    public int ProviderId { get; set; }
    public Guid TerminalId { get; set; }
    public int Operation { get; set; }
    /// <summary>
    /// Holds a PaymentStatus as an int. A cast such as (PaymentStatus)150 succeeds without error
    /// yet matches no named member, so values read back are not checked against the enum.
    /// </summary>
    public int Status { get; set; }
    public string? StatusReason { get; set; }

    public decimal Amount { get; set; }
    public decimal TipAmount { get; set; }
    public decimal CashbackAmount { get; set; }

    public string? OrderId { get; set; }
    public string? AccountNo { get; set; }
    /// <summary>
    /// Defaults to MXN whenever no other currency is assigned.
    /// </summary>
    public string Currency { get; set; } = "MXN";

    public string? Folio { get; set; }
    public long? AccountPtr { get; set; }
    public string? CashierUserId { get; set; }
    /// <summary>
    /// A string here, while TransactionLogSummary exposes TrackingNumber as long? and
    /// GetPaymentTransactionByTrackingNumberAsync takes a string.
    /// </summary>
    public string? NoSeguimiento { get; set; }

    public string? ProviderTxnId { get; set; }
    public string? IdempotencyKey { get; set; }
    public string? RequestHash { get; set; }

    public string? Reference1 { get; set; }
    public string? Reference2 { get; set; }

    public string? CorrelationId { get; set; }

    public DateTime CreatedAtUtc { get; set; }
    public DateTime? UpdatedAtUtc { get; set; }
    public DateTime? SentAtUtc { get; set; }
    public DateTime? CompletedAtUtc { get; set; }
    public DateTime? ExpiresAtUtc { get; set; }

    public string? Receipt { get; set; }

    public string? ApiRequestJson { get; set; }
    public string? ApiResponseJson { get; set; }
    public int? ElapsedMs { get; set; }

    public bool IsMock { get; set; }
    public string? MockCommand { get; set; }

    public DateTime? SaleDate { get; set; }
}

/// <summary>
/// Modelo de lista para consulta de bitácoras.
/// </summary>
public class TransactionLogSummary
{
    /// <summary>
    /// DisplayName only supplies a caption: a reader of the attribute shows Id Bitacora in place of
    /// LogId. Code and serialization still use the property name.
    /// </summary>
    [DisplayName("Id Bitacora")]
    public int LogId { get; set; }

    [DisplayName("Fecha")]
    public DateTime CreatedAt { get; set; }

    [DisplayName("Fecha Venta")]
    public DateTime? SaleDate { get; set; }

    [DisplayName("No Seguimiento")]
    public long? TrackingNumber { get; set; }

    [DisplayName("PaymentId")]
    public Guid? PaymentId { get; set; }

    [DisplayName("Monto")]
    public decimal Amount { get; set; }

    [DisplayName("Propina")]
    public decimal TipAmount { get; set; }

    /// <summary>
    /// Nullable, so a log row can lack a response code.
    /// </summary>
    [DisplayName("RespCode")]
    public int? ResponseCode { get; set; }

    [DisplayName("Mock")]
    public bool IsMock { get; set; }

    [DisplayName("POS")]
    public string Pos { get; set; } = string.Empty;

    [DisplayName("Cajero")]
    public string Cashier { get; set; } = string.Empty;

    [DisplayName("Cuenta")]
    public string Account { get; set; } = string.Empty;

    [DisplayName("Mensaje Host")]
    public string HostMessage { get; set; } = string.Empty;

    [DisplayName("Operacion")]
    public string OperationName { get; set; } = string.Empty;

    [DisplayName("Estado")]
    public string StatusName { get; set; } = string.Empty;
}

/// <summary>
/// Modelo de detalle para consulta de bitácora.
/// </summary>
public class TransactionLogDetail : TransactionLogSummary
{
    [DisplayName("CtaPtr")]
    public long? AccountPtr { get; set; }

    [DisplayName("TrnId")]
    public long? TransactionId { get; set; }

    [DisplayName("Completada UTC")]
    public DateTime? CompletedAtUtc { get; set; }

    [DisplayName("Folio")]
    public string Folio { get; set; } = string.Empty;

    [DisplayName("ProviderTxnId")]
    public string ProviderTxnId { get; set; } = string.Empty;

    [DisplayName("StatusReason")]
    public string StatusReason { get; set; } = string.Empty;

    [DisplayName("IdempotencyKey")]
    public string IdempotencyKey { get; set; } = string.Empty;

    [DisplayName("AuthCode")]
    public string AuthCode { get; set; } = string.Empty;

    [DisplayName("Cardholder")]
    public string CardholderName { get; set; } = string.Empty;

    [DisplayName("FII")]
    public string Fii { get; set; } = string.Empty;

    [DisplayName("Referencia 1")]
    public string Reference1 { get; set; } = string.Empty;

    [DisplayName("Referencia 2")]
    public string Reference2 { get; set; } = string.Empty;

    [DisplayName("Referencia 3")]
    public string Reference3 { get; set; } = string.Empty;

    [DisplayName("Documento")]
    public string Document { get; set; } = string.Empty;

    [DisplayName("Descripcion Documento")]
    public string DocumentDescription { get; set; } = string.Empty;

    /// <summary>
    /// These four payload properties carry no DisplayName, so a DisplayName lookup falls back to
    /// the property name itself.
    /// </summary>
    public string RequestPayload { get; set; } = string.Empty;
    public string ResponsePayload { get; set; } = string.Empty;
    public string ApiRequestJson { get; set; } = string.Empty;
    public string ApiResponseJson { get; set; } = string.Empty;
}
