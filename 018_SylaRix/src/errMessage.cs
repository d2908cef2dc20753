/*
 * Turns error codes into display text. errMessage pairs a numeric code and a type with a message
 * whose getter puts the code in front of the text the first time it is read. pinpadErrors maps
 * two-digit pinpad response codes to fixed Spanish descriptions and falls back to a generic
 * unknown-code text. The two types share no state.
 */
using System;

namespace SylaRix
{
    class errMessage
    {
        public int iError { get; set; }
        private string _sError;

        /// <summary>
        /// The getter rewrites the stored text when it is read: a message without a colon gets
        /// "iError : " in front, and a null one becomes " : ". Example: with iError 5 and sError
        /// "Sin papel", a read returns "5 : Sin papel". Later reads see the colon and leave the
        /// text alone, so changing iError afterwards no longer changes it. A message that already
        /// contains a colon is never prefixed.
        /// </summary>
        public string sError
        {
            get
            {
                if (_sError != null)
                {
                    if (_sError.IndexOf(":") == -1)
                        _sError = iError + " : " + _sError;
                }
                else
                    _sError = " : ";

                return _sError;
            }
            set
            {
                _sError = value;
            }
        }

        public int iTipo { get; set; }

        /// <summary>
        /// Resets all three members, but the empty message has no colon, so the next read of sError
        /// returns "0 : " rather than an empty string.
        /// </summary>
        public void clear()
        {
            iError = 0;
            iTipo = 0;
            sError = "";
        }
    }

    /// <summary>
    /// Fixed lookup table whose rows hold a code, then its text. Codes are two-digit strings with
    /// gaps: 15 to 19 and 79 to 96 have no row.
    /// </summary>
    static class pinpadErrors
    {
        static string[,] errorList = new string[,] {
            { "01", "ERROR DE SISTEMA – 01" },
            { "02", "RECHAZAR TARJETA" },
            { "03", "RESPUESTA INVÁLIDA"},
            { "04", "PROCESO INVALIDO"},
            { "05", "ERROR DE SISTEMA – 05"},
            { "06", "REINTENTE–TO- 06"},
            { "07", "REINTENTE–TO- 07"},
            { "08", "CANCELADA" },
            { "09", "CE-INTENTE DE NUEVO"},
            { "10", "FALLA LECTOR CHIP"},
            { "11", "FALTA CARGAR LLAVE"},
            { "12", "ERROR EN CRC"},
            { "13", "ERROR EN CHECK VALUE"},
            { "14", "TABLA VACIA"},
            { "20", "INSERTAR TARJETA"},
            { "21", "DESLIZAR TARJETA"},
            { "22", "ERROR EN CHIP"},
            { "23", "TARJETA REMOVIDA"},
            { "24", "TARJETA BLOQUEADA"},
            { "25", "TARJETA INVALIDA"},
            { "26", "APLICACION INVALIDA"},
            { "27", "ERROR DE SISTEMA – 27"},
            { "28", "ERROR DE SISTEMA – 28"},
            { "29", "FIRMA ELECTRÓNICA INCORRECTA"},
            { "30", "RESTA 1 INTENTO"},
            { "31", "MÁX INTENTOS DE FIRMA ELECTRÓNICA ALCANZADO"},
            { "32", "ERROR DE SISTEMA – 32"},
            { "33", "ERROR DE SISTEMA – 33"},
            { "34", "ERROR DE SISTEMA – 34"},
            { "35", "ERROR DE SISTEMA – 35"},
            { "36", "ERROR DE SISTEMA – 36"},
            { "37", "ERROR DE SISTEMA – 37"},
            { "38", "ERROR DE SISTEMA – 38"},
            { "39", "ERROR DE SISTEMA – 39"},
            { "40", "ERROR DE SISTEMA – 40"},
            { "41", "ERROR DE SISTEMA – 41"},
            { "42", "ERROR DE SISTEMA – 42"},
            { "43", "ERROR DE SISTEMA – 43"},
            { "44", "ERROR DE SISTEMA – 44"},
            { "45", "ERR LECTURA DE BANDA"},
            { "46", "EXPIRO CERTIFICADO – 46" },
            { "47", "ERROR DE SISTEMA – 47"},
            { "48", "SERVICIO INVALIDO"},
            { "49", "ERROR DE SISTEMA – 49"},
            { "50", "APLICACIÓN EXPIRÓ – 50" },
            { "51", "MONTO MIN EXCEDIDO"},
            { "52", "MONTO MÁX EXCEDIDO" },
            { "53", "ERROR DE SISTEMA – 53"},
            { "54", "ERROR DE SISTEMA – 54"},
            { "55", "FORMATO INVÁLIDO"},
            { "56", "ERROR DE SISTEMA – 56"},
            { "57", "ERROR DE SISTEMA – 57"},
            { "58", "ERROR DE SISTEMA – 58"},
            { "59", "ERROR DE SISTEMA – 59"},
            { "60", "ERROR DE SISTEMA – 60"},
            { "61", "ERROR DE SISTEMA – 61"},
            { "62", "ERROR DE SISTEMA – 62" },
            { "63", "ERROR DE SISTEMA – 63"},
            { "64", "SELECCIÓN REQUER"},
            { "65", "ERROR DE SISTEMA – 65"},
            { "66", "ERROR DE SISTEMA – 66"},
            { "67", "ERROR DE SISTEMA – 67"},
            { "68", "ERROR DE SISTEMA – 68"},
            { "69", "ERROR DE SISTEMA – 69"},
            { "70", "ERROR DE SISTEMA – 70"},
            { "71", "ERROR DE SISTEMA – 71"},
            { "72", "ERROR DE SISTEMA – 72"},
            { "73", "ERROR DE SISTEMA – 73"},
            { "74", "ERROR DE SISTEMA – 74"},
            { "75", "ERROR DE SISTEMA – 75"},
            { "76", "ERROR DE SISTEMA – 76"},
            { "77", "ERROR DE SISTEMA – 77" },
            { "78", "TARJETA INSERTADA" },
            { "97", "RESPUESTA NO RECON" },
            { "98", "RESPUESTA INESPERADA" },
            { "99", "REINTENTE–TO- 99" }
        };

        /// <summary>
        /// Scans rows in order and compares whole strings, so the code must match exactly: "1" does
        /// not find "01". The first match wins. An unmatched code returns "ERROR DESCONOCIDO - "
        /// followed by the code, and a null code gets nothing after the dash.
        /// </summary>
        internal static string getError(string errorCode)
        {
            for (int i = 0; i < errorList.GetLength(0); i++)
            {
                if (errorList[i, 0] == errorCode)
                {
                    return errorList[i, 1];
                }
            }

            return "ERROR DESCONOCIDO - " + errorCode;
        }
    }
}
