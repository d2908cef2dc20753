/*
 * Provides stateless helpers: a date recency check, an MD5 hex digest, string padding, numeric
 * tests, and a list of MAC addresses for active Ethernet adapters. grupoTrans pairs a group label
 * with a decimal running total and a counter. getMACAddress calls formatMAC for each matching
 * adapter. Both of these turn exceptions into an error string that begins with "ERROR--" instead
 * of throwing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using genFunctions;

namespace SylaRix
{
    internal class grupoTrans
    {
        public string grupo { get; set; }
        public decimal acumulado { get; set; }
        public int contador { get; set; }
    }

    internal class Utility
    {
        /// <summary>
        /// Capture kinds, numbered implicitly from dia = 0 up to numCuarto = 13.
        /// </summary>
        internal enum tipoCaptura
        {
            dia,
            numericoconfig,
            numerico,
            cantidad,
            fecha,
            alfanumerico,
            alfabetico,
            claveCliente,
            nombre,
            email,
            user,
            userAN,
            fechaExp,
            numCuarto
        };
        protected bool inTextChangedEvent;
        protected bool lastKeyBackspace;
        private bool invalid;

        /// <summary>
        /// obj must be non-null, because ToString runs before the try. Parsing uses the current
        /// culture, and any parse failure returns false.
        /// </summary>
        internal static bool IsDate(Object obj)
        {
            String strDate = obj.ToString();
            try
            {
                DateTime dt = DateTime.Parse(strDate);
                if (dt != DateTime.MinValue && dt != DateTime.MaxValue)
                {
                    // Rejects dates 30 or more days old and accepts future ones. For example, now
                    // minus 31 days returns false, and now minus 29 days returns true.
                    if (dt <= System.DateTime.Now.AddDays(-30)) 
                    {
                        return false;
                    }

                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Produces 32 lowercase hex characters, two for each of the 16 digest bytes. UTF-8
        /// encoding makes the digest independent of culture.
        /// </summary>
        internal String GetMd5Hash(String input)
        {
            // Create a new instance of the MD5 object.
            MD5 md5Hasher = MD5.Create();
            
            // Convert the input string to a byte array and compute the hash.
            Byte[] data = md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }
        /// <summary>
        /// Adds one whole copy of format for each missing character, so a format longer than one
        /// character overshoots iPosiciones. For example, ("42","0",5,true) gives "00042" and ini
        /// false gives "42000". An input already at or past that length is returned unchanged.
        /// </summary>
        internal String formatString(String myString, String format, int iPosiciones, bool ini)
        {
            for (int i = myString.Length; i < iPosiciones; i++)
            {
                if (ini)
                    myString = format + myString;
                else
                    myString = myString + format;
            }
            return myString;
        }
        /// <summary>
        /// Parsing depends on the current culture's separators. Null, empty or non-numeric text
        /// returns false.
        /// </summary>
        internal bool isDoubleNumber(String sDouble)
        {
            double dOut = 0;
            bool bRes = false;

            if (double.TryParse(sDouble, out dOut))
                bRes = true;

            return bRes;
        }
               
        internal bool isNumeric(String strTextEntry)
        {
            Regex numberMatchRegex = new Regex("[^0-9]");
            // True only for non-empty strings made entirely of ASCII digits, so "-1" and "1.5"
            // return false.
            return !numberMatchRegex.IsMatch(strTextEntry) && strTextEntry != "";
        }

        /// <summary>
        /// Takes two characters at a time and appends a colon after each pair, then drops the
        /// trailing colon, so "001A2B" becomes "00:1A:2B". Empty or odd-length input makes
        /// Substring throw, and the error text is returned instead.
        /// </summary>
        public String formatMAC(String sMAC)
        {
            try
            {
                String strMAC = "";
                while (!sMAC.Equals(""))
                {
                    strMAC = strMAC + sMAC.Substring(0, 2) + ":";
                    sMAC = sMAC.Substring(2);
                }
                return strMAC.Substring(0, strMAC.Length - 1);
            }
            catch (Exception er)
            {
                return "ERROR-- La aplicación no puede continuar ejecutándose. -\n\n" + er.Message;
            }
        }

        public string[] getMACAddress()
        {
            try
            {
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
                // The array is sized to all interfaces and indexed by each interface's position,
                // so skipped adapters leave null entries that callers must tolerate.
                String[] strMACs = new String[nics.Count()];
                int i = nics.Count();
                for (int k = 0; k < i; k++)
                {
                    // Filters by comparing enum names as text, so only the type named Ethernet
                    // passes and wireless types are excluded.
                    if (nics[k].NetworkInterfaceType.ToString().ToUpper().Equals("ETHERNET"))
                    {
                        // The adapter must report Up, and its description must not contain
                        // "VIRTUAL" in any letter case.
                        if (nics[k].OperationalStatus.ToString().ToUpper().Equals("UP") && nics[k].Description.ToString().ToUpper().IndexOf("VIRTUAL") == -1)
                        {
                            strMACs[k] = formatMAC(nics[k].GetPhysicalAddress().ToString());
                        }
                    }
                }
                return strMACs;
            }
            catch (Exception er)
            {
                // On failure, a single-element array carries the error text in place of any
                // addresses.
                String[] result = new String[1];
                result[0] = "ERROR-- La aplicación no puede continuar ejecutándose. -\n\n" + er.Message;
                return result;
            }
        }
    }
}
