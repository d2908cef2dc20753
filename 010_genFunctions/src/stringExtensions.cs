using System;
using System.Globalization;
using System.Text;

namespace genFunctions
{
    /// <summary>
    /// String extensions used by errorLog and by SylaRix (funcionesPinpad imports genFunctions):
    /// checks, tolerant number parsing, the amount in words for vouchers, and the reading of the
    /// pinpad EMV tokens a transaction keeps ("! TAG" + 5-digit length + " " + value, as the
    /// drivers' getToken returns them; the tag starts with a space).
    /// </summary>
    public static class stringExtensions
    {
        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// Same rule as math.isInteger: true when the text parses as an Int32.
        /// </summary>
        public static bool isInteger(this string s)
        {
            int value;
            return int.TryParse(s, out value);
        }

        /// <summary>
        /// Amounts come as "1234.50" or "1,234.50"; null, empty or unreadable text gives 0.
        /// </summary>
        public static decimal ToValidatedDecimal(this string s)
        {
            decimal value;
            if (s != null && decimal.TryParse(s.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return 0m;
        }

        /// <summary>
        /// Response codes such as "00" or "05"; null, empty or unreadable text gives 0.
        /// </summary>
        public static int ToValidatedInt32(this string s)
        {
            int value;
            if (s != null && int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return 0;
        }

        /// <summary>
        /// The token with the given tag (" B3", " CZ"...), header included, or "" when absent.
        /// The value is cut at the end of the text when the length field says more.
        /// </summary>
        private static string token(string tokens, string tag)
        {
            if (string.IsNullOrEmpty(tokens))
            {
                return "";
            }
            int start = tokens.IndexOf(tag, StringComparison.Ordinal);
            while (start >= 0)
            {
                int length;
                if (start + 9 <= tokens.Length && int.TryParse(tokens.Substring(start + 3, 5), NumberStyles.None, CultureInfo.InvariantCulture, out length))
                {
                    return tokens.Substring(start, Math.Min(9 + length, tokens.Length - start));
                }
                start = tokens.IndexOf(tag, start + 1, StringComparison.Ordinal);
            }
            return "";
        }

        /// <summary>
        /// AID of the chip application: B3 characters 57 to 70 (as the drivers' getAID).
        /// </summary>
        public static string tkAID(this string tokens)
        {
            string b3 = token(tokens, " B3");
            return b3.Length >= 71 ? b3.Substring(57, 14) : "";
        }

        /// <summary>
        /// Financial institution id of a contactless read: CZ characters 13 to 20 (as getFII).
        /// </summary>
        public static string tkFII(this string tokens)
        {
            string cz = token(tokens, " CZ");
            return cz.Length >= 22 ? cz.Substring(13, 8) : "";
        }

        /// <summary>
        /// Electronic signature (no paper signature line): B3 holds "03" at 49 and "02" at 51
        /// (as getFE).
        /// </summary>
        public static bool tkIsElectronicSignature(this string tokens)
        {
            string b3 = token(tokens, " B3");
            return b3.Length >= 53 && b3.Substring(49, 2) == "03" && b3.Substring(51, 2) == "02";
        }

        private static readonly string[] unidades = { "", "UN", "DOS", "TRES", "CUATRO", "CINCO", "SEIS", "SIETE", "OCHO", "NUEVE", "DIEZ",
            "ONCE", "DOCE", "TRECE", "CATORCE", "QUINCE", "DIECISEIS", "DIECISIETE", "DIECIOCHO", "DIECINUEVE", "VEINTE",
            "VEINTIUN", "VEINTIDOS", "VEINTITRES", "VEINTICUATRO", "VEINTICINCO", "VEINTISEIS", "VEINTISIETE", "VEINTIOCHO", "VEINTINUEVE" };
        private static readonly string[] decenas = { "", "", "", "TREINTA", "CUARENTA", "CINCUENTA", "SESENTA", "SETENTA", "OCHENTA", "NOVENTA" };
        private static readonly string[] centenas = { "", "CIENTO", "DOSCIENTOS", "TRESCIENTOS", "CUATROCIENTOS", "QUINIENTOS", "SEISCIENTOS", "SETECIENTOS", "OCHOCIENTOS", "NOVECIENTOS" };

        /// <summary>Words for 0..999 ("" for 0).</summary>
        private static string hastaMil(int n)
        {
            if (n == 100)
            {
                return "CIEN";
            }
            StringBuilder sb = new StringBuilder(centenas[n / 100]);
            int resto = n % 100;
            if (resto > 0)
            {
                if (sb.Length > 0) sb.Append(' ');
                if (resto < 30)
                {
                    sb.Append(unidades[resto]);
                }
                else
                {
                    sb.Append(decenas[resto / 10]);
                    if (resto % 10 > 0) sb.Append(" Y ").Append(unidades[resto % 10]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Amount in words for the voucher, e.g. "1,234.50" → "MIL DOSCIENTOS TREINTA Y CUATRO
        /// PESOS 50/100 M.N."; unreadable text counts as 0 ("CERO PESOS 00/100 M.N.").
        /// </summary>
        public static string cantidadEnLetras(this string amount)
        {
            decimal value = Math.Round(Math.Abs(amount.ToValidatedDecimal()), 2);
            long enteros = (long)Math.Truncate(value);
            int centavos = (int)((value - enteros) * 100);

            string letras;
            if (enteros == 0)
            {
                letras = "CERO";
            }
            else
            {
                int millones = (int)(enteros / 1000000);
                int miles = (int)(enteros / 1000 % 1000);
                int resto = (int)(enteros % 1000);
                StringBuilder sb = new StringBuilder();
                if (millones > 0)
                {
                    sb.Append(millones == 1 ? "UN MILLON" : hastaMil(millones) + " MILLONES");
                }
                if (miles > 0)
                {
                    if (sb.Length > 0) sb.Append(' ');
                    sb.Append(miles == 1 ? "MIL" : hastaMil(miles) + " MIL");
                }
                if (resto > 0)
                {
                    if (sb.Length > 0) sb.Append(' ');
                    sb.Append(hastaMil(resto));
                }
                letras = sb.ToString();
            }
            string moneda = enteros == 1 ? " PESO " : (enteros > 0 && enteros % 1000000 == 0 ? " DE PESOS " : " PESOS ");
            return letras + moneda + centavos.ToString("00") + "/100 M.N.";
        }
    }
}
