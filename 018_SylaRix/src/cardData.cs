/*
 * Holds the values gathered for one card transaction as settable string properties, plus two flags
 * and a card-type enum. A caller can reuse one instance for the next card by calling clear, which
 * puts the properties back to empty or default values.
 */
namespace SylaRix
{
    internal class cardData
    {
        /// <summary>
        /// Sets nothing, so every string property starts as null until assigned or until clear sets
        /// it to an empty string.
        /// </summary>
        public cardData()
        {
        }

        public string sARQC { get; set; }

        public string sAID { get; set; }

        public string sTVR { get; set; }

        public string sTC { get; set; }

        public string sTSI { get; set; }

        public string sAPPVERSION { get; set; }

        /// <summary>
        /// Kept as text rather than bool, and clear resets it to an empty string.
        /// </summary>
        public string isEMVRead { get; set; }

        public string sCardNumber { get; set; }

        public string sCardMasked { get; set; }

        public string sCardholderN { get; set; }

        public string sCardExpDate { get; set; }

        public string sCardExpDateFormat { get; set; }

        public string sTrackI { get; set; }

        public string sTrackII { get; set; }

        public string sExtractTrack { get; set; }

        public string sTrackIIEnc { get; set; }

        public string sCardNumberEnc { get; set; }

        public string sConsecutivo { get; set; }

        public string sAuthorizationNumber { get; set; }

        public string iad { get; set; }

        public string isc { get; set; }

        public string token { get; set; }

        public string token_ez { get; set; }

        public string sFII { get; set; }

        public string cvc { get; set; }

        public bool firmaElectronica { get; set; }

        public string alabel { get; set; }

        public string aprnam { get; set; }


        public string mer_legend1 { get; set; }

        public string mer_legend2 { get; set; }

        public string mer_legend3 { get; set; }

        public eCardType cardType { get; set; }

        public bool autorizada { get; set; }

        /// <summary>
        /// Explicit values keep desconocido as zero, which is the value a new instance starts with
        /// before clear is ever called.
        /// </summary>
        public enum eCardType
        {
            desconocido = 0,

            debito = 1,

            credito = 2,
        }

        /// <summary>
        /// Resets every property except sTVR, sTC, sTSI and sAPPVERSION, which keep whatever values
        /// they held before the call.
        /// </summary>
        public void clear()
        {
            this.sARQC = string.Empty;
            this.sAID = string.Empty;
            this.isEMVRead = string.Empty;
            this.sCardNumber = string.Empty;
            this.sCardMasked = string.Empty;
            this.sCardholderN = string.Empty;
            this.sCardExpDate = string.Empty;
            this.sCardExpDateFormat = string.Empty;
            this.sTrackI = string.Empty;
            this.sTrackII = string.Empty;
            this.sExtractTrack = string.Empty;
            this.sTrackIIEnc = string.Empty;
            this.sCardNumberEnc = string.Empty;
            this.sConsecutivo = string.Empty;
            this.sAuthorizationNumber = string.Empty;
            this.iad = string.Empty;
            this.isc = string.Empty;
            this.token = string.Empty;
            this.token_ez = string.Empty;
            this.sFII = string.Empty;
            this.cvc = string.Empty;
            this.firmaElectronica = false;
            this.alabel = string.Empty;
            this.aprnam = string.Empty;
            // Puts the card type back to the zero value, the same state a freshly created instance
            // has.
            this.cardType = eCardType.desconocido;
            this.autorizada = false;
            this.mer_legend1 = string.Empty;
            this.mer_legend2 = string.Empty;
            this.mer_legend3 = string.Empty;
        }
    }
}
