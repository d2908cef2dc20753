using System.Text.Json.Serialization;

namespace Jalsanix.Payments.Providers.Clip.Models;

/// <summary>
/// Handles the actual Clip API response — pinpad_request_id is a string, not an integer.
/// </summary>
internal sealed class ClipApiCreatePaymentResponse
{
    /// <summary>
    /// Held as a string so an identifier that is not a number still deserializes; parsing it as an
    /// integer would fail.
    /// </summary>
    [JsonPropertyName("pinpad_request_id")] public string? PinpadRequestId { get; set; }
    [JsonPropertyName("reference")] public string? Reference { get; set; }
    /// <summary>
    /// Amount stays textual exactly as received, with no numeric conversion.
    /// </summary>
    [JsonPropertyName("amount")] public string? Amount { get; set; }
    [JsonPropertyName("serial_number_pos")] public string? SerialNumberPos { get; set; }
}
