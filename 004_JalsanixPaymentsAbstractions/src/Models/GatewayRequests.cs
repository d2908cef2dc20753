/*
 * Defines the JSON request bodies for creating, canceling and reprinting payments, initializing
 * the pinpad and updating transaction metadata. Each JsonPropertyName fixes the camelCase wire
 * key, such as ref1 for Ref1. Strings start empty and booleans false, so keys missing from a body
 * leave those defaults.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Jalsanix.Payments.Abstractions.Models;

/// <summary>
/// Request payload for creating a new payment transaction.
/// </summary>
public class CreatePaymentRequest
{
    [Required]
    [JsonPropertyName("amount")]
    public decimal Amount { get; set; }

    [JsonPropertyName("tip")]
    public decimal Tip { get; set; }

    [JsonPropertyName("pos")]
    public string Pos { get; set; } = string.Empty;

    [JsonPropertyName("cashier")]
    public string Cashier { get; set; } = string.Empty;

    [JsonPropertyName("account")]
    public string Account { get; set; } = string.Empty;

    [JsonPropertyName("ref1")]
    public string Ref1 { get; set; } = string.Empty;

    [JsonPropertyName("ref2")]
    public string Ref2 { get; set; } = string.Empty;

    [JsonPropertyName("isMock")]
    [DefaultValue(false)]
    public bool IsMock { get; set; } = false;

    [JsonPropertyName("mockCommand")]
    public string? MockCommand { get; set; }

    /// <summary>
    /// Nullable, so an absent saleDate stays null instead of becoming a default date.
    /// </summary>
    [JsonPropertyName("saleDate")]
    public DateTime? SaleDate { get; set; }
}

/// <summary>Request para cancelar una transacción en el PINPAD/POS.</summary>
public class CancelPaymentRequest
{
    [JsonPropertyName("pos")]
    public string Pos { get; set; } = string.Empty;

    [JsonPropertyName("cashier")]
    public string Cashier { get; set; } = string.Empty;
}

/// <summary>Request para reimprimir comprobante de transacción.</summary>
public class ReprintPaymentRequest
{
    [JsonPropertyName("pos")]
    public string Pos { get; set; } = string.Empty;

    [JsonPropertyName("cashier")]
    public string Cashier { get; set; } = string.Empty;
}

/// <summary>Request para inicializar PINPAD.</summary>
public class InitPinpadRequest
{
    [JsonPropertyName("pos")]
    public string Pos { get; set; } = string.Empty;

    [JsonPropertyName("cashier")]
    public string Cashier { get; set; } = string.Empty;

    [JsonPropertyName("modifyPort")]
    public bool ModifyPort { get; set; } = false;
}

/// <summary>Request para actualizar metadatos de transacción (Folio y CtaPtr).</summary>
public class UpdateTransactionMetadataRequest
{
    [JsonPropertyName("folio")]
    public string Folio { get; set; } = string.Empty;

    /// <summary>
    /// Folio and AccountPtr line up with the folio and accountPtr arguments of
    /// UpdateEvoTransactionFolioAsync. An absent accountPtr binds as 0.
    /// </summary>
    [JsonPropertyName("accountPtr")]
    public long AccountPtr { get; set; }
}
