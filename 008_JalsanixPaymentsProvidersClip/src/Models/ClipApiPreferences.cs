/*
 * Holds boolean payment preference flags, mapped to snake_case JSON names through System.Text.Json
 * property attributes.
 */
using System.Text.Json.Serialization;

namespace Jalsanix.Payments.Providers.Clip.Models;

internal sealed class ClipApiPreferences
{
    [JsonPropertyName("is_tip_enabled")] public bool IsTipEnabled { get; set; }
    [JsonPropertyName("is_msi_enabled")] public bool IsMsiEnabled { get; set; }
    [JsonPropertyName("is_mci_enabled")] public bool IsMciEnabled { get; set; }
    [JsonPropertyName("is_dcc_enabled")] public bool IsDccEnabled { get; set; }
    [JsonPropertyName("is_split_payment_enabled")] public bool IsSplitPaymentEnabled { get; set; }
    [JsonPropertyName("is_share_enabled")] public bool IsShareEnabled { get; set; }
    /// <summary>
    /// Retry, auto-return and auto-print receipt default to true, while the six flags above start
    /// false, so a new instance enables only these three.
    /// </summary>
    [JsonPropertyName("is_retry_enabled")] public bool IsRetryEnabled { get; set; } = true;
    [JsonPropertyName("is_auto_return_enabled")] public bool IsAutoReturnEnabled { get; set; } = true;
    [JsonPropertyName("is_auto_print_receipt_enabled")] public bool IsAutoPrintReceiptEnabled { get; set; } = true;
}
