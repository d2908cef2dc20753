/*
 * Carries receipt text as the single JSON field receiptContent, empty by default.
 */
using System.Text.Json.Serialization;

namespace Jalsanix.Payments.Abstractions.Models;

public class ReceiptResponse
{
    [JsonPropertyName("receiptContent")]
    public string ReceiptContent { get; set; } = string.Empty;
}
