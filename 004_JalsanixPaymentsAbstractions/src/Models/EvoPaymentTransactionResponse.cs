/*
 * Holds one transaction result as a flat set of settable properties, most named after the
 * provider's snake_case keys. It also carries Folio, AccountPtr, IdempotencyKey, Reference1,
 * Reference2 and FecVta. Non-nullable strings start as empty strings, so readers see "" rather
 * than null for values never assigned. SecureSensitiveData, the only method, rewrites trn_trama in
 * place to mask the trn_usr_id and trn_password values.
 */
using System.Text.RegularExpressions;

namespace Jalsanix.Payments.Abstractions.Models;

public class EvoPaymentTransactionResponse
{
    public int trn_internal_respcode { get; set; }
    public long trn_id { get; set; }
    
    public string trn_msg_host { get; set; } = string.Empty;
    public string trn_reauths { get; set; } = string.Empty;
    public string trn_internal_mer_id { get; set; } = string.Empty;
    public string trn_internal_ter_id { get; set; } = string.Empty;
    public string trn_key { get; set; } = string.Empty;
    public string trn_external_mer_id { get; set; } = string.Empty;
    public string trn_external_ter_id { get; set; } = string.Empty;
    public string trn_pro_id { get; set; } = string.Empty;
    public string trn_auth_code { get; set; } = string.Empty;
    public string trn_aco_id { get; set; } = string.Empty;
    public string trn_pro_name { get; set; } = string.Empty;
    public string trn_bat_number_external { get; set; } = string.Empty;
    public string trn_cardholder_name { get; set; } = string.Empty;
    public string trn_host_date { get; set; } = string.Empty;
    public string trn_host_hour { get; set; } = string.Empty;
    public string trn_fechaTrans { get; set; } = string.Empty;

    public string mer_legend1 { get; set; } = string.Empty;
    public string mer_legend2 { get; set; } = string.Empty;
    public string mer_legend3 { get; set; } = string.Empty;

    /// <summary>
    /// These nullable members are separate from the trn_ strings. Reference1 and Reference2 are
    /// distinct from trn_referencia_1 and trn_referencia_2, and nothing here copies one into the
    /// other.
    /// </summary>
    public string? Folio { get; set; }
    public long? AccountPtr { get; set; }
    public string? IdempotencyKey { get; set; }
    public string? Reference1 { get; set; }
    public string? Reference2 { get; set; }

    public string trn_string_respuesta { get; set; } = string.Empty;
    public string trn_trama { get; set; } = string.Empty;
    public string trn_referencia_1 { get; set; } = string.Empty;
    public string trn_referencia_2 { get; set; } = string.Empty;
    public string trn_referencia_3 { get; set; } = string.Empty;
    public string trn_cur_id { get; set; } = string.Empty;
    public string trn_AID { get; set; } = string.Empty;
    public string trn_assembly { get; set; } = string.Empty;
    public string trn_fii { get; set; } = string.Empty;

    public string trn_token_B5 { get; set; } = string.Empty;
    public string trn_token_B6 { get; set; } = string.Empty;
    public string trn_token_ER { get; set; } = string.Empty;
    public string trn_token_ET { get; set; } = string.Empty;
    public string trn_label { get; set; } = string.Empty;
    public string trn_aprnam { get; set; } = string.Empty;
    public string trn_emv_cryptogram { get; set; } = string.Empty;

    public decimal trn_amount { get; set; }
    public decimal trn_tip_amount { get; set; }
    public decimal trn_cashback_amount { get; set; }
    public int trn_qty_pay { get; set; }

    public long trn_type_id { get; set; }
    public long trn_subtype_id { get; set; }
    public int trn_input_mode { get; set; }
    public int trn_pre_type { get; set; }
    /// <summary>
    /// An int kept apart from the string trn_cur_id; neither is derived from the other.
    /// </summary>
    public int trn_cur_id1 { get; set; }
    public int trn_fe { get; set; }

    public string documento { get; set; } = string.Empty;
    public string documentoDesc { get; set; } = string.Empty;
    public string fii { get; set; } = string.Empty;
    public string ctlsString { get; set; } = string.Empty;
    public string firma { get; set; } = string.Empty;

    public DateTime? FecVta { get; set; }

    /// <summary>
    /// Each Regex.Replace keeps the key through the $1 group and replaces everything up to the next
    /// '|' or the end of the string with ***, at every occurrence. Example:
    /// "a=1|trn_usr_id=abc|trn_password=xyz|b=2" becomes "a=1|trn_usr_id=***|trn_password=***|b=2".
    /// Matching is case-sensitive, and a second call leaves the result unchanged.
    /// </summary>
    public void SecureSensitiveData()
    {
        // Skips a null or empty trama; it can be null only if null was assigned explicitly.
        if (!string.IsNullOrEmpty(trn_trama))
        {
            trn_trama = Regex.Replace(trn_trama, @"(trn_usr_id=)[^|]*", "$1***");
            trn_trama = Regex.Replace(trn_trama, @"(trn_password=)[^|]*", "$1***");
        }
    }
}
