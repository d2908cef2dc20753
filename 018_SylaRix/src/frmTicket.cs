/*
 * Carries the data of one card transaction as settable properties. These include application and
 * card-mask text, authorization and reference numbers, amounts, merchant legends, the host
 * message, the operation type, and flags such as approval and electronic signature. The
 * constructor sets nothing, so strings start null, flags false and enums at zero until callers
 * assign them. eliminaNulos turns a subset of those nulls into empty strings.
 */
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.IO.Ports;
using System.Reflection.Emit;
using System.ServiceProcess;
using genFunctions;
using Pinpad;
using PinpadCommonData;


namespace SylaRix
{
    class frmTicket
    {
        /// <summary>
        /// A new helper is created with every instance, although the constructor itself does
        /// nothing.
        /// </summary>
        funcionesPinpad myFunctions = new funcionesPinpad();
        #region PROPIEDADES
        internal string sAID { get; set; }
        internal string sCardM { get; set; }
        internal string sAut { get; set; }
        internal string sOper { get; set; }
        internal string sLote { get; set; }
        internal string sRef { get; set; }
        internal string sARQC { get; set; }
        internal string sProducto { get; set; }
        internal string sConsumo { get; set; }
        internal string sPropina { get; set; }
        internal string sCashBack { get; set; }
        internal string sTotal { get; set; }
        internal string sCardholder { get; set; }
        internal string sNTracing { get; set; }
        /// <summary>
        /// Typed by the enum nested in funcionesPinpad, so its values are defined by that class.
        /// </summary>
        internal funcionesPinpad.transacciones mType { get; set; }
        internal string sReauths { get; set; }
        internal string extMerchant { get; set; }
        internal string extTerminal { get; set; }
        internal string intTerminal { get; set; }
        internal string sMeses { get; set; }
        internal string sInputMode { get; set; }
        internal string sUser { get; set; }
        internal string alabel { get; set; }
        internal string aprnam { get; set; }

        public bool firmaElectronica { get; set; }
        public string sMoneda { get; set; }
        public string sNoCuarto { get; set; }
        public string sTipoOperacion { get; set; }
        public string sNumerolote { get; set; }
        public string dt { get; set; }
        public string trn_pre_type { get; set; }

        internal string corresponsal { get; set; }
        /// <summary>
        /// A field that starts as an empty string, unlike the auto-properties, which start null.
        /// </summary>
        public string sCuenta = string.Empty;
        internal string numOper { get; set; }
        internal string refNum { get; set; }
        internal string refAlfa { get; set; }
        internal cardData.eCardType cardType { get; set; }
        internal bool autorizada { get; set; }
        internal string respCode { get; set; }
        internal bool bCopiaCliente;
        internal string mer_legend1 { get; set; }
        internal string mer_legend2 { get; set; }
        internal string mer_legend3 { get; set; }
        internal bool cabonline { get; set; }
        internal string montoCAB { get; set; }
        internal string msg_host { get; set; }
        internal string fii { get; set; }

        #endregion PROPIEDADES

        //metodo que valida que las variables no esten en null, en lugar de estar en null las deja como vacio
        private void eliminaNulos()
        {
            // Covers twenty string properties only. Others such as extMerchant, sUser, sMoneda,
            // respCode and montoCAB stay null if never assigned, so code reading them still needs
            // its own null checks.
            if (sAID == null) sAID = "";
            if (sCardM == null) sCardM = "";
            if (sAut == null) sAut = "";
            if (sOper == null) sOper = "";
            if (sLote == null) sLote = "";
            if (sRef == null) sRef = "";
            if (sARQC == null) sARQC = "";
            if (sConsumo == null) sConsumo = "";
            if (sPropina == null) sPropina = "";
            if (sTotal == null) sTotal = "";
            if (sCardholder == null) sCardholder = "";
            if (sNTracing == null) sNTracing = "";
            if (sMeses == null) sMeses = "";
            if (sProducto == null) sProducto = "";
            if (sCashBack == null) sCashBack = "";
            if (mer_legend1 == null) mer_legend1 = "";
            if (mer_legend2 == null) mer_legend2 = "";
            if (mer_legend3 == null) mer_legend3 = "";
            if (msg_host == null) msg_host = "";
            if (fii == null) fii = "";
        }
        string textmeses = string.Empty;


        #region DELEGADOS Y MANEJADORES

        public frmTicket()
        {
        }

        #endregion DELEGADOS Y MANEJADORES

        #region TIPO TARJETAS

        /// <summary>
        /// The explicit values put desconocido at 0, which is also what an unassigned field of this
        /// enum holds.
        /// </summary>
        internal enum tipoTarjeta
        {
            desconocido = 0,
            debito = 1,
            credito = 2,
        }
        #endregion
    }
}
