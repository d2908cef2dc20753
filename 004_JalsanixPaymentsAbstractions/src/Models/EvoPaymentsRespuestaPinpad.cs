/*
 * Holds a pinpad reply as two strings, response and trama. SecureSensitiveData masks the
 * trn_usr_id and trn_password values inside trama the same way EvoPaymentTransactionResponse does.
 */
using System.Text.RegularExpressions;

namespace Jalsanix.Payments.Abstractions.Models;

public class EvoPaymentsRespuestaPinpad
{
    public string response { get; set; } = string.Empty;
    public string trama { get; set; } = string.Empty;

    public void SecureSensitiveData()
    {
        if (!string.IsNullOrEmpty(trama))
        {
            trama = Regex.Replace(trama, @"(trn_usr_id=)[^|]*", "$1***");
            trama = Regex.Replace(trama, @"(trn_password=)[^|]*", "$1***");
        }
    }
}
