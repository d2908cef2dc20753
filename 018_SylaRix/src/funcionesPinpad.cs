/*
 * Drives card transactions through a pinpad and a host link. The pinpad reads the card, the
 * request is built from trnMessageValues and sent through a GPAY context, and the host reply is
 * interpreted. The pinpad is then told to approve or decline, and the receipt text is printed or
 * returned. pinpadReadCard is the hub for most request paths: login, key lookup and storage, the
 * debit check, session open/commit/rollback and key initialisation each build their own
 * trnMessageValues and GPAY objects and run through it. Static holders such as pinpadAbierto,
 * session, userSession, userMenu, termConnSettings, termConfiguration, regkey, propina and
 * ReimpOriginalTransaction carry state from call to call, so one exchange shapes the next. Profile
 * codes or hex permission masks received at login decide which operations a user may run, and
 * several counters and flags live in an encrypted XML file that each accessor decrypts, edits and
 * re-encrypts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Threading;
using Pinpad;
using System.Runtime;
using System.Xml;
using genFunctions;
using System.Xml.Linq;
using System.Globalization;
using IcmPcl;
using talnero;

namespace SylaRix
{
    /// <summary>
    /// Per-instance state is limited to the pinpad driver, the last TipOperation text and a few
    /// ticket fields; most data it reads and writes lives in static holders such as settings,
    /// pinpadStatus, session and userMenu, so separate instances still share it.
    /// </summary>
    class funcionesPinpad
    {

        #region Propiedades

        /// <summary>
        /// Internal transaction kinds. The numbers are local identifiers, not the host's type
        /// codes, which setTrnType assigns separately. necesitaLectura and necesitaSesion decide
        /// card reading and session handling by member, and createTicketPairs passes the member's
        /// int value to the ticket helpers, so renumbering changes printed ticket data.
        /// </summary>
        public enum transacciones : int { noDefinida = 0, login = 1 , keyInit = 2 , venta = 4 , sessionControl = 5, MerchandiseReturn = 6 , cancelation = 7, adjustCheckout = 8, checkIn = 9, checkinCancelation = 10 , checkOut = 11, checkOutExpress = 12 , reAuthorization = 13, rePrint=14, adjustTip=15, cambioCuarto=16, CancelCheckIn=17, VentaManual =18, VentaOffline=19,depositoAdelantado=20,noShow=21,checkinOffline = 22,cambioTurno = 23,getKey = 24, setKey = 25, debitCheck = 26, retiro = 27, DepositoTarjeta = 28, depositoCheques = 29, getVoucher = 30,cambioPassword = 31, ventaYellow = 32, ventaCAB = 33, servicios = 34, reverseControl = 35};
        /// <summary>
        /// The numeric value is sent as trn_subtype_id of the session-control message in
        /// manageSession, so open must stay 1, commit 2 and rollback 3.
        /// </summary>
        public enum sessionOperation : int { open = 1, commit = 2, rollback = 3 };
        /// <summary>
        /// Profiles refused manual card entry. tieneCapManual converts the numeric code to its
        /// perfiles name and then looks that name up here, so each member must carry exactly the
        /// same name as the perfiles member with the same code.
        /// </summary>
        public enum perfilesNoManual : int
        {
            RETAIL_BASICO_3 = 1013,
            RESTAURANTE_BASICO_3 = 1023,
            FRONT_BASICO_3 = 1033,
            RETAIL_2_BASICO_3 = 2013,
            RESTAURANTE_2_BASICO_3 = 2023,
            FRONT_2_BASICO_3 = 2033,
            AEROLINEAS_OP_1 = 3011,
            OPERADOR_AUTOS_BASICO_3 = 3023,
            OPERADOR_HOSPITAL_BASICO_3=3033,
            GENERICO_OPERADOR_3=3043,
            AEROLINEAS_OP_1_DLLS=4011,
            OPERADOR_AUTOS_BASICO_3_DLLS = 4023,
            OPERADOR_HOSPITAL_BASICO_3_DLLS = 4033
        };
        /// <summary>
        /// Four-digit decimal profile codes received as usr_cat_id at login. definePermisos
        /// switches on the same numbers as literals, so adding a profile here also needs a case
        /// there; a code missing from that switch is reinterpreted as a raw permission mask.
        /// </summary>
        public enum perfiles : int
        {
            RETAIL_SUPERVISOR = 1010,
            RETAIL_BASICO_1 = 1011,
            RETAIL_BASICO_2 = 1012,
            RETAIL_BASICO_3 = 1013,
            RESTAURANTE_SUPERVISOR = 1020,
            RESTAURANTE_BASICO_1 = 1021,
            RESTAURANTE_BASICO_2 = 1022,
            RESTAURANTE_BASICO_3 = 1023,
            FRONT_SUPERVISOR = 1030,
            FRONT_BASICO_1 = 1031,
            FRONT_BASICO_2 = 1032,
            FRONT_BASICO_3 = 1033,
            FRONT_BASICO_4 = 1034,
            RETAIL_2_SUPERVISOR = 2010,
            RETAIL_2_BASICO_1 = 2011,
            RETAIL_2_BASICO_2 = 2012,
            RETAIL_2_BASICO_3 = 2013,
            RESTAURANTE_2_SUPERVISOR = 2020,
            RESTAURANTE_2_BASICO_1 = 2021,
            RESTAURANTE_2_BASICO_2 = 2022,
            RESTAURANTE_2_BASICO_3 = 2023,
            FRONT_2_SUPERVISOR = 2030,
            FRONT_2_BASICO_1 = 2031,
            FRONT_2_BASICO_2 = 2032,
            FRONT_2_BASICO_3 = 2033,
            FRONT_2_BASICO_4 = 2034,
            AEROLINEAS_OP_1 = 3011,
            AEROLINEAS_OP_2 = 3012,
            SUPERVISOR_AUTOS = 3020,
            OPERADOR_AUTOS_BASICO_2 = 3021,
            OPERADOR_AUTOS_BASICO_1 = 3022,
            OPERADOR_AUTOS_BASICO_3 = 3023,
            SUPERVISOR_HOSPITAL = 3030,
            OPERADOR_HOSPITAL_BASICO_1 = 3031,
            OPERADOR_HOSPITAL_BASICO_2 = 3032,
            OPERADOR_HOSPITAL_BASICO_3 = 3033,
            GENERICO_SUPERVISOR= 3040,
            GENERICO_OPERADOR_1 = 3041,
            GENERICO_OPERADOR_2 = 3042,
            GENERICO_OPERADOR_3 = 3043,
            AEROLINEAS_SUPERVISOR_DLLS = 4010,
            AEROLINEAS_OP_1_DLLS = 4011,
            AEROLINEAS_OP_2_DLLS = 4012,
            SUPERVISOR_AUTOS_DLLS = 4020,
            OPERADOR_AUTOS_BASICO_1_DLLS = 4021,
            OPERADOR_AUTOS_BASICO_2_DLLS = 4022,
            OPERADOR_AUTOS_BASICO_3_DLLS = 4023,
            SUPERVISOR_HOSPITAL_DLLS = 4030,
            OPERADOR_HOSPITAL_BASICO_1_DLLS = 4031,
            OPERADOR_HOSPITAL_BASICO_2_DLLS = 4032,
            OPERADOR_HOSPITAL_BASICO_3_DLLS = 4033,
            GENERICO_SUPERVISOR_DLLS = 4040,
            GENERICO_OPERADOR_1_DLLS = 4041,
            GENERICO_OPERADOR_2_DLLS = 4042,
            GENERICO_OPERADOR_3_DLLS = 4043,
            CONFIGURADOR = 9000,
            CONFIGURADOR_MULTI = 9001,
            INTER_REIMPRESION = 1050,
            INTER_OPERADOR_1 = 1051,
            INTER_SUPERVISOR = 1052,
            CAJERO_RETIRO = 5010,
            CAJERO_DEPOSITO_EFECTIVO = 5020,
            CAJERO_DEPOSITO_TARJETA = 5030,
            CAJERO_DEPOSITO_CHEQUES = 5040,
            CAJERO_DEPOSITO_GENERAL = 5050,
            CAJERO_GENERAL = 5060
        };
        /// <summary>
        /// Permission bits. A userMenu value whose length is not four is parsed as hexadecimal into
        /// this mask, e.g. "02000001" = VENTA_ON | PROPINA. getMenuOptions lists a bit only when
        /// its member name appears in the first column of sMenuOptions, so VENTA_OFF, CHECKIN_OFF,
        /// CAMBIO_TURNO, DOLARES, CASHBACK, CAPTURA_MANUAL, PROPINA, CAB and SERVICIOS grant rights
        /// without producing a menu entry.
        /// </summary>
        [Flags]
        public enum availableOperatives : ulong  {
                VENTA_ON= 0x00000001,
                DEPOSITO_ADELANTADO = 0x00000002,                
                NO_SHOW= 0x00000004,                
                CHECKIN= 0x00000008,
                REAUTORIZACION= 0x00000010,
                VENTA_OFF= 0x00000020,
                DEVOLUCION= 0x00000040,
                CHECKIN_OFF= 0x00000080,
                CHECKOUT= 0x00000100,
                AJUSTE_CHECKOUT = 0x00000200,
                SALIDA_EXPRESS= 0x00000400,
                CANCELACION= 0x00000800,
                CANCEL_CHECKIN= 0x00001000,
                AJUSTE= 0x00002000,
                CAMBIO_TURNO= 0x00004000,
                CAMBIO_CUARTO= 0x00008000,
                REIMPRESION= 0x00010000,
                CONFIG= 0x00020000,
                INFORMACION= 0x00040000,
                RETIRO= 0x00080000,
                DEPOSITO_TARJETA= 0x00100000,
                DEPOSITO_CHEQUE= 0x00200000,
                DOLARES= 0x00400000,
                CASHBACK= 0x00800000,
                CAPTURA_MANUAL= 0x01000000, 
                PROPINA= 0x02000000,
                CAMBIO_PASSWORD = 0x04000000,
                VENTA_YELLOW =0x08000000,
                CAB =0x10000000,
                SERVICIOS =0x20000000
            };


        #endregion
        #region Funciones

        /// <summary>
        /// Process-wide record of what a reprint stands for. interpretaRespuesta fills it from the
        /// host reply, imprimeTicket sets isReimp for each ticket it builds, and
        /// procesaCampoEspecial reads isReimp to add the REIMPRESION row and to force a handwritten
        /// signature line.
        /// </summary>
        internal class ReimpOriginalTransaction
        {
            /// <summary>
            /// Original transaction kind resolved for the last reprint; ventaCAB when the reply
            /// carried trn_token_4.
            /// </summary>
            static public transacciones tran;
            static public bool isReimp;
            /// <summary>
            /// True when the reprinted operation carried trn_token_4 and was therefore treated as a
            /// ventaCAB.
            /// </summary>
            static public bool cabonline;
        };

        /// <summary>
        /// Transaction recovered from TipOperation by returnCadena. imprimeTicket uses it as the
        /// ticket type on reprints; it stays at noDefinida (0) until returnCadena runs on this
        /// instance.
        /// </summary>
        private transacciones transaccionOperativa;
        /// <summary>
        /// Driver created by CrearPinpad in the constructor. Card reads, approve/decline replies,
        /// key updates and contactless activation go through it; cierraComPinpad builds its own
        /// Pinpad.Pinpad instead.
        /// </summary>
        private PinpadCommonData.IPinpad pinpad;
        /// <summary>
        /// Backing field for TipOperation, overwritten from the GPAY context after every authorize
        /// call.
        /// </summary>
        private string tipoOperacion;

        /// <summary>
        /// Starts as PCL, but the constructor's CrearPinpad replaces it from
        /// settings.settingpinpad, and imprimeTicket recomputes it the same way before printing.
        /// </summary>
        private Pinpads SelectedPinpad = Pinpads.PCL;
        /// <summary>
        /// Set to the text "rePrint" by imprimeTicket when it builds a reprint ticket.
        /// </summary>
        public string transaccionFirma = "";
        private string multi_negocio = string.Empty;
        /// <summary>
        /// Used only for its LogEvent calls, which write progress and failure notes for each step.
        /// </summary>
        private Caltazo uSettings = new Caltazo();

        /// <summary>
        /// Creating the driver here means settings.settingpinpad and settings.settingippinpad must
        /// already be loaded when the object is built; a settings change afterwards needs a new
        /// instance or another CrearPinpad call.
        /// </summary>
        public funcionesPinpad()
        {
            CrearPinpad();
        }

        /// <summary>
        /// Label table for getMenuOptions: column 0 must equal an availableOperatives member name
        /// and column 1 is the text shown after the bit value. Rows whose names are not enum
        /// members, such as INGRESO, VENTA_MANUAL, DEPOSITO_EFECTIVO, CONSULTA_SALDO, CIERRE_LOTE
        /// and REPORTE_TRANSACCIONES, never match. validarPerfil compares the uppercased labels
        /// with its own action names, so editing a label can withdraw that operation from every
        /// profile.
        /// </summary>
        private string[,] sMenuOptions = new string[27, 2]{
                {   "VENTA_ON",        "Venta"},
                {   "VENTA_YELLOW",    "Venta Yellow Pepper"},
                {   "DEPOSITO_ADELANTADO",  "Deposito Adelantado"},
                {   "NO_SHOW",  "No Show"},
                {   "INGRESO",  "Ingreso"},
                {   "CHECKIN",  "Check In"},
                {   "REAUTORIZACION",   "Reautorización"},
                {   "DEVOLUCION",  "Devolución"},
                {   "CHECKOUT",  "Check Out"},
                {   "AJUSTE_CHECKOUT",  "Ajuste Check Out"},
                {   "SALIDA_EXPRESS",  "Salida Express"},
                {   "CANCELACION",  "Cancelación"},
                {   "CANCEL_CHECKIN",  "Cancelación Check In"},
                {   "AJUSTE",  "Ajuste"},
                {   "CAMBIO_CUARTO",  "Cambio de Cuarto"},
                {   "REIMPRESION",  "Reimpresión"},
                {   "CONFIG",  "Configuración"},
                {   "VENTA_MANUAL",  "Venta Manual"},
                {   "INFORMACION",  "Información"},
                {   "RETIRO",  "Retiro"},
                {   "DEPOSITO_EFECTIVO",  "Dep. Efectivo"},
                {   "DEPOSITO_TARJETA",  "Dep. a Tarjeta"},
                {   "DEPOSITO_CHEQUE",  "Dep. a Cheques"},
                {   "CONSULTA_SALDO",  "Consulta de Saldo"},
                {   "CIERRE_LOTE",  "Cierre de Lote"},
                {   "REPORTE_TRANSACCIONES",  "Rep. Transacciones"},
                {   "CAMBIO_PASSWORD",  "Cambio de Password"}
        };




        public string usuario = String.Empty;

        /// <summary>
        /// Print buffer that createFromTicket resets to "PRN\n" at the start of each call and then
        /// fills row by row.
        /// </summary>
        private string resultTiket = "";
        #region Ejecucion de transaccion
        /// <summary>
        /// Checks the registration key and then logs the user in. recuperaLlave fetches the stored
        /// pair (code and hash); the configured settingllave must equal the stored code, and if a
        /// hash is stored it must equal MD5(settingllave + hardware ID). With no hash stored yet,
        /// one is computed and saved through guardaLlave, tying the key to this machine. Only then
        /// is a login message sent with the MD5 of the password. Returns false with _errMessage
        /// filled on any failure; exceptions end in manageException.
        /// </summary>
        public bool login(trnRequestValues requestValues, errMessage _errMessage , cardData cdata)
        {

            string sUser = requestValues.trn_usr_id;
            string sPassword = requestValues.trn_pss;
            trnMessageValues.camposTRN campos = (trnMessageValues.camposTRN)0;
            bool result = false;
            Utility utils = new Utility();
            // Cleared first so a failed login leaves no session id from the previous user behind.
            userSession.ID = "";
            // An empty configured key stops here before any host call, leaving _errMessage
            // untouched.
            if (requestValues.settingllave == String.Empty) {
                return false;
            }
            // Se revisa que se haya registrado
            string sserial = string.Empty;
            string hidata = string.Empty;
            // On approval, interpretaRespuesta hands the getKey reply to the private recuperaLlave
            // overload, which stores the returned values in regkey.code and regkey.cCode.
            result = recuperaLlave(requestValues, _errMessage, cdata);
            // A stored code that differs from the configured key fails registration even when the
            // lookup itself succeeded.
            if (regkey.code != requestValues.settingllave)
            {
                result = false;
            }
            // Hash already stored: recompute it over the configured key followed by the hardware
            // unique ID and compare, e.g. key "K" and ID "H" are hashed as "KH".
            if (regkey.cCode != String.Empty  && result)
            {
                sserial = hardwareIdentification.uniqueID;
                hidata = requestValues.settingllave + sserial;
                if (utils.GetMd5Hash(hidata) != regkey.cCode)
                {
                    result = false;
                    _errMessage.sError = "La llave de registro es inválida.";
                    _errMessage.iTipo = 2;
                }
            }
            else if(result)
            {
                
                // First registration: hash the stored code plus the hardware ID and save it, so
                // later logins take the comparison branch above.
                sserial = hardwareIdentification.uniqueID;
                hidata = regkey.code + sserial;
                regkey.cCode = utils.GetMd5Hash(hidata);
                result = guardaLlave(requestValues, _errMessage, cdata);
            }
            else
            {
                // Keeps that exact communication-failure message from the key lookup and replaces
                // any other text with the invalid-key message.
                if (_errMessage.sError != "0 : No se pudo establecer comunicación, por favor reintente.")
                {
                    _errMessage.sError = "La llave de registro es inválida.";
                }
                
                _errMessage.iTipo = 2;
            }
            if (result)
            {
                try
                {
                   
                    // Fresh context and message objects for the login exchange; nothing from an
                    // earlier transaction is reused.
                    GPAY ctx = new GPAY();
                    transacciones transaccion = (transacciones)0;

                    trnMessageValues trnMV = new trnMessageValues();
                    trnMV.HOST = requestValues.settinghost;
                    trnMV.PORT = requestValues.settingport;
                    trnMV.ter_id = requestValues.settingter_id;
                    trnMV.mer_id = requestValues.settingmer_id;
                    trnMV.terUSD_id = requestValues.settingterusd_id;
                    trnMV.merUSD_id = requestValues.settingmerusd_id;
                    trnMV.puertoCom = requestValues.settingpuertocom;
                    trnMV.TIMEOUT = requestValues.settingtimeout;
                    trnMV.WSFiltrosBM = requestValues.settingwsfiltrosbm;
                    trnMV.llave = requestValues.settingllave;

                    // pinpadStatus.capX mirrors settings.capX; fillData and fillTrnMV read it to
                    // choose between pinpad token handling and clear track data.
                    if (!settings.capX)
                    {
                        pinpadStatus.capX = false;
                    }
                    else {
                        pinpadStatus.capX = true;
                    }

                    transaccion = transacciones.login;
                    // Mode "2" marks typed input; login is also on necesitaLectura's no-read list,
                    // so pinpadReadCard does not touch the pinpad.
                    trnMV.trn_input_mode = "2";
                    setTrnType(transaccion, trnMV);
                    
                    // setCtxConn must come before TCP_Open, since it puts HOST, PORT and TIMEOUT
                    // on the context that the open uses.
                    setCtxConn(ctx,trnMV);
                    ctx.TCP_Open();
                    trnMV.usr_id = sUser;
                    // Only the MD5 of the password is placed on the message; trnGeneraMensaje
                    // sends it in the usr_password field.
                    trnMV.usr_pss = utils.GetMd5Hash(sPassword);
                    
                    // defineTransaccion returns the flag set of fields this transaction sends;
                    // trnGeneraMensaje writes only those.
                    campos = clsDefineMensajes.defineTransaccion(transaccion);
                    
                    // For login, pinpadReadCard skips card reading and session handling, sends the
                    // message and, on approval, procesaLogin loads the profile into userMenu and
                    // the session id into userSession.
                    result = pinpadReadCard(requestValues,transaccion, campos, trnMV, ctx, _errMessage, cdata);
                    if (!result)
                    {
                        setErrMsg(_errMessage);
                        ctx.TCP_Close();
                        // The throw lands in the catch below, where manageException keeps only the
                        // first line of this message.
                        throw new ArgumentException(_errMessage.sError, "login");
                    }
                    ctx.TCP_Close();
                    // Contactless reading is switched on only after a successful login and only
                    // when the setting is "1".
                    if (settings.contactless == "1")
                    {
                        pinpad.ActContactless(settings.settingippinpad,"1");
                    }
                    return result;
                }
                catch (Exception  ex)
                {
                    manageException(ex, _errMessage);
                    return false;
                }
            }
            else
            {
              return  result;
            }
        }

        
        

        /// <summary>
        /// Application start-up folder with any "file:\" prefix removed; the configuration
        /// accessors use settings.filesPath instead.
        /// </summary>
        internal static string filesPath
        {
            get
            {
                string rutaInicial = string.Empty;                
                rutaInicial = Application.StartupPath.Replace(@"file:\", "");
                
                return rutaInicial;
            }
        }
        /// <summary>
        /// Returns the file names (without folders) in path that match any of the '|'-separated
        /// patterns, joined with '|', e.g. "*.xml|*.txt" may give "a.xml|b.txt". A name matched by
        /// two patterns appears once. Any exception, such as a missing folder, is swallowed and
        /// whatever was collected before it is returned; no match gives "".
        /// </summary>
        private string getFiles(string path, string fileTypeFilter) {
            List<String> files = new List<string>();
            string result = string.Empty;
            try
            {
                files.Clear();
                foreach (string fileExt in fileTypeFilter.Split('|'))
                {
                    foreach (string file in Directory.GetFiles(path, fileExt))
                    {
                        // Duplicates are checked by bare file name, so the same name under two
                        // patterns is kept once.
                        if (! files.Contains(Path.GetFileName(file)))
                        {
                            files.Add(Path.GetFileName(file));
                        }
                        
                    }
                }
                
            }
            catch (System.Exception)
            {

                
            }
            finally
            {
                if (files.Count > 0)
                {
                    // Waits one second before building the result whenever at least one file was
                    // found.
                    Thread.Sleep(1000);
                    foreach (string file in files)
                    {
                        if (result !=string.Empty)
                        {
                            result += "|";
                        }
                        result += file;
                    }
                }
            }

            return result;
        }
       
        /// <summary>
        /// Asks the host whether cardNo is a debit card by sending a debitCheck message on its own
        /// GPAY context. interpretaRespuesta copies trn_pre_type from the reply into trnMV; the
        /// card counts as credit unless that value is "2". A failed exchange throws
        /// ArgumentException to the caller instead of returning false.
        /// </summary>
        private bool isCredit(trnRequestValues requestValues, string cardNo ) {
            bool result = true;
           
            trnMessageValues.camposTRN campos = (trnMessageValues.camposTRN)0;
            GPAY ctx = new GPAY ();
            errMessage error = new errMessage ();
            transacciones transaccion = (transacciones)0;
            trnMessageValues trnMV = new trnMessageValues ();
            
            trnMV.HOST = requestValues.settinghost;
            trnMV.PORT = requestValues.settingport;
            trnMV.ter_id = requestValues.settingter_id;
            trnMV.mer_id = requestValues.settingmer_id;
            trnMV.terUSD_id = requestValues.settingterusd_id;
            trnMV.merUSD_id = requestValues.settingmerusd_id;
            trnMV.puertoCom = requestValues.settingpuertocom;
            trnMV.TIMEOUT = requestValues.settingtimeout;
            trnMV.WSFiltrosBM = requestValues.settingwsfiltrosbm;
            trnMV.llave = requestValues.settingllave;

            // A separate cardData keeps the caller's card data out of this nested exchange.
            cardData cdata = new cardData();

            
            if (!settings.capX)
            {
                pinpadStatus.capX = false;
            }
            else
            {
                pinpadStatus.capX = true;
            }
            // debitCheck is on both exclusion lists, so the nested pinpadReadCard neither reads a
            // card nor opens a session.
            transaccion = transacciones.debitCheck;
            trnMV.trn_input_mode = "2";
            // The card under test travels as the typed card number of the check message.
            trnMV.trn_card_number = cardNo;
            setTrnType(transaccion, trnMV);

            setCtxConn(ctx, trnMV);
            
            ctx.TCP_Open();
            campos = clsDefineMensajes.defineTransaccion(transaccion);
            if (!pinpadReadCard(requestValues, transaccion, campos, trnMV, ctx, error, cdata)) {
                setErrMsg(error);
                ctx.TCP_Close();
                throw new ArgumentException(error.sError, "login");
                
            }

            // Only the value "2" means debit; an empty or missing pre type leaves the card treated
            // as credit.
            if (trnMV.trn_pre_type == "2")
            {
                result = false;
            }
       
            
            return result;
           
        }
        /// <summary>
        /// Sends a setKey message that stores two name/value pairs on the host: "regkey" with
        /// regkey.code and "calcregkey" with regkey.cCode. The internal merchant and terminal ids
        /// are set up front so setCtxConn uses them directly. Returns true on success, or false
        /// with _errMessage filled.
        /// </summary>
        private bool guardaLlave(trnRequestValues requestValues, errMessage _errMessage , cardData cdata) {
                trnMessageValues.camposTRN campos = (trnMessageValues.camposTRN)0;
                
                GPAY ctx = new GPAY();
                transacciones transaccion = (transacciones)0;

                trnMessageValues trnMV = new trnMessageValues();
                
                trnMV.HOST = requestValues.settinghost;
                trnMV.PORT = requestValues.settingport;
                trnMV.ter_id = requestValues.settingter_id;
                trnMV.mer_id = requestValues.settingmer_id;
                trnMV.terUSD_id = requestValues.settingterusd_id;
                trnMV.merUSD_id = requestValues.settingmerusd_id;
                trnMV.puertoCom = requestValues.settingpuertocom;
                trnMV.TIMEOUT = requestValues.settingtimeout;
                trnMV.WSFiltrosBM = requestValues.settingwsfiltrosbm;
                trnMV.llave = requestValues.settingllave;
                trnMV.trn_internal_mer_id = requestValues.settingmer_id;
                trnMV.trn_internal_ter_id = requestValues.settingter_id;
                
                try
                {
                    _errMessage.iError = 0;
                    
                    // Clearing cdata keeps stale card fields out of the key message, since
                    // fillTrnMV copies from it.
                    cdata.clear();
                    
                    transaccion = transacciones.setKey;
                    
                    setTrnType(transaccion, trnMV);

                    setCtxConn(ctx, trnMV);
                    campos = clsDefineMensajes.defineTransaccion(transaccion);

                    // These names are what the private recuperaLlave looks for when the pairs are
                    // read back with getKey.
                    trnMV.key1 = "regkey";
                    trnMV.data1 = regkey.code;
                    trnMV.key2 = "calcregkey";
                    trnMV.data2 = regkey.cCode;

                    // Opening after setCtxConn, because the context needs its HOST and PORT
                    // attributes first.
                    ctx.TCP_Open();
                    bool result = false;
                    result = pinpadReadCard(requestValues, transaccion, campos, trnMV, ctx, _errMessage, cdata);
                    if (!result)
                    {
                        setErrMsg(_errMessage);
                        ctx.TCP_Close();
                        throw new ArgumentException(_errMessage.sError, "venta");
                    }

                    ctx.TCP_Close();
                    

                    return result;

                }

                catch (Exception ex)
                {
                    manageException(ex, _errMessage);

                    return false;
                }
            
        }
        /// <summary>
        /// Sends a getKey message; on approval interpretaRespuesta passes the reply to the private
        /// recuperaLlave overload, which sets regkey.code and regkey.cCode. The return value only
        /// says whether the exchange succeeded, so login still compares regkey with the configured
        /// key.
        /// </summary>
        private bool recuperaLlave(trnRequestValues requestValues, errMessage _errMessage , cardData cdata ) {
            trnMessageValues.camposTRN campos = (trnMessageValues.camposTRN)0;
            
            GPAY ctx = new GPAY();
            transacciones transaccion = (transacciones)0;

            trnMessageValues trnMV = new trnMessageValues();

            try
            {
               _errMessage.iError = 0;
                
                cdata.clear();

                
                trnMV.HOST = requestValues.settinghost;
                trnMV.PORT = requestValues.settingport;
                trnMV.ter_id = requestValues.settingter_id;
                trnMV.mer_id = requestValues.settingmer_id;
                trnMV.terUSD_id = requestValues.settingterusd_id;
                trnMV.merUSD_id = requestValues.settingmerusd_id;
                trnMV.puertoCom = requestValues.settingpuertocom;
                trnMV.TIMEOUT = requestValues.settingtimeout;
                trnMV.WSFiltrosBM = requestValues.settingwsfiltrosbm;
                trnMV.llave = requestValues.settingllave;
                trnMV.trn_internal_mer_id = requestValues.settingmer_id;
                trnMV.trn_internal_ter_id = requestValues.settingter_id;

                // getKey is on both exclusion lists, so no card is read and no session is opened
                // for it.
                transaccion = transacciones.getKey;
                trnMV.trn_input_mode = "2";
                trnMV.multi_version = "";
                
                setTrnType(transaccion, trnMV);

                setCtxConn(ctx, trnMV);

                campos = clsDefineMensajes.defineTransaccion(transaccion);

                ctx.TCP_Open();
                
                bool result = false;
                
                result = pinpadReadCard(requestValues, transaccion, campos, trnMV, ctx, _errMessage, cdata);
                if (!result)
                {
                    setErrMsg(_errMessage);
                    ctx.TCP_Close();
                    throw new ArgumentException(_errMessage.sError, "venta");
                }
                ctx.TCP_Close();

                return result;
               
            }
            
            catch (Exception ex)
            {
                manageException(ex, _errMessage);
                
                return false;
            }
            
        }

        /// <summary>
        /// Resets termConfiguration and copies the terminal and merchant data of a login reply into
        /// it; setCtxConn and imprimeTicket later take the legends, user process and user id from
        /// there. Called by procesaLogin.
        /// </summary>
        public void getTermConfig(trnResponseValues responseValues)
        {
              termConfiguration.clear();

              termConfiguration.ter_chip = responseValues.terValues.ter_chip;
              termConfiguration.ter_double = responseValues.terValues.ter_double;
              termConfiguration.ter_enabled = responseValues.terValues.ter_enabled;
              termConfiguration.ter_ext_int_type = responseValues.terValues.ter_ext_int_type;
              termConfiguration.ter_id = responseValues.terValues.ter_id;
              termConfiguration.ter_keyboard = responseValues.terValues.ter_keyboard;
              termConfiguration.ter_loc_id = responseValues.terValues.ter_loc_id;
              termConfiguration.ter_name = responseValues.terValues.ter_name;
              termConfiguration.ter_pinpad = responseValues.terValues.ter_pinpad;
              termConfiguration.ter_printer = responseValues.terValues.ter_printer;
              termConfiguration.ter_tgi_id = responseValues.terValues.ter_tgi_id;
              termConfiguration.ter_time_stamp = responseValues.terValues.ter_time_stamp;
              termConfiguration.ter_track1 = responseValues.terValues.ter_track1;
              termConfiguration.ter_track2 = responseValues.terValues.ter_track2;
              termConfiguration.ter_track3 = responseValues.terValues.ter_track3;
              termConfiguration.ter_version_ = responseValues.terValues.ter_version_;
              termConfiguration.ter_virtualized = responseValues.terValues.ter_virtualized;
              termConfiguration.mer_legend1 = responseValues.merValues.mer_legend1;
              termConfiguration.mer_legend2 = responseValues.merValues.mer_legend2;
              termConfiguration.mer_legend3 = responseValues.merValues.mer_legend3;
              termConfiguration.mer_legend8 = responseValues.merValues.mer_legend8;
              termConfiguration.mer_legend7 = responseValues.merValues.mer_legend7;
              termConfiguration.mer_legend4 = responseValues.merValues.mer_legend4;
              termConfiguration.mer_legend6 = responseValues.merValues.mer_legend6;
              termConfiguration.usr_process = responseValues.usrValues.usr_process;
              // References come from local settings, not from the reply.
              termConfiguration.referencias = settings.referencias;

        }
        #endregion
        #region Funciones auxiliares
        /// <summary>
        /// Returns the next reference number and advances the stored counter. It decrypts
        /// AppConfigEncryp.xml to AppConfig.xml, reads ConfigApp/consecutivo, saves that value plus
        /// one, and returns the old value padded to five digits with a check digit from
        /// digitVerificator appended. Example: stored "12" becomes "13" on disk and the method
        /// returns "00012" + "7" = "000127". An empty or "0" counter returns "" without writing,
        /// which fillData treats as a failed read.
        /// </summary>
        public string getConsecutivo() {
               Utility utility = new Utility();
               string result = "";
               long consTmp=0;


            //Se abre el archivo de configuración para obtener las configuraciones
               XmlDocument xmlDoc = new System.Xml.XmlDocument();
               String pathAppConfig = settings.filesPath;
               // Decrypting first gives XmlDocument a plain file to load; every accessor here
               // follows the same decrypt, edit, save, encrypt order.
               settings.DecryptFile(pathAppConfig + "\\AppConfigEncryp.xml", pathAppConfig + "\\AppConfig.xml");
               xmlDoc.Load(pathAppConfig + "\\AppConfig.xml");

               XmlNode node = xmlDoc.SelectSingleNode("ConfigApp/consecutivo");
               result = node.InnerText;
               if (result.Equals("")||result.Equals("0")){
                   return "";
               }
               // Int64.Parse throws FormatException on non-numeric counter text.
               consTmp = Int64.Parse (result);
               consTmp ++;
               
                // The incremented value is saved, but the value returned below is the one read
                // before the increment.
                node.InnerText =consTmp.ToString ();
                xmlDoc.Save(pathAppConfig + "\\AppConfig.xml");
                // If padding does not give exactly five characters, as for a counter beyond 99999,
                // digitVerificator returns "" and no check digit is appended.
                result = utility.formatString(result, "0", 5, true);
                result += digitVerificator(result);
                // Re-encrypting last puts the saved change into the encrypted copy that the next
                // decrypt will read.
                settings.EncryptFile(pathAppConfig + "\\AppConfig.xml", pathAppConfig + "\\AppConfigEncryp.xml");
                
               return result ;
               
        }
        /// <summary>
        /// Returns ConfigApp/lastTrnID from the decrypted configuration, re-encrypting afterwards;
        /// the text is returned as stored, including "".
        /// </summary>
        public string getLastTrnID()
        {

            //Se abre el archivo de configuración para obtener las configuraciones
            XmlDocument xmlDoc = new System.Xml.XmlDocument();
            String pathAppConfig = settings.filesPath;
            settings.DecryptFile(pathAppConfig + "\\AppConfigEncryp.xml", pathAppConfig + "\\AppConfig.xml");
            xmlDoc.Load(pathAppConfig + "\\AppConfig.xml");

            XmlNode node = xmlDoc.SelectSingleNode("ConfigApp/lastTrnID");
            String result = node.InnerText;
            settings.EncryptFile(pathAppConfig + "\\AppConfig.xml", pathAppConfig + "\\AppConfigEncryp.xml");
            return result ;
        }
        /// <summary>
        /// Stores trnID as ConfigApp/lastTrnID; null or empty ids are ignored and return false. On
        /// any exception it still re-encrypts the plain file and returns false. interpretaRespuesta
        /// calls it with the approved trn_id or, after a decline, with trn_referencia_trace.
        /// </summary>
        public bool setLastTrnID(String trnID)
        {
            bool result;
            if (trnID != null && trnID != "")
            {
                try
                {
                    XmlDocument xmlDoc = new System.Xml.XmlDocument();
                    String pathAppConfig = settings.filesPath;
                    settings.DecryptFile(pathAppConfig + "\\AppConfigEncryp.xml", pathAppConfig + "\\AppConfig.xml");
                    xmlDoc.Load(pathAppConfig + "\\AppConfig.xml");

                    XmlNode node = xmlDoc.SelectSingleNode("ConfigApp/lastTrnID");

                    node.InnerText = trnID;
                    xmlDoc.Save(pathAppConfig + "\\AppConfig.xml");
                    settings.EncryptFile(pathAppConfig + "\\AppConfig.xml", pathAppConfig + "\\AppConfigEncryp.xml");
                    result = true;
                }
                catch
                {
                    String pathAppConfig = settings.filesPath;
                    settings.EncryptFile(pathAppConfig + "\\AppConfig.xml", pathAppConfig + "\\AppConfigEncryp.xml");
                    result = false;
                }
            }
            else {
                return false;
            }
            return result;

        }
        
        /// <summary>
        /// Check digit for a five-digit string: each digit times its weight (3, 7, 1, 3, 7) is
        /// reduced mod 10, the five results are summed, and the sum is taken mod 10. Example
        /// "00012": 0 + 0 + 0 + 3 + (14 mod 10 = 4) = 7, giving "7". Any length other than five
        /// returns ""; a non-digit makes Int64.Parse throw.
        /// </summary>
        public string digitVerificator(string sRT)
        {
            string result = "";
            int longitud=0;
            long total = 0;
            string[] factores = new string[] { "3", "7", "1", "3", "7" };
            longitud = sRT.Length;
            
            if (longitud !=5)
            {
                return "";
            }
            for (int i = 0; i< longitud; i ++) {
                // Takes the first character and shortens sRT by one on each pass, so result holds
                // the i-th digit.
                result = sRT.Substring(0, 1);
                if (sRT.Length > 1)
                {
                    sRT = sRT.Substring(1, sRT.Length - 1);
                }
                // Multiplication and % share precedence and run left to right, so each term is
                // (digit × weight) mod 10 before it is added.
                total += (Int64.Parse(result) * Int64.Parse(factores[i]) % 10);
            }
            
            return (total % 10).ToString();
        }
        /// <summary>
        /// Turns an exception into _errMessage (iError -2, iTipo 2) and closes the pinpad if it is
        /// marked open. ArgumentException, direct or as the inner exception, is what this class
        /// throws after a failed exchange, so only the first line of its message is kept. The
        /// port-closed message is replaced with a pinpad text; any other exception keeps its own
        /// message.
        /// </summary>
        public void manageException(Exception ex , errMessage _errMessage) {
            
            if (ex is ArgumentException || (ex.InnerException is ArgumentException))
            {
                ArgumentException archEx = ex as ArgumentException ?? (ArgumentException)ex.InnerException;
                // Primera línea del mensaje (sin "Parameter name"); el salto de línea es \r\n o \n según el sistema.
                _errMessage.sError = archEx.Message.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None)[0];
                _errMessage.iError = -2;
                _errMessage.iTipo = 2;
                if (pinpadAbierto.flag)
                {
                    // A message beginning "15" skips the close; the test reads the outer
                    // exception's message, not the inner one.
                    if (!ex.Message.ToString().Substring(0, 2).Equals("15"))
                    {
                        cierraComPinpad(_errMessage);
                    }
                }
                
            }
            else 
            {
                // The exact port-closed text from the serial layer is replaced with a clearer
                // pinpad message.
                if (ex.Message== "El puerto está cerrado.")
                {
                    _errMessage.sError = "No se puede establecer comunicación con el pinpad";
                    _errMessage.iError = -2;
                    _errMessage.iTipo = 2;
                }
                else
                {
                    _errMessage.sError = ex.Message;
                    _errMessage.iError = -2;
                    _errMessage.iTipo = 2;
                }
                
                if (pinpadAbierto.flag)
                {
                    cierraComPinpad(_errMessage);
                }
            }
            
            
        }
        /// <summary>
        /// Called after a failed pinpadReadCard. An empty message or a bare " : " separator becomes
        /// the generic denial text; the code is forced to -2 and the kind to 2 in every case.
        /// </summary>
        public void setErrMsg(errMessage _errMessage)
        {
            if ((_errMessage.sError == "") || (_errMessage.sError == " : "))
            {
                _errMessage.sError = "La transacción ha sido denegada.";
            }
            _errMessage.iError = -2;
            _errMessage.iTipo = 2;
        }


        #region Definicion de perfiles

        #region availableOperatives

        /// <summary>
        /// Maps a profile code to its permission mask. Listed four-digit codes get a fixed set; any
        /// other number is cast directly to availableOperatives, which is how hexadecimal masks
        /// from getMenuOptions pass through. INFORMACION is added to every result. Example: 1013
        /// gives VENTA_ON | CANCELACION | REIMPRESION | INFORMACION, while 0x00400001 (4194305) is
        /// no case and becomes VENTA_ON | DOLARES | INFORMACION.
        /// </summary>
        public availableOperatives definePermisos(uint perfil)
        {
            availableOperatives permisos = 0x00000000;
            switch (perfil)
            {
                // Supervisor-level codes (x010, x020, x030) carry the widest sets of their group;
                // the numbered basic codes narrow them.
                case 1010:
                    permisos = availableOperatives.VENTA_ON | 
                        availableOperatives.VENTA_OFF | 
                        availableOperatives.DEVOLUCION | 
                        availableOperatives.CANCELACION | 
                        availableOperatives.AJUSTE | 
                        availableOperatives.CAMBIO_TURNO | 
                        availableOperatives.REIMPRESION;
                    break;
                case 1011:
                    permisos = availableOperatives.VENTA_ON |
                           availableOperatives.CANCELACION |
                           availableOperatives.AJUSTE |
                           availableOperatives.CAMBIO_TURNO |
                        availableOperatives.REIMPRESION;
                    break;
                case 1012:
                    permisos = availableOperatives.VENTA_ON |
                           availableOperatives.CANCELACION |
                           availableOperatives.CAMBIO_TURNO |
                           availableOperatives.REIMPRESION;
                    break;
                case 1013:
                    permisos = availableOperatives.VENTA_ON |
                           availableOperatives.CANCELACION |
                           availableOperatives.REIMPRESION;
                    break;
                case 1020:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.VENTA_OFF |
                        availableOperatives.DEVOLUCION |
                        availableOperatives.CANCELACION |
                        availableOperatives.AJUSTE |
                        availableOperatives.CAMBIO_TURNO |
                        availableOperatives.REIMPRESION;
                    break;
                case 1021:
                    permisos = availableOperatives.VENTA_ON |
                           availableOperatives.CANCELACION |
                           availableOperatives.AJUSTE |
                           availableOperatives.CAMBIO_TURNO |
                        availableOperatives.REIMPRESION;
                    break;
                case 1022:
                    permisos = availableOperatives.VENTA_ON |
                           availableOperatives.CANCELACION |
                           availableOperatives.AJUSTE |
                           availableOperatives.CAMBIO_TURNO |
                        availableOperatives.REIMPRESION;
                    break;
                case 1023:
                    permisos = availableOperatives.VENTA_ON |
                           availableOperatives.CANCELACION |
                           availableOperatives.AJUSTE |
                           availableOperatives.CAMBIO_TURNO |
                        availableOperatives.REIMPRESION;
                    break;
                case 1030:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.DEPOSITO_ADELANTADO |
                        availableOperatives.NO_SHOW |
                        availableOperatives.CHECKIN |
                        availableOperatives.REAUTORIZACION |
                        availableOperatives.VENTA_OFF |
                        availableOperatives.DEVOLUCION |
                        availableOperatives.CHECKIN_OFF |
                        availableOperatives.CHECKOUT |
                        availableOperatives.AJUSTE_CHECKOUT |
                        availableOperatives.SALIDA_EXPRESS |
                        availableOperatives.CANCELACION |
                        availableOperatives.CANCEL_CHECKIN |
                        availableOperatives.AJUSTE |
                        availableOperatives.CAMBIO_TURNO |
                        availableOperatives.CAMBIO_CUARTO |
                        availableOperatives.REIMPRESION;
                    break;
                case 1031:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.DEPOSITO_ADELANTADO |
                        availableOperatives.NO_SHOW |
                        availableOperatives.CHECKIN |
                        availableOperatives.REAUTORIZACION |
                        availableOperatives.CHECKOUT |
                        availableOperatives.SALIDA_EXPRESS |
                        availableOperatives.CANCELACION |
                        availableOperatives.CANCEL_CHECKIN |
                        availableOperatives.AJUSTE |
                        availableOperatives.CAMBIO_TURNO |
                        availableOperatives.CAMBIO_CUARTO |
                        availableOperatives.REIMPRESION;
                    break;
                case 1032:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.CHECKIN |
                        availableOperatives.REAUTORIZACION |
                        availableOperatives.CHECKOUT |
                        availableOperatives.SALIDA_EXPRESS |
                        availableOperatives.CANCELACION |
                        availableOperatives.CANCEL_CHECKIN |
                        availableOperatives.CAMBIO_TURNO |
                        availableOperatives.CAMBIO_CUARTO |
                        availableOperatives.REIMPRESION;
                    break;
                case 1033:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.CHECKIN |
                        availableOperatives.REAUTORIZACION |
                        availableOperatives.CHECKOUT |
                        availableOperatives.SALIDA_EXPRESS |
                        availableOperatives.CANCELACION |
                        availableOperatives.CANCEL_CHECKIN |
                        availableOperatives.CAMBIO_TURNO |
                        availableOperatives.CAMBIO_CUARTO |
                        availableOperatives.REIMPRESION;
                    break;
                case 1034:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.CHECKIN |
                        availableOperatives.REAUTORIZACION |
                        availableOperatives.VENTA_OFF |
                        availableOperatives.DEVOLUCION |
                        availableOperatives.CHECKIN_OFF |
                        availableOperatives.CHECKOUT |
                        availableOperatives.AJUSTE_CHECKOUT |
                        availableOperatives.SALIDA_EXPRESS |
                        availableOperatives.CANCELACION |
                        availableOperatives.CANCEL_CHECKIN |
                        availableOperatives.AJUSTE |
                        availableOperatives.CAMBIO_TURNO |
                        availableOperatives.REIMPRESION;
                    break;
                case 2010:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.VENTA_OFF |
                        availableOperatives.DEVOLUCION |
                        availableOperatives.CANCELACION |
                        availableOperatives.AJUSTE |
                        availableOperatives.CAMBIO_TURNO |
                        availableOperatives.REIMPRESION;
                    break;
                case 2011:
                    permisos = availableOperatives.VENTA_ON |
                           availableOperatives.CANCELACION |
                           availableOperatives.AJUSTE |
                           availableOperatives.CAMBIO_TURNO |
                        availableOperatives.REIMPRESION;
                    break;
                case 2012:
                    permisos = availableOperatives.VENTA_ON |
                           availableOperatives.CANCELACION |
                           availableOperatives.CAMBIO_TURNO |
                           availableOperatives.REIMPRESION;
                    break;
                case 2013:
                    permisos = availableOperatives.VENTA_ON |
                           availableOperatives.CANCELACION |
                           availableOperatives.CAMBIO_TURNO |
                           availableOperatives.REIMPRESION;
                    break;
                case 2020:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.VENTA_OFF |
                        availableOperatives.DEVOLUCION |
                        availableOperatives.CANCELACION |
                        availableOperatives.AJUSTE |
                        availableOperatives.CAMBIO_TURNO |
                        availableOperatives.REIMPRESION;
                    break;
                case 2021:
                    permisos = availableOperatives.VENTA_ON |
                           availableOperatives.CANCELACION |
                           availableOperatives.AJUSTE |
                           availableOperatives.CAMBIO_TURNO |
                        availableOperatives.REIMPRESION;
                    break;
                case 2022:
                    permisos = availableOperatives.VENTA_ON |
                           availableOperatives.CANCELACION |
                           availableOperatives.AJUSTE |
                           availableOperatives.CAMBIO_TURNO |
                        availableOperatives.REIMPRESION;
                    break;
                case 2023:
                    permisos = availableOperatives.VENTA_ON |
                           availableOperatives.CANCELACION |
                           availableOperatives.AJUSTE |
                           availableOperatives.CAMBIO_TURNO |
                        availableOperatives.REIMPRESION;
                    break;
                case 2030:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.DEPOSITO_ADELANTADO |
                        availableOperatives.NO_SHOW |
                        availableOperatives.CHECKIN |
                        availableOperatives.REAUTORIZACION |
                        availableOperatives.VENTA_OFF |
                        availableOperatives.DEVOLUCION |
                        availableOperatives.CHECKIN_OFF |
                        availableOperatives.CHECKOUT |
                        availableOperatives.AJUSTE_CHECKOUT |
                        availableOperatives.SALIDA_EXPRESS |
                        availableOperatives.CANCELACION |
                        availableOperatives.CANCEL_CHECKIN |
                        availableOperatives.AJUSTE |
                        availableOperatives.CAMBIO_TURNO |
                        availableOperatives.CAMBIO_CUARTO |
                        availableOperatives.REIMPRESION|
                        availableOperatives.CAB|
                        availableOperatives.SERVICIOS;
                    break;
                case 2031:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.DEPOSITO_ADELANTADO |
                        availableOperatives.NO_SHOW |
                        availableOperatives.CHECKIN |
                        availableOperatives.REAUTORIZACION |
                        availableOperatives.CHECKOUT |
                        availableOperatives.SALIDA_EXPRESS |
                        availableOperatives.CANCELACION |
                        availableOperatives.CANCEL_CHECKIN |
                        availableOperatives.AJUSTE |
                        availableOperatives.CAMBIO_TURNO |
                        availableOperatives.CAMBIO_CUARTO |
                        availableOperatives.REIMPRESION;
                    break;
                case 2032:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.CHECKIN |
                        availableOperatives.REAUTORIZACION |
                        availableOperatives.CHECKOUT |
                        availableOperatives.SALIDA_EXPRESS |
                        availableOperatives.CANCELACION |
                        availableOperatives.CANCEL_CHECKIN |
                        availableOperatives.CAMBIO_TURNO |
                        availableOperatives.CAMBIO_CUARTO |
                        availableOperatives.REIMPRESION;
                    break;
                case 2033:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.CHECKIN |
                        availableOperatives.REAUTORIZACION |
                        availableOperatives.CHECKOUT |
                        availableOperatives.SALIDA_EXPRESS |
                        availableOperatives.CANCELACION |
                        availableOperatives.CANCEL_CHECKIN |
                        availableOperatives.CAMBIO_TURNO |
                        availableOperatives.CAMBIO_CUARTO |
                        availableOperatives.REIMPRESION;
                    break;
                case 2034:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.REAUTORIZACION |
                        availableOperatives.VENTA_OFF |
                        availableOperatives.DEVOLUCION |
                        availableOperatives.CHECKIN_OFF |
                        availableOperatives.CHECKOUT |
                        availableOperatives.AJUSTE_CHECKOUT |
                        availableOperatives.SALIDA_EXPRESS |
                        availableOperatives.CANCELACION |
                        availableOperatives.CANCEL_CHECKIN |
                        availableOperatives.AJUSTE |
                        availableOperatives.CAMBIO_TURNO |
                        availableOperatives.CAMBIO_CUARTO |
                        availableOperatives.REIMPRESION;
                    break;
                // The 30xx and 40xx operator profiles allow little beyond VENTA_ON and, for some,
                // reauthorisation, advance deposit and no-show.
                case 3011:
                    permisos = availableOperatives.VENTA_ON;
                    break;
                case 3012:
                    permisos = availableOperatives.VENTA_ON;
                    break;
                case 3020:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.DEPOSITO_ADELANTADO |
                        availableOperatives.NO_SHOW |
                        availableOperatives.REAUTORIZACION;
                    break;
                case 3022:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.REAUTORIZACION;
                    break;
                case 3021:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.REAUTORIZACION;
                    break;
                case 3023:
                    permisos = availableOperatives.VENTA_ON;
                    break;
                case 3030:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.DEPOSITO_ADELANTADO |
                        availableOperatives.NO_SHOW |
                        availableOperatives.REAUTORIZACION;
                    break;
                case 3031:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.REAUTORIZACION;
                    break;
                case 3032:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.REAUTORIZACION;
                    break;
                case 3033:
                    permisos = availableOperatives.VENTA_ON ;
                    break;
                case 3040:
                    permisos = availableOperatives.VENTA_ON |
                           availableOperatives.REAUTORIZACION;
                    break;
                case 3041:
                    permisos = availableOperatives.VENTA_ON |
                           availableOperatives.REAUTORIZACION;
                    break;
                case 3042:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.REAUTORIZACION;
                    break;
                case 3043:
                    permisos = availableOperatives.VENTA_ON;
                    break;
                case 4010:
                    permisos = availableOperatives.VENTA_ON;
                    break;
                case 4011:
                    permisos = availableOperatives.VENTA_ON;
                    break;
                case 4012:
                    permisos = availableOperatives.VENTA_ON;
                    break;
                case 4020:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.DEPOSITO_ADELANTADO |
                        availableOperatives.NO_SHOW |
                        availableOperatives.REAUTORIZACION;
                    break;
                case 4021:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.REAUTORIZACION;
                    break;
                case 4022:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.REAUTORIZACION;
                    break;
                case 4023:
                    permisos = availableOperatives.VENTA_ON;
                    break;
                case 4030:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.DEPOSITO_ADELANTADO |
                        availableOperatives.NO_SHOW |
                        availableOperatives.REAUTORIZACION;
                    break;
                case 4031:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.REAUTORIZACION;
                    break;
                case 4032:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.REAUTORIZACION;
                    break;
                case 4033:
                    permisos = availableOperatives.VENTA_ON;
                    break;
                case 4040:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.REAUTORIZACION;
                    break;
                case 4041:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.REAUTORIZACION;
                    break;
                case 4042:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.REAUTORIZACION;
                    break;
                case 4043:
                    permisos = availableOperatives.VENTA_ON;
                    break;
                // Both configurator codes grant only CONFIG (plus the INFORMACION added below).
                case 9000:
                    permisos = availableOperatives.CONFIG;
                    break;
                case 9001:
                    permisos = availableOperatives.CONFIG;
                    break;
                // 105x codes: 1050 reprint only, 1051 sale, cancellation and reprint, 1052 adds
                // offline sale and returns.
                case 1050:
                    permisos = availableOperatives.REIMPRESION;
                    break;
                case 1051:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.CANCELACION |
                        availableOperatives.REIMPRESION;
                    break;
                case 1052:
                    permisos = availableOperatives.VENTA_ON |
                        availableOperatives.VENTA_OFF |
                        availableOperatives.DEVOLUCION |
                        availableOperatives.CANCELACION |
                        availableOperatives.REIMPRESION;
                    break;
                // Cashier codes 50x0 combine reprint with withdrawal, card deposit or cheque
                // deposit.
                case 5010:
                    permisos = availableOperatives.REIMPRESION |
                        availableOperatives.RETIRO;
                    break;
                case 5020:
                    permisos = availableOperatives.REIMPRESION;
                    break;
                case 5030:
                    permisos = availableOperatives.REIMPRESION |
                         availableOperatives.DEPOSITO_TARJETA;
                    break;
                case 5040:
                    permisos = availableOperatives.REIMPRESION |
                         availableOperatives.DEPOSITO_CHEQUE;
                    break;
                case 5050:
                    permisos = availableOperatives.REIMPRESION |
                         availableOperatives.DEPOSITO_TARJETA|
                         availableOperatives.DEPOSITO_CHEQUE;
                    break;
                case 5060:
                    permisos = availableOperatives.REIMPRESION |
                        availableOperatives.RETIRO |
                        availableOperatives.DEPOSITO_TARJETA |
                        availableOperatives.DEPOSITO_CHEQUE;
                    break;
                        
                // A hex mask whose number equals a listed code, e.g. "000003F2" = 1010, gets that
                // profile's fixed set instead of its own bits.
                default:
                    permisos = (availableOperatives)perfil;
                    break;
            }
            // INFORMACION is OR-ed into every result.
            permisos = permisos | availableOperatives.INFORMACION;
            return permisos;
        }



        #endregion

        #endregion
        /// <summary>
        /// Decides whether the logged-in user may type a card number. A four-character
        /// userMenu.value is a decimal profile code: it is converted to its perfiles name, and
        /// finding that name in perfilesNoManual means no. Example: "1013" → RETAIL_BASICO_3,
        /// listed, so false; "1012" → RETAIL_BASICO_2, not listed, so true. Other lengths are hex
        /// masks tested for CAPTURA_MANUAL.
        /// </summary>
        public bool tieneCapManual()
        {
            bool result = true;
            if (userMenu.value.Length == 4)
            {
                // A four-digit code that is not a perfiles member keeps its digits in ToString,
                // and Enum.TryParse accepts any numeric text, so such codes also return false.
                // Non-numeric four-character values make Convert.ToInt32 throw.
                if ( Enum.TryParse<perfilesNoManual>(((perfiles)Convert.ToInt32(userMenu.value)).ToString() , out perfilesNoManual cast))
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
            }
            else
            {
                // Convert.ToUInt32 with base 16 throws on non-hex text or values above FFFFFFFF.
                var permisos = (availableOperatives)Convert.ToUInt32(userMenu.value, 16);
                if (permisos.HasFlag(availableOperatives.CAPTURA_MANUAL))
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }
        /// <summary>
        /// Same decision as tieneCapManual; pinpadReadCard uses this one to refuse a card the
        /// pinpad reports as typed (isEMVRead "2").
        /// </summary>
        public bool tieneCapManualEnPinpad()
        {
            bool result = true;
            if (userMenu.value.Length==4)
            {
                if (Enum.TryParse<perfilesNoManual>(((perfiles)Convert.ToInt32(userMenu.value)).ToString() , out perfilesNoManual cast)  )
                {
                    result = false;
                }
                else{
                    result = true;
                }
            }
            else
            {
                var permisos = (availableOperatives)Convert.ToUInt32(userMenu.value, 16);
                if (permisos.HasFlag(availableOperatives.CAPTURA_MANUAL))
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }
        /// <summary>
        /// Lists the operations the current profile allows as "value - label" strings in ascending
        /// bit order. Example: "1013" gives "1 - Venta", "2048 - Cancelación", "65536 -
        /// Reimpresión" and "262144 - Información". validarPerfil matches its action names against
        /// the label after the hyphen.
        /// </summary>
        public string[] getMenuOptions()
        {
            uint permisos = 0;

            // A four-character value is a decimal profile code; any other length is a hexadecimal
            // mask, so a four-digit hex mask cannot be expressed.
            if (userMenu.value.Length == 4)
            {
                permisos = Convert.ToUInt32(userMenu.value);
            }
            else
            {
                permisos = Convert.ToUInt32(userMenu.value, 16);
            }
            List<string> options = new List<string>();
            availableOperatives operatives = definePermisos(permisos);
            

            // Enum.GetValues returns the members sorted by value, which fixes the output order.
            foreach (availableOperatives value in Enum.GetValues(typeof(availableOperatives)))
            {
                if (operatives.HasFlag(value))
                {
                    for (int i = 0; i < sMenuOptions.GetLength(0); i++)
                    {
                        // The label is found by member name; bits without a row in sMenuOptions
                        // add nothing.
                        if (sMenuOptions[i, 0] == value.ToString())
                        {
                            // The prefix is the bit's numeric value, e.g. CANCELACION 0x800 →
                            // "2048".
                            options.Add(Convert.ToInt64(value).ToString() + " - " + sMenuOptions[i, 1]);
                        }
                    }
                }
                
            }
            
            return options.ToArray();
        }

        /// <summary>
        /// Arma el objeto de configuración de conexion
        /// </summary>
        public void setCtxConn(GPAY ctx, trnMessageValues trnMV) {
            // Host, port and timeout go into the shared termConnSettings and onto the GPAY
            // attributes. Convert.ToInt32 throws on non-numeric PORT or TIMEOUT text; a null value
            // gives 0.
            termConnSettings.host = trnMV.HOST;
            termConnSettings.port = Convert.ToInt32(trnMV.PORT);
            termConnSettings.timeout = Convert.ToInt32(trnMV.TIMEOUT);
            // A preset internal merchant id wins (manageSession and the key helpers set it); the
            // terminal id follows the same choice even if trn_internal_ter_id is empty.
            if (!String.IsNullOrEmpty(trnMV.trn_internal_mer_id))
            {
                termConnSettings.mer_id = trnMV.trn_internal_mer_id;
                termConnSettings.ter_id = trnMV.trn_internal_ter_id;
            }
            else
            {
               
                // Without a preset, the regular ids are used and written back into trnMV so later
                // steps and the response string see them set.
                termConnSettings.mer_id = trnMV.mer_id;
                termConnSettings.ter_id = trnMV.ter_id;
                trnMV.trn_internal_mer_id = trnMV.mer_id;
                trnMV.trn_internal_ter_id = trnMV.ter_id; ;
            }
            
            ctx.SetAttribute("HOST", termConnSettings.host);
            ctx.SetAttribute("PORT", termConnSettings.port);
            ctx.SetAttribute("TIMEOUT", termConnSettings.timeout);
            // userMenu.version is set from mer_version_ after login; before that every message
            // carries an empty multi_version.
            if (String.IsNullOrEmpty(userMenu.version ))
            {
                trnMV.multi_version = "" ;
             }
            else {
                trnMV.multi_version = userMenu.version;
            }

            // Legends come from termConfiguration, which stays empty until getTermConfig runs
            // after login.
            trnMV.mer_legend1 = termConfiguration.mer_legend1;
            trnMV.mer_legend2 = termConfiguration.mer_legend2;
            trnMV.mer_legend3 = termConfiguration.mer_legend3;
           
        }
        public double sumaValores(string sValorUno, string sValorDos) { 
            Utility utilerias = new Utility();
            double valorUno = 0;
            double valorDos = 0;
            if (! utilerias.isDoubleNumber(sValorUno))
            {
                valorUno = 0;
            }
            else
            {
                valorUno = Convert.ToDouble(sValorUno);
            }
            if (!utilerias.isDoubleNumber(sValorDos))
            {
                valorDos = 0;
            }
            else
            {
                 valorDos = Convert.ToDouble(sValorDos);
            }
            double suma = valorUno + valorDos;
            return suma;
        }
        /// <summary>
        /// Encodes a digit string into fixed-length text: each digit becomes a letter from
        /// encTrackAux followed by random hex characters, the result is padded with random hex from
        /// fresh GUIDs up to 254 characters, and the original length is appended as decimal text.
        /// Digit i (from 1) contributes 1 + (i + 1) characters, so a 3-digit input gives 3 + 4 + 5
        /// = 12 before padding; 37 digits then end as 254 + "37" = 256 characters. Any exception,
        /// such as a non-digit, is swallowed and the partial text returned.
        /// </summary>
        public string encLocaleTrack(string track, int Longitud) {
            string result = "";
            string result2 = "";
            string sResult = "";
            int Tama = track.Length;
            string asc = "";
            try
            {
                // The input is consumed from the front; the position passed on sets how many
                // random characters follow the letter. The 32nd digit would need 33 characters
                // from a 32-character GUID, so Substring throws there and the partial text is
                // kept.
                for (int i = 0; i < Tama; i++)
                {
                    asc = track.Substring(0, 1);
                    track = track.Substring(1, track.Length - 1);
                    result = result + encTrackAux(i + 1, Int16.Parse(asc));
                }
                // Eight dash-free GUIDs give 256 random hex characters, enough for the largest pad
                // of 254.
                for (int i = 0; i < 8; i++)
                {
                    sResult = Guid.NewGuid().ToString();
                    result2 = result2 + sResult.Replace("-", "").ToUpper();
                }
                // Input that already reaches 254 characters gets no padding, only the length
                // suffix.
                if (result.Length < 254)
                {
                    result = result + result2.Substring(0, 254 - result.Length);
                }
                result = result + Longitud.ToString();
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Encodes a card number like encLocaleTrack but with the encPANaux letter table and
        /// without padding or a length suffix, so the output grows with the number: 16 digits give
        /// 16 + (2 + 3 + … + 17) = 168 characters. Errors are swallowed and the partial text
        /// returned.
        /// </summary>
        public string encLocalePAN(string card)
        {
            string result = "";
            int Tama = card.Length;
            string asc = "";
            try
            {
                for (int i = 0; i < Tama; i++)
                {
                    asc = card.Substring(0, 1);
                    card = card.Substring(1, card.Length - 1);
                    result = result + encPANaux(i + 1, int.Parse(asc));
                }
                Guid.NewGuid().ToString().Replace("-", "").ToUpper();
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Returns the table letter for one digit followed by iPos + 1 random uppercase hex
        /// characters from a new GUID. A value outside 0–9 gives no letter, and iPos above 31 makes
        /// Substring throw, since a dash-free GUID has 32 characters.
        /// </summary>
        private string encPANaux(int iPos, int iValor)
        {
            string result = "";
            string valor = "";
            switch (iValor)
            {
                case 0:
                    valor = "R";
                    break;
                case 1:
                    valor = "G";
                    break;
                case 2:
                    valor = "B";
                    break;
                case 3:
                    valor = "H";
                    break;
                case 4:
                    valor = "X";
                    break;
                case 5:
                    valor = "8";
                    break;
                case 6:
                    valor = "L";
                    break;
                case 7:
                    valor = "Z";
                    break;
                case 8:
                    valor = "K";
                    break;
                case 9:
                    valor = "I";
                    break;
                default:
                    valor = "";
                    break;
            }
            result = Guid.NewGuid().ToString().Replace("-", "").ToUpper();
            result = result.Substring(0, iPos + 1);
            result = valor + result;
            return result;
        }

        /// <summary>
        /// Same construction as encPANaux with a different letter table; used for track data by
        /// encLocaleTrack.
        /// </summary>
        private string encTrackAux(int iPos, int iValor)
        {
            string result = "";
            string valor = "";
            switch (iValor)
            {
                case 0:
                    valor = "M";
                    break;
                case 1:
                    valor = "F";
                    break;
                case 2:
                    valor = "O";
                    break;
                case 3:
                    valor = "J";
                    break;
                case 4:
                    valor = "P";
                    break;
                case 5:
                    valor = "N";
                    break;
                case 6:
                    valor = "T";
                    break;
                case 7:
                    valor = "I";
                    break;
                case 8:
                    valor = "Y";
                    break;
                case 9:
                    valor = "Z";
                    break;
                default:
                    valor = "";
                    break;
            }
            result = Guid.NewGuid().ToString().Replace("-", "").ToUpper();
            result = result.Substring(0, iPos + 1);
            result = valor + result;
            return result;
        }

        /// <summary>
        /// Compares the card's YYMM expiry with the current yyMM as integers. The card counts as
        /// expired only when the current value is larger, so a card that expires in the current
        /// month still passes. Int32.Parse throws on empty or non-numeric text.
        /// </summary>
        public bool bCardExpired(string sExpDate) {
            int cardExpirationDate = 0;
            int actDate = 0;
            bool result = false;

            cardExpirationDate = Int32.Parse(sExpDate);
            actDate = Int32.Parse(String.Format("{0:yy}", System.DateTime.Now) + String.Format("{0:MM}", System.DateTime.Now));

            if (actDate > cardExpirationDate)
            {
                result = true;
            }

            return result;
        }
        /// <summary>
        /// Masks a card number while keeping the first six digits, for the host response string: 16
        /// digits → first 6 + "******" + last 4; 15 digits → first 6 + "*****" + last 4. Other
        /// lengths get (24 − length) asterisks plus the last four, e.g. 19 digits → 5 asterisks +
        /// last 4. Null or empty returns "" and logs; lengths of 1–3 or above 24 make Substring
        /// throw.
        /// </summary>
        public string maskingCardWithBIN(string myCard)
        {
            uSettings.LogEvent("Enmascarando número de tarjeta para resguardar información sensible.", EventLogEntryType.Information);
            if (myCard != null && myCard.Length > 0)
            {
                if (myCard.Length == 16)
                {
                    return myCard.Substring(0, 6) + "******" + myCard.Substring(12, 4);
                }
                else if (myCard.Length == 15)
                {
                    return myCard.Substring(0, 6) + "*****" + myCard.Substring(11, 4);
                }
                else
                {
                    return "********************".Substring(myCard.Length - 4) + myCard.Substring(myCard.Length - 4, 4);
                }
            }
            else
            {
                uSettings.LogEvent("No se pudo enmascarar el número de tarjeta.", EventLogEntryType.Information);
                return "";
            }
        }
        /// <summary>
        /// Masks a card number for display: 16 digits → "**** **** **** " + last 4; 15 digits →
        /// "**** ****** *" + last 3; other lengths as in maskingCardWithBIN. A null number throws
        /// NullReferenceException, since Length is read without a null check.
        /// </summary>
        public string maskingCard(string myCard)
        {
            uSettings.LogEvent("Enmascarando número de tarjeta para resguardar información sensible.", EventLogEntryType.Information);
            if (myCard.Length > 0)
            {
                if (myCard.Length == 16)
                {
                    uSettings.LogEvent("El número de tarjeta fue enmascarado correctamente.", EventLogEntryType.Information);
                    return "**** **** **** " + myCard.Substring(myCard.Length - 4, 4);
                }
                else if (myCard.Length == 15)
                {
                    uSettings.LogEvent("El número de tarjeta AMEX fue enmascarado correctamente.", EventLogEntryType.Information);
                    return "**** ****** *" + myCard.Substring(12);
                }
                else
                {
                    uSettings.LogEvent("El número de tarjeta fue enmascarado correctamente.", EventLogEntryType.Information);
                    return "********************".Substring(myCard.Length - 4) + myCard.Substring(myCard.Length - 4, 4);
                }
            }
            else
            {
                uSettings.LogEvent("No se pudo enmascarar el número de tarjeta.", EventLogEntryType.Information);
                return "";
            }
        }

        /// <summary>
        /// Installment text for a month count: 0 → "- Contado -", 1 → "- 01 mes -", 3 → "- 03 meses
        /// -". The count is padded to two digits, so 12 stays "12" and a negative count such as -2
        /// prints as "-2".
        /// </summary>
        public string getMesesSInteresesText(int iMeses)
        {
            string sResult = string.Empty;
            if (iMeses == 0)
            {
                sResult = "- Contado -";
            }
            else
            {
                sResult = iMeses > 1 ? "- " + "XX" + " meses -" : "- " + "XX" + " mes -";
            }
            sResult = sResult.Replace("XX", iMeses.ToString().PadLeft(2, '0'));
            return sResult;
        }
        /// <summary>
        /// Index 0 is empty so a month number indexes its name directly, e.g. [3] = "MARZO".
        /// </summary>
        public string[] getMesesAnio() {
            return new string[] { "", "ENERO", "FEBRERO", "MARZO", "ABRIL", "MAYO", "JUNIO", "JULIO", "AGOSTO", "SEPTIEMBRE", "OCTUBRE", "NOVIEMBRE", "DICIEMBRE" };
        }
        /// <summary>
        /// Pads myString to iPosiciones by adding format once per missing position, at the front
        /// when ini is true, e.g. ("12", "0", 5, true) → "00012". A format longer than one
        /// character is still added once per position, and strings already long enough come back
        /// unchanged.
        /// </summary>
        public string formatString(string myString, string format, int iPosiciones, bool ini)
        {
            for (int i = myString.Length; i < iPosiciones; i++)
            {
                if (ini)
                {
                    myString = format + myString;
                }
                else
                {
                    myString += format;
                }
            }

            return myString;
        }
        /// <summary>
        /// Appends the remove-the-card request only for transactions that read the card from the
        /// pinpad.
        /// </summary>
        public string getSuccessMessage(transacciones transaccion)
        {
            string sMessage = "Transacción procesada correctamente.";
            if (this.necesitaLectura(transaccion))
            {
                sMessage = sMessage + "Por favor retire la tarjeta.";
            }
            return sMessage; 
        }
        /// <summary>
        /// Builds a nine-digit tracking number from the clock: the last three digits of the
        /// four-digit month-day followed by minutes, seconds and hundredths. The hour is not part
        /// of it, and two calls in the same hundredth of a second give the same value.
        /// </summary>
        public string getNumeroSeguimiento()
        {
            System.DateTime dtCurrentDate = System.DateTime.Now;
            string sFormatoMMDD = dtCurrentDate.ToString("MMdd").Substring(1, 3);
            string sNumeroSeguimiento = sFormatoMMDD + dtCurrentDate.ToString("mmssff");
            return sNumeroSeguimiento;
        }


        /// <summary>
        /// Opens, commits or rolls back a host session by running a sessionControl message (type
        /// 1024, subtype = sesOperation value) through pinpadReadCard on the caller's GPAY context.
        /// A copy of trnMV is built so the caller's message is untouched. On open,
        /// interpretaRespuesta stores the returned id in session.ID; commit and rollback send that
        /// id and then reset it to "0". Failure throws ArgumentException with a fixed text while
        /// the detailed error stays in a local errMessage.
        /// </summary>
        public bool manageSession(trnRequestValues requestValues, sessionOperation sesOperation , GPAY ctx , trnMessageValues trnMV) {
            cardData cdata = new cardData();
            uSettings.LogEvent("Iniciando manejo de sesión para la transacción.", EventLogEntryType.Information);
            trnMessageValues.camposTRN campos = (trnMessageValues.camposTRN)0;
            transacciones transaccion = (transacciones)0;
            // Only connection settings and ids are copied; card, amount and reference fields are
            // not sent with the session message.
            trnMessageValues trnMV2 = new trnMessageValues();
            trnMV2.HOST = trnMV.HOST;
            trnMV2.PORT = trnMV.PORT;
            trnMV2.ter_id = trnMV.ter_id;
            trnMV2.mer_id = trnMV.mer_id;
            trnMV2.terUSD_id = trnMV.terUSD_id;
            trnMV2.merUSD_id = trnMV.merUSD_id;
            trnMV2.puertoCom = trnMV.puertoCom;
            trnMV2.TIMEOUT = trnMV.TIMEOUT;
            trnMV2.WSFiltrosBM = trnMV.WSFiltrosBM;
            trnMV2.llave = trnMV.llave;
            // Dollar requests (currency 840) open the session under the USD merchant and terminal.
            if (requestValues.trn_cur_id1.Equals("840"))
            {
                trnMV2.trn_internal_mer_id = requestValues.settingmerusd_id;
                trnMV2.trn_internal_ter_id = requestValues.settingterusd_id;
            }
            else
            {
                trnMV2.trn_internal_mer_id = requestValues.settingmer_id;
                trnMV2.trn_internal_ter_id = requestValues.settingter_id;
            }
            // Profiles whose code starts with "8" use the affiliation sent in the request as
            // merchant id; validarPerfil requires that field for them.
            if (userMenu.value.Substring(0, 1).Equals("8"))
            {
                trnMV2.trn_internal_mer_id = requestValues.trn_mer_id;
            }
            errMessage _errMessage = new errMessage();

            trnMV2.trn_cur_id1 = trnMV.trn_cur_id1;
            trnMV2.trn_input_mode = trnMV.trn_input_mode; ;
            // sessionControl has no case in setTrnType, so the type and subtype are set here by
            // hand.
            trnMV2.trn_type_id = "1024";
            trnMV2.trn_subtype_id = Convert.ToInt32(sesOperation).ToString();
           
            // setCtxConn also overwrites termConnSettings with these ids, which the key
            // initialisation path later reads.
            setCtxConn(ctx, trnMV2);

            transaccion = transacciones.sessionControl;
            campos = clsDefineMensajes.defineTransaccion(transaccion);

            // Open sends an empty session id; the host returns the new one in trn_sess_id.
            if (sesOperation == sessionOperation.open){
                trnMV2.trn_sess_id ="";
            }
            else
            {
                trnMV2.trn_sess_id = session.ID;
            }
            // sessionControl is on both exclusion lists, so this nested call neither reads a card
            // nor opens another session; it goes straight to building, sending and interpreting
            // the message.
            bool result = pinpadReadCard(requestValues, transaccion, campos, trnMV2, ctx, _errMessage, cdata);
            //Si hay error al iniciar sesión
            if (!result) {
                uSettings.LogEvent("No se pudo completar el manejo de la sesión de la transacción.", EventLogEntryType.Information);
                setErrMsg(_errMessage);
                throw new ArgumentException("Error al ejecutar la operación", "login");
                
            }
            // After commit or rollback the id becomes "0"; fillTrnMV copies session.ID into each
            // later message, so "0" goes out until the next open.
            if (sesOperation != sessionOperation.open)
            {
                session.ID = "0";
            }
            uSettings.LogEvent("Sesión cerrada correctamente.", EventLogEntryType.Information);
            return result;
        }
        /// <summary>
        /// Returns false for the listed transactions, which take no card from the pinpad:
        /// cancellations, reprints, reauthorisation, check-outs, adjustments, manual sale, key,
        /// session and debit-check messages and similar. Every other kind, including venta,
        /// MerchandiseReturn, checkIn, checkinOffline, noShow, depositoAdelantado, VentaOffline,
        /// retiro, DepositoTarjeta, ventaYellow, ventaCAB and servicios, reads a card unless a card
        /// number was supplied. Comparing member names gives the same result as comparing values
        /// here.
        /// </summary>
        public bool necesitaLectura(transacciones transaccion)
        {
            if (new List<String> { transacciones.reverseControl.ToString() , transacciones.login.ToString(), transacciones.keyInit.ToString(),
                    transacciones.sessionControl.ToString() , transacciones.cancelation.ToString() ,
                    transacciones.rePrint.ToString() ,transacciones.reAuthorization.ToString() ,
                    transacciones.checkOut.ToString() , transacciones.adjustTip.ToString() ,
                    transacciones.adjustCheckout.ToString() , transacciones.CancelCheckIn.ToString() ,
                    transacciones.cambioCuarto.ToString() , transacciones.VentaManual.ToString() ,
                    transacciones.checkOutExpress.ToString() , transacciones.cambioTurno.ToString() ,
                    transacciones.getKey.ToString(), transacciones.setKey.ToString() , transacciones.debitCheck.ToString(),
                    transacciones.depositoCheques.ToString(), transacciones.getVoucher.ToString() , transacciones.cambioPassword.ToString()
                    }.Contains(transaccion.ToString()))
            {
                return false;
            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// Returns false for kinds that run without a host session: reverseControl, keyInit, login,
        /// sessionControl, rePrint, cambioTurno, getKey, setKey, debitCheck, getVoucher and
        /// cambioPassword. pinpadReadCard opens a session before every other kind and commits or
        /// rolls it back afterwards.
        /// </summary>
        public bool necesitaSesion(transacciones transaccion)
        {
            if (new List<String> { transacciones.reverseControl.ToString() , transacciones.keyInit.ToString() ,
                transacciones.login.ToString(), transacciones.sessionControl.ToString() , transacciones.rePrint.ToString() ,
                transacciones.cambioTurno.ToString() , transacciones.getKey.ToString(),
                transacciones.setKey.ToString() , transacciones.debitCheck.ToString() , transacciones.getVoucher.ToString(),
                transacciones.cambioPassword.ToString()}.Contains(transaccion.ToString()))
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        public bool showCard(cardData cdata, trnMessageValues trnMV, int iMeses, errMessage _errMessage, transacciones transaccion)
        {
            return true;

        }

        /// <summary>
        /// Writes the host's type and subtype codes for a transaction into trnMV. Several kinds
        /// share a pair, e.g. venta and VentaManual both use 60/0. Kinds with no case (keyInit,
        /// sessionControl, ventaYellow, ventaCAB, servicios, checkinCancelation, noDefinida) leave
        /// both fields as they were, so their callers set them. imprimeTicket compares trn_type_id
        /// as text ("28", "56"), so the exact string form matters.
        /// </summary>
        public void setTrnType(transacciones transaccion, trnMessageValues trnMV)
        {

            switch (transaccion)
            {
                case transacciones.reverseControl:
                    trnMV.trn_type_id = "1024";
                    trnMV.trn_subtype_id = "3";
                    break;
                case transacciones.login:
                    trnMV.trn_type_id = "2048";
                    trnMV.trn_subtype_id = "256";
                    break;
                case transacciones.venta:
                    trnMV.trn_type_id = "60";
                    trnMV.trn_subtype_id = "0";
                    break;
                case transacciones.cancelation:
                    trnMV.trn_type_id = "0120";
                    trnMV.trn_subtype_id = "0";
                    break;
                case transacciones.MerchandiseReturn:
                    trnMV.trn_type_id = "40";
                    trnMV.trn_subtype_id = "0";
                    break;
                case transacciones.rePrint:
                    trnMV.trn_type_id = "2048";
                    trnMV.trn_subtype_id = "1";
                    break;
                case transacciones.checkIn:
                    trnMV.trn_type_id = "28";
                    trnMV.trn_subtype_id = "3";
                    break;
                case transacciones.reAuthorization:
                    trnMV.trn_type_id = "28";
                    trnMV.trn_subtype_id = "4";
                    break;
                case transacciones.checkOut:
                    trnMV.trn_type_id = "56";
                    trnMV.trn_subtype_id = "3";
                    break;
                case transacciones.adjustTip:
                    trnMV.trn_type_id = "120";
                    trnMV.trn_subtype_id = "1";
                    break;
                case transacciones.adjustCheckout:
                    trnMV.trn_type_id = "120";
                    trnMV.trn_subtype_id = "3";
                    break;
                case transacciones.CancelCheckIn:
                    trnMV.trn_type_id = "120";
                    trnMV.trn_subtype_id = "2";
                    break;
                case transacciones.cambioCuarto:
                    trnMV.trn_type_id = "28";
                    trnMV.trn_subtype_id = "5";
                    break;
                case transacciones.VentaManual:
                    trnMV.trn_type_id = "60";
                    trnMV.trn_subtype_id = "0";
                    break;
                case transacciones.VentaOffline:
                    trnMV.trn_type_id = "56";
                    trnMV.trn_subtype_id = "0";
                    break;
                case transacciones.checkOutExpress:
                    trnMV.trn_type_id = "56";
                    trnMV.trn_subtype_id = "1";
                    break;
                case transacciones.depositoAdelantado:
                    trnMV.trn_type_id = "60";
                    trnMV.trn_subtype_id = "2";
                    break;
                case transacciones.noShow:
                    trnMV.trn_type_id = "60";
                    trnMV.trn_subtype_id = "1";
                    break;
                case transacciones.checkinOffline:
                    trnMV.trn_type_id = "24";
                    trnMV.trn_subtype_id = "3";
                    break;
                case transacciones.cambioTurno:
                    trnMV.trn_type_id = "132";
                    trnMV.trn_subtype_id = "2";
                    break;
                case transacciones.getKey:
                    trnMV.trn_type_id = "2048";
                    trnMV.trn_subtype_id = "12";
                    break;
                case transacciones.setKey:
                    trnMV.trn_type_id = "2048";
                    trnMV.trn_subtype_id = "11";
                    break;
                case transacciones.debitCheck:
                    trnMV.trn_type_id = "2048";
                    trnMV.trn_subtype_id = "512";
                    break;
                case transacciones.retiro:
                    trnMV.trn_type_id = "60";
                    trnMV.trn_subtype_id = "5";
                    break;
                case transacciones.DepositoTarjeta:
                    trnMV.trn_type_id = "60";
                    trnMV.trn_subtype_id = "6";
                    break;
                case transacciones.depositoCheques:
                    trnMV.trn_type_id = "60";
                    trnMV.trn_subtype_id = "4";
                    break;
                case transacciones.getVoucher:
                    trnMV.trn_type_id = "2048";
                    trnMV.trn_subtype_id = "13";
                    break;
                case transacciones.cambioPassword:
                    trnMV.trn_type_id = "2048";
                    trnMV.trn_subtype_id = "0257";
                    break;
            }                                            
            
        }

        /// <summary>
        /// Maps a reply's type and subtype back to a transaction. Both are parsed as integers to
        /// drop padding and concatenated without a separator: "0061" and "0" → "61" + "0" = "610" →
        /// venta; "2049" and "1" → "20491" → rePrint. Any unlisted combination yields rePrint,
        /// which callers read as "no original found". Non-numeric text throws FormatException.
        /// </summary>
        public transacciones getResponseTransaccion(string typeID, string subtypeID)
        {
            transacciones myTransaccion = (transacciones)0;
            // rePrint is the fallback result for every key the switch does not list.
            myTransaccion = transacciones.rePrint;

            // Without a separator, different pairs can share a key, e.g. 121/0 and 12/10 both give
            // "1210".
            string transaccion = Convert.ToInt32( typeID.Trim()).ToString() +  Convert.ToInt32(subtypeID.Trim()).ToString();
            switch (transaccion)
            {
                case "610":
                    myTransaccion = transacciones.venta;
                    break;
                case "410":
                    myTransaccion = transacciones.MerchandiseReturn;
                    break;
                case "571":
                    myTransaccion = transacciones.checkOutExpress;
                    break;
                case "570":
                    myTransaccion = transacciones.VentaOffline;
                    break;
                case "611":
                    myTransaccion = transacciones.noShow;
                    break;
                case "612":
                    myTransaccion = transacciones.depositoAdelantado;
                    break;
                case "294":
                    myTransaccion = transacciones.reAuthorization;
                    break;
                case "293":
                    myTransaccion = transacciones.checkIn;
                    break;
                case "573":
                    myTransaccion = transacciones.checkOut;
                    break;
                case "1210":
                    myTransaccion = transacciones.cancelation;
                    break;
                case "1213":
                    myTransaccion = transacciones.adjustCheckout;
                    break;
                case "20491":
                    myTransaccion = transacciones.rePrint ;
                    break;
                case "1212":
                    myTransaccion = transacciones.CancelCheckIn;
                    break;
            }

            return myTransaccion;




        }
        /// <summary>
        /// Fills cdata from the raw pinpad result sResultado, using the driver's parsers for each
        /// part. It also sets the global isAmex flag, encodes track and number locally, checks
        /// expiry outside capX, and draws a reference number. Returns false when the card is
        /// expired or no reference number is available; _errMessage is set only in the expiry case.
        /// </summary>
        public bool fillData(cardData cdata, errMessage _errMessage, string sResultado)
        {
            bool result = true;
            // Clearing first means fields that this read does not set keep their cleared values
            // instead of the previous card's.
            cdata.clear();

            // Modes "7" and "5" carry chip data (createTicketPairs names them EMV_CHIP and
            // CONTACTLESS): cryptogram, AID, application label and preferred name.
            if ((pinpad.getinput(sResultado).Equals("7")) || (pinpad.getinput(sResultado).Equals("5")))
            {
                cdata.sARQC = pinpad.getArqc(sResultado);
                cdata.sAID = pinpad.getAID(sResultado);

                cdata.isEMVRead = pinpad.getinput(sResultado);

                cdata.alabel = pinpad.getAppLabel();
                cdata.aprnam = pinpad.getPreNAME();
                    
            }
            else
            {
                // Other modes take the last three characters of the raw result as the CVC; a
                // result shorter than three characters makes Substring throw.
                cdata.isEMVRead = pinpad.getinput(sResultado);
                cdata.cvc = sResultado.Substring(sResultado.Length - 3, 3);
            }
            // Only mode "5" carries the FII value.
            if ((pinpad.getinput(sResultado).Equals("5")))
            {
                cdata.sFII = pinpad.getFII();
            }
            cdata.sCardNumber = pinpad.getCardNumber(sResultado);
            isAmex.flag = false;
            // A number starting with "3" sets the global isAmex flag; it is reset just before so a
            // previous card does not carry over.
            if (cdata.sCardNumber.Substring(0, 1) == "3")
            {
                isAmex.flag = true;
            }
            cdata.sCardMasked = maskingCard(cdata.sCardNumber);
            cdata.sCardholderN = pinpad.getName(sResultado);
            cdata.sCardExpDate = pinpad.getExpDate(sResultado);
            // sCardExpDate is YYMM; the display form swaps it to MM/YY, e.g. "2907" → "07/29".
            cdata.sCardExpDateFormat = cdata.sCardExpDate.Substring(2) + "/" + cdata.sCardExpDate.Substring(0, 2);
            
            cdata.token_ez = pinpad.getToken(sResultado , " EZ");
            // In capX mode the card travels as the token from gettramax; clear tracks are taken
            // only outside capX, where the whole raw result is the token.
            if (pinpadStatus.capX)
            {
                cdata.token = pinpad.gettramax(sResultado);
                
            }
            else
            {
                cdata.token = sResultado;
                cdata.sTrackII = pinpad.getTrackii(sResultado);
                cdata.sTrackI = pinpad.getTracki(sResultado);
                // Track II is cut at its first space, dropping anything the pinpad appended after
                // it.
                if (cdata.sTrackII.Contains(" "))
                {
                    cdata.sTrackII = cdata.sTrackII.Substring(0, cdata.sTrackII.IndexOf(" "));
                }
            }

            // Keeps the part of track II after the separator "D" or, failing that, "="; with
            // neither present IndexOf gives -1 and the whole track is kept.
            if (cdata.sTrackII.IndexOf("D") >= 0)
            {
                cdata.sExtractTrack = cdata.sTrackII.Substring(cdata.sTrackII.IndexOf("D") + 1, cdata.sTrackII.Length - (cdata.sTrackII.IndexOf("D") + 1));
            }
            else
            {
                cdata.sExtractTrack = cdata.sTrackII.Substring(cdata.sTrackII.IndexOf("=") + 1, cdata.sTrackII.Length - (cdata.sTrackII.IndexOf("=") + 1));
            }

            // Local encodings of the track tail and the card number, built with random filler on
            // each call.
            cdata.sTrackIIEnc = encLocaleTrack(cdata.sExtractTrack, cdata.sExtractTrack.Length);
            cdata.sCardNumberEnc = encLocalePAN(cdata.sCardNumber);

            // The expiry check runs only outside capX; an expired card closes the pinpad and fails
            // the read.
            if (!pinpadStatus.capX)
            {
                if (bCardExpired(cdata.sCardExpDate))
                {
                    if (pinpadAbierto.flag)
                    {
                        cierraComPinpad(_errMessage);
                    }
                    _errMessage.sError = "La tarjeta esta expirada, no es posible continuar con la transación";
                    _errMessage.iError = -2;
                    result = false;
                }
            }

            // getConsecutivo runs even after an expiry failure, so each read advances the stored
            // counter; an empty value (counter off) fails the read.
            cdata.sConsecutivo = getConsecutivo();
            if (cdata.sConsecutivo.Equals("")) {
                result = false;
            }

            cdata.firmaElectronica = pinpad.getFE(sResultado);

            return result;
        }
        /// <summary>
        /// Completes the outgoing message from card data and shared state just before
        /// trnGeneraMensaje. Fields the caller already set, such as card number, input mode, CVC,
        /// trace and capx, are kept; the rest come from cdata, session, userSession, settings and
        /// termConfiguration.
        /// </summary>
        public void fillTrnMV(transacciones transaccion, trnMessageValues trnMV, cardData cdata )
        {
            // Version text is application, pinpad driver and GPAY versions joined by commas.
            trnMV.trn_a_version = terminalInfo.version + "," + Pinpad.Pinpad.version() + "," + GPAY.version();
            // For every kind but a return, the cardholder name always comes from cdata; for a
            // return it is copied only together with a card number taken from cdata.
            if (!(transaccion == transacciones.MerchandiseReturn))
            {
                if (trnMV.trn_card_number == "")
                {
                    trnMV.trn_card_number = cdata.sCardNumber;
                }
                trnMV.trn_name = cdata.sCardholderN;
            }
            else
            {
                if (trnMV.trn_card_number == "")
                {
                    trnMV.trn_card_number = cdata.sCardNumber;
                    trnMV.trn_name = cdata.sCardholderN;
                }
            }
            // An empty input mode is taken from the card read, except for cancellations and key
            // initialisation, which keep it empty.
            if (trnMV.trn_input_mode == "" || trnMV.trn_input_mode == null)
            {
                if (!(transaccion == transacciones.cancelation) && !(transaccion == transacciones.keyInit))
                {
                    trnMV.trn_input_mode = cdata.isEMVRead;
                }
            }
            
            trnMV.trn_label = cdata.alabel;
            trnMV.trn_aprnam = cdata.aprnam;
            // The electronic-signature flag is sent only for chip and contactless reads.
            if (trnMV.trn_input_mode == "7" || trnMV.trn_input_mode == "5") {
                trnMV.trn_fe = cdata.firmaElectronica ? "1" : "0";
            }
            if (!pinpadStatus.capX)
            {
                trnMV.trn_trackii = cdata.sTrackII;
                trnMV.trn_tracki = cdata.sTrackI;
                // Outside capX, a CVC already on trnMV (typed entry) is kept unless flag_cvc is
                // null; flag_cvc is then recomputed from whether a CVC is present, e.g. "" → "0".
                if (trnMV.trn_cvc == string.Empty || trnMV.flag_cvc == null)
                {
                    trnMV.trn_cvc = cdata.cvc == null?"":cdata.cvc;
                }
                trnMV.flag_cvc = trnMV.trn_cvc == "" ? "0" : "1";
                // Typed entries (mode "2") keep the expiry that came from the request.
                if (trnMV.trn_input_mode != "2")
                {
                    trnMV.trn_exp_date = cdata.sCardExpDate;
                }

            }
            else
            {
                // In capX mode clear tracks are never sent, and the CVC, its flag and the expiry
                // are blanked except for typed entries.
                trnMV.trn_trackii = "";
                trnMV.trn_tracki = "";
                if (trnMV.trn_input_mode != "2")
                {
                    trnMV.trn_cvc = "";
                    trnMV.flag_cvc = "";
                    trnMV.trn_exp_date = "";
                }
            }
            
            // Returns send no expiry date, whatever was set above.
            if (transaccion == transacciones.MerchandiseReturn)
            {
                trnMV.trn_exp_date = string.Empty;
            }
            trnMV.trn_emv_cryptogram = cdata.sARQC;
            // reverseControl keeps the session id its caller placed on the message.
            if (transaccion != transacciones.reverseControl) {
                trnMV.trn_sess_id  = session.ID.ToString();
             }
            trnMV.trn_grace_numbers  = "0";
            // The reference number drawn by fillData becomes the trace unless the caller set one.
            if (trnMV.trn_internal_trace == null | trnMV.trn_internal_trace == "")
            {
                trnMV.trn_internal_trace = cdata.sConsecutivo;
            }
            
            
            trnMV.trn_emv_icc = cdata.token;
            trnMV.mer_legend8 = termConfiguration.mer_legend8;
            // If the trace is still empty, as when no card was read, a fresh number is drawn from
            // getConsecutivo.
            if (trnMV.trn_internal_trace == "")
            {
                trnMV.trn_internal_trace = getConsecutivo();
            }
            // The unique key is the configured terminal id followed by the trace, e.g. "T01" and
            // "000127" → "T01000127".
            trnMV.trn_ukey = settings.terID + trnMV.trn_internal_trace;
            // An empty capx flag follows the current pinpadStatus; pinpadReadCard sets "0"
            // beforehand for typed card numbers, and that value is kept.
            if (trnMV.trn_capx == "" || trnMV.trn_capx == null)
            {
                if (pinpadStatus.capX)
                {
                    trnMV.trn_capx = "1";
                }
                else
                {
                    trnMV.trn_capx = "0";
                }
            }

            // trn_ses_id is the login session from userSession, distinct from trn_sess_id, which
            // belongs to manageSession.
            trnMV.trn_ses_id = userSession.ID;
        }
        /// <summary>
        /// Obtienen la lista de campos a Traves de reflection con base en la propiedad trnData
        /// </summary>
        public trnResponseValues trnGetResponseValues(transacciones transaccion, GPAY ctx)
        {
            // For a reprint, the reply's own type and subtype are mapped to the original
            // transaction so the field set of that transaction is read; when no mapping exists the
            // reply is marked with code 453 if the host sent 453, and with "0" and a
            // cannot-reprint message otherwise.
            uSettings.LogEvent("Iniciando obtención de valores de respuesta para la transacción: " + transaccion.ToString(), EventLogEntryType.Information);
            string sResult = string.Empty;
            trnResponseValues result = new trnResponseValues();
            trnResponse myResponse = new trnResponse();
            // Kept so a reprint can be recognised again after transaccion is replaced by the
            // original kind.
            transacciones transaccionTmp = transaccion;
            
            if (transaccion == transacciones.rePrint)
            {
                string sTypeID = ctx.GetString("trn_type_id");
                string sSubTypeId = ctx.GetString("trn_subtype_id");
                string respCode = ctx.GetString("trn_internal_respcode");
                transaccion = getResponseTransaccion(sTypeID, sSubTypeId);

                result.trnValues.trn_token_4 = ctx.GetString("trn_token_4");

                if (transaccion == transacciones.rePrint)
                { 
                    if (respCode == "453")
                    {
                        result.trnValues.trn_internal_respcode = "453";
                        result.trnValues.trn_msg_host = "Sesión expirada.";
                    }
                    else
                    {
                        result.trnValues.trn_internal_respcode = "0";
                        result.trnValues.trn_msg_host = "La operación a la que se hace referencia no se puede reimprimir.";
                    }
                }


                
            }

            // The account field is read for every transaction, whatever the response definition
            // lists.
            result.trnValues.trn_aco_id = ctx.GetString("trn_aco_id");

            // defineRespuesta gives one flag set per group; each set flag's name is both the GPAY
            // field read and the key written into the matching result table.
            myResponse = clsDefineMensajes.defineRespuesta(transaccion);

            foreach (trnResponse.respuestaComercio value in Enum.GetValues(typeof(trnResponse.respuestaComercio)))
            {
                if (myResponse.comercio.HasFlag(value))
                {
                    result.merValues[value.ToString()] = ctx.GetString(value.ToString());
                    sResult = sResult + value.ToString() + "=" + ctx.GetString(value.ToString()) + "|";
                }
            }

            foreach (trnResponse.respuestaOp value in Enum.GetValues(typeof(trnResponse.respuestaOp)))
            {
                if (myResponse.op.HasFlag(value))
                {
                    result.opValues[value.ToString()] = ctx.GetString(value.ToString());
                    sResult = sResult + value.ToString() + "="+ ctx.GetString(value.ToString()) + "|";
                }
            }

            foreach (trnResponse.respuestaTerminal value in Enum.GetValues(typeof(trnResponse.respuestaTerminal)))
            {
                if (myResponse.terminal.HasFlag(value))
                {
                    result.terValues[value.ToString()] = ctx.GetString(value.ToString());
                    sResult = sResult + value.ToString() + "=" + ctx.GetString(value.ToString()) + "|";
                }
            }

            foreach (trnResponse.respuestaTRN value in Enum.GetValues(typeof(trnResponse.respuestaTRN)))
            {
                if (myResponse.trn.HasFlag(value))
                {
                    result.trnValues[value.ToString()] = ctx.GetString(value.ToString());
                    sResult = sResult + value.ToString() + "=" + ctx.GetString(value.ToString()) + "|";
                }
            }

            foreach (trnResponse.respuestaTRN2 value in Enum.GetValues(typeof(trnResponse.respuestaTRN2)))
            {
                if (myResponse.trn2.HasFlag(value))
                {
                    result.trnValues[value.ToString()] = ctx.GetString(value.ToString());
                    sResult = sResult + value.ToString() + "=" + ctx.GetString(value.ToString()) + "|";
                }
            }

            foreach (trnResponse.respuestaUser value in Enum.GetValues(typeof(trnResponse.respuestaUser)))
            {
                if (myResponse.user.HasFlag(value))
                {
                    result.usrValues[value.ToString()] = ctx.GetString(value.ToString());
                    sResult = sResult + value.ToString() + "=" + ctx.GetString(value.ToString()) + "|";
                }
            }

            foreach (trnResponse.respuestaBAT value in Enum.GetValues(typeof(trnResponse.respuestaBAT)))
            {
                if (myResponse.bat.HasFlag(value))
                {
                    result.batValues[value.ToString()] = ctx.GetString(value.ToString());
                    sResult = sResult + value.ToString() + "=" + ctx.GetString(value.ToString()) + "|";
                }
            }
            foreach (trnResponse.respuestaKey value in Enum.GetValues(typeof(trnResponse.respuestaKey)))
            {
                if (myResponse.key.HasFlag(value))
                {
                    result.keyValues[value.ToString()] = ctx.GetString(value.ToString());
                    sResult = sResult + value.ToString() + "=" + ctx.GetString(value.ToString()) + "|";
                }
            }
            foreach (trnResponse.respuestaData value in Enum.GetValues(typeof(trnResponse.respuestaData)))
            {
                if (myResponse.data.HasFlag(value))
                {
                    result.dataValues[value.ToString()] = ctx.GetString(value.ToString());
                    sResult = sResult + value.ToString() + "=" + ctx.GetString(value.ToString()) + "|";
                }
            }
            // Check-outs also list their reauthorisations: each entry becomes "date  auth
            // amount|", e.g. a count of 2 gives two segments, each ending in "|", which the xxrea
            // row prints as separate lines.
            if (transaccion == transacciones.checkOut || transaccion == transacciones.checkOutExpress)
            {
                Utility util = new Utility();
                int postCheckoutCount = 0;
                string postCheckoutLen = ctx.GetString("trn_checkout_count");
                string postCheckout = String.Empty;
                // A missing or non-numeric count leaves the list empty rather than failing.
                if (postCheckoutLen != "" && postCheckoutLen != null && int.TryParse(postCheckoutLen, out postCheckoutCount))
                {
                    for (int j = 1; j <= postCheckoutCount; j++)
                    {
                        postCheckout += ctx.GetString("trn_chekout_date_" + j.ToString()) + "  " +
                            ctx.GetString("trn_chekout_auth_code_" + j.ToString()) + "    " +
                            ctx.GetString("trn_chekout_amount_" + j.ToString()) + "|";
                    }
                }

                result.trnValues.trn_reauths = postCheckout;
            }
            if (transaccionTmp == transacciones.rePrint)
            {
                transaccion = transacciones.rePrint;
            }
            return result;

        }
        /// <summary>
        /// Recibe como parámetros un tipo de transacción, la lista global de campos, y a través de reflection genera el mensaje a Enviar
        /// </summary>
        /// <param name="transaccion"></param>
        /// <param name="campos"></param>
        public void trnGeneraMensaje(transacciones transaccion, trnMessageValues.camposTRN campos, trnMessageValues trnMV , GPAY ctx)
        {
            string sCampo = "";
            string sValor = "";


            string sResult = string.Empty;


            // ClearFields empties the context first, so fields from an earlier message on the same
            // GPAY, such as the session-open message from manageSession, are not sent again.
            ctx.ClearFields();
            uSettings.LogEvent("Generando mensaje TRN para la transacción: " + transaccion.ToString(), EventLogEntryType.Information);
            foreach (trnMessageValues.camposTRN value in Enum.GetValues(typeof(trnMessageValues.camposTRN)))
            {
                if (campos.HasFlag(value))
                {
                    for (int i = 0; i < trnMessageValues.trnKeys.GetLength(0); i++)
                    {
                        if (trnMessageValues.trnKeys[i, 0] == value.ToString())
                        {
                            sCampo = trnMessageValues.trnKeys[i,1];
                            // The two password fields take their values from usr_pss and usr_pss2
                            // instead of the row's own name.
                            if (sCampo != "usr_password" && sCampo != "usr_password2")
                            {
                                sValor = trnMV[trnMessageValues.trnKeys[i, 0]] == null ? "" : trnMV[trnMessageValues.trnKeys[i, 0]].ToString();
                            }
                            else
                            {
                                if (sCampo == "usr_password")
                                {
                                    sValor = trnMV["usr_pss"] == null ? "" : trnMV["usr_pss"] .ToString();
                                }
                                else
                                {
                                    sValor = trnMV["usr_pss2"] == null ? "" : trnMV["usr_pss2"].ToString();
                                }
                               
                            }
                            // Rows the filter rejects are not written to the context.
                            if (bConditionalFieldFilter(sCampo,sValor)) 
                            {
                                switch (trnMessageValues.trnKeys[i, 2].ToUpper())
                                {
                                    case "S":
                                        
                                        ctx.SetString(sCampo, sValor);
                                        break;
                                    case "I":
                                        // An empty currency goes out as 484; any other empty
                                        // integer field makes Convert.ToInt32 throw
                                        // FormatException, which reaches the caller's exception
                                        // handling.
                                        if (sCampo.Equals("trn_cur_id1") && sValor == null  ||
                                            sCampo.Equals("trn_cur_id1") && sValor.Length == 0)
                                        {
                                            ctx.SetInteger(sCampo, Convert.ToInt32("484"));
                                        }
                                        else { 
                                                ctx.SetInteger(sCampo, Convert.ToInt32(sValor));
                                        }
                                        
                                        break;
                                    case "F":
                                        if (sValor == "")
                                        {
                                            sValor = "0.0";
                                        }
                                        ctx.SetFloat(sCampo, Convert.ToDouble(sValor));




                                        break;
                                }
                                sResult = sResult + sCampo + "=" + sValor + "|";
                            }
                        }

                    }
                }
            }

        }
        /// <summary>
        /// Decides whether a field is sent. Only trn_tip_amount is conditional: zero or negative
        /// tips are left out, e.g. "0" is skipped and "15.00" is sent. pinpadReadCard replaces an
        /// empty tip with "0" before this runs, because Convert.ToDecimal("") throws.
        /// </summary>
        public bool bConditionalFieldFilter(String campo, String valor) {
            bool result = true;
            switch (campo) {
                case "trn_tip_amount":
                    if (Convert.ToDecimal(valor) <= 0) {
                        result = false;
                    } else {
                        result = true;
                    }
                break;
                default:
                    //Campo No condicionado
                    result = true;
                    break;
            }
            return result;
        }
        /// <summary>
        /// Closes the pinpad exchange by sending Respuesta with code "2" and no tokens, using a new
        /// Pinpad.Pinpad object rather than the pinpad field. pinpadAbierto.flag is cleared even
        /// when the call fails; the exception text then replaces _errMessage.sError.
        /// </summary>
        public void cierraComPinpad(errMessage _errMessage)
        {
            try
            {
                uSettings.LogEvent("Iniciando cierre de comunicación con el pinpad.", EventLogEntryType.Information);
                // 90000 is the wait in milliseconds passed to the pinpad, the same long timeout
                // interpretaRespuesta uses for chip reads.
                new Pinpad.Pinpad().Respuesta(settings.settingippinpad, "2", "", "", 90000);
                pinpadAbierto.flag = false;
                uSettings.LogEvent("Comunicación con el pinpad cerrada correctamente.", EventLogEntryType.Information);
            }
            catch (Exception ex)
            {
                pinpadAbierto.flag = false;
                _errMessage.sError = ex.Message;
                _errMessage.iError = -2;
                uSettings.LogEvent("No se pudo completar el cierre de la comunicación con el pinpad.", EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// Same close through a caller-supplied instance, without log entries.
        /// </summary>
        public void cierraComPinpad(errMessage _errMessage, Pinpad.Pinpad pinpad)
        {
            try
            {
                pinpad.Respuesta(settings.settingippinpad, "2", "", "", 90000);
                pinpadAbierto.flag = false;

            }
            catch (Exception ex)
            {
                pinpadAbierto.flag = false;
                _errMessage.sError = ex.Message;
                _errMessage.iError = -2;
                
            }
        }
        /// <summary>
        /// Returns "00" for every transaction; pinpadReadCard switches it to "09" when a cashback
        /// amount is present.
        /// </summary>
        public string pinpadTipoperacion(transacciones transaccion) {
            string operacion = string.Empty;
            if (transaccion == transacciones.venta)
            {
                operacion = "00";
            }
            else
            {
                operacion = "00";
            }
            return operacion;
        }
        /// <summary>
        /// Runs one transaction end to end: reads the card when the type needs one, checks credit
        /// type and manual-entry rights, opens a session if needed, fills and sends the message,
        /// interprets the reply (which also answers the pinpad), then commits or rolls back the
        /// session. Login, key, session and debit-check helpers call it with kinds that skip
        /// reading and sessions. Returns false with _errMessage and
        /// trnMV.trn_internal_respcode/trn_msg_host set on refusal; exceptions from nested helpers
        /// propagate.
        /// </summary>
        public bool pinpadReadCard(trnRequestValues requestValues , transacciones transaccion, trnMessageValues.camposTRN campos, trnMessageValues trnMV, GPAY ctx, errMessage _errMessage, cardData cdata)
        {
            bool sResult = true;
            string sResultado = string.Empty;
            int iMeses = 0;
            // Only the serial driver is told whether the device is Ingenico; the first transaction
            // caches pinpadStatus.isIngenico in pinpadIngenico.ingenico and later ones reuse that
            // value.
            if (SelectedPinpad.ToString().Equals("Serial"))
            {
            if (pinpadIngenico.ingenico.IsNullOrEmpty()) {
                    pinpadIngenico.ingenico = pinpadStatus.isIngenico;
                    string ingenicoEnTrans = pinpadIngenico.ingenico;
                    pinpad.setIngenico(ingenicoEnTrans);
                }
            else
                {
                    string ingenicoEnTrans = pinpadIngenico.ingenico;
                    pinpad.setIngenico(ingenicoEnTrans);
                }
            }
            if (necesitaLectura(transaccion))
            {
                // A card number already on trnMV, from typed entry or a helper such as isCredit,
                // skips the pinpad read.
                if (trnMV.trn_card_number.IsNullOrEmpty())
                {
                    // Marked open before reading so the error paths and interpretaRespuesta know
                    // the pinpad is waiting for a reply.
                    pinpadAbierto.flag = true;
                    string pinpadOper = pinpadTipoperacion(transaccion);
                    // Operation "09" is used whenever a cashback other than "" or "0.00" is
                    // present.
                    if (pinpadOper.Equals("00") && !trnMV.trn_cashback_amount.Equals("0.00") && !trnMV.trn_cashback_amount.Equals(""))
                    {
                        pinpadOper = "09";
                    }


                    uSettings.LogEvent("Iniciando lectura de tarjeta.", EventLogEntryType.Information);
                    // The pinpad is shown amount plus tip, e.g. "100.50" and "10" → "110.50"; the
                    // cashback goes to the pinpad only when the cashback setting is "1", otherwise
                    // "0".
                    if (settings.cashback == "1")
                    {
                        sResultado = pinpad.LeerTarjeta(settings.settingippinpad, (trnMV.trn_amount.ToValidatedDecimal() + trnMV.trn_tip_amount.ToValidatedDecimal()).ToString("0.00"), trnMV.trn_cashback_amount, trnMV.trn_cur_id1, pinpadOper);
                    }
                    else
                    {
                        sResultado = pinpad.LeerTarjeta(settings.settingippinpad, (trnMV.trn_amount.ToValidatedDecimal() + trnMV.trn_tip_amount.ToValidatedDecimal()).ToString("0.00"), "0", trnMV.trn_cur_id1, pinpadOper);
                    }

                    // Results of two characters or fewer are pinpad status codes, not card data.
                    if (sResultado.Length <= 2)
                    {
                        uSettings.LogEvent("Codigo de respuesta del pinpad: " + sResultado, EventLogEntryType.Information);
                        switch (sResultado)
                        {
                            // 40 only clears the open flag without sending a close, unlike the
                            // other codes.
                            case "40":
                                
                                _errMessage.sError = sResultado + " : Error comunicando con el pinpad, por favor reintente.";
                            
                                pinpadAbierto.flag = false;
                                
                                break;
                            // Codes 41, 11 and 79 always send a close; 16, 17, 26 and unlisted
                            // codes close only while the pinpad is still marked open.
                            case "41":
                                _errMessage.sError = sResultado + " : Error de comunicación con el pinpad, por favor reintente.";
                                cierraComPinpad(_errMessage);
                                break;
                            case "11":
                                _errMessage.sError = sResultado + " : Error de comunicación con el pinpad, por favor reintente.";
                                cierraComPinpad(_errMessage);
                                break;
                            case "79":
                                _errMessage.sError = sResultado + " : Error de comunicación con el pinpad, por favor reintente.";
                                cierraComPinpad(_errMessage);
                                break;
                            case "16":
                                _errMessage.sError = sResultado + " : Operación cancelada.";
                                if (pinpadAbierto.flag)
                                {
                                    cierraComPinpad(_errMessage);
                                }
                                break;
                            case "17":
                                _errMessage.sError = sResultado + " : No se pudo realizar la lectura.";
                                if (pinpadAbierto.flag)
                                {
                                    cierraComPinpad(_errMessage);
                                }
                                break;
                            case "26":
                                _errMessage.sError = sResultado + " : La tarjeta no se puede procesar. Solicitar otro medio de pago";
                                if (pinpadAbierto.flag)
                                {
                                    cierraComPinpad(_errMessage);
                                }
                                break;
                            // Unlisted codes take their text from pinpadErrors and also become the
                            // numeric error code; a non-numeric code makes Convert.ToInt32 throw.
                            default:
                                string sError = pinpadErrors.getError(sResultado);
                                _errMessage.iError = Convert.ToInt32(sResultado);
                                _errMessage.sError = sError;
                                if (pinpadAbierto.flag)
                                {
                                    cierraComPinpad(_errMessage);
                                }
                                break;
                        }

                        // The status is copied into trnMV so the caller's response string carries
                        // it.
                        trnMV.trn_internal_respcode = sResultado;
                        trnMV.trn_msg_host = _errMessage.sError;


                        return false;
                    }

                    

                    uSettings.LogEvent("Lectura de tarjeta realizada exitosamente.", EventLogEntryType.Information);

                    // In capX mode the cipher counter is written into the EZ token, and the raw
                    // result is updated to match before it is parsed.
                    if (pinpadStatus.capX)
                    {
                        string tokenEz = pinpad.getToken(sResultado, " EZ");
                        string constmp = capXCheckConsecutivo(tokenEz);
                        if (tokenEz != constmp)
                        {
                            sResultado = sResultado.Replace(tokenEz, constmp);
                        }
                    }

                    uSettings.LogEvent("Iniciando procesamiento de datos de la tarjeta.", EventLogEntryType.Information);
                    // A false result here means an expired card or no reference number; either way
                    // no message is sent.
                    sResult = fillData(cdata, _errMessage, sResultado);
                    if (!sResult)
                    {
                        uSettings.LogEvent("No se pudo procesar los datos de la tarjeta: " + _errMessage.sError, EventLogEntryType.Information);
                        return false;
                    }
                    uSettings.LogEvent("Datos de la tarjeta procesados correctamente.", EventLogEntryType.Information);
                    // Check-ins accept only credit cards; isCredit runs its own debitCheck
                    // exchange with the number just read.
                    if (transaccion == transacciones.checkIn || transaccion == transacciones.checkinOffline)
                    {
                        uSettings.LogEvent("Verificando que la tarjeta utilizada sea de crédito.", EventLogEntryType.Information);
                        if (!isCredit(requestValues, cdata.sCardNumber))
                        {
                            uSettings.LogEvent("La tarjeta utilizada no es de crédito. Operación no permitida.", EventLogEntryType.Information);
                            trnMV.trn_internal_respcode = "-3";
                            _errMessage.sError = "No es posible hacer check in con una tarjeta de débito.";
                            _errMessage.iError = -3;
                            trnMV.trn_msg_host = _errMessage.sError;
                            // The card read left the pinpad open: close it as the other refusals after a read do,
                            // else the open flag stays set and the next login fails.
                            if (pinpadAbierto.flag)
                            {
                                cierraComPinpad(_errMessage);
                            }
                            return false;

                        }
                        else
                        {
                            uSettings.LogEvent("La tarjeta utilizada es de crédito. Verificación exitosa.", EventLogEntryType.Information);
                        }
                    }


                }
                else
                {
                    // Typed card numbers are sent as non-capX; fillTrnMV keeps this because it
                    // fills trn_capx only when empty.
                    trnMV.trn_capx = "0";
                    if (transaccion == transacciones.checkIn || transaccion == transacciones.checkinOffline)
                    {
                        uSettings.LogEvent("Verificando que la tarjeta utilizada sea de crédito.", EventLogEntryType.Information);
                        // The typed path also records the card type in cdata, which the ticket
                        // prints as DEBITO or CREDITO.
                        cdata.cardType = isCredit(requestValues, trnMV.trn_card_number) ? cardData.eCardType.credito : cardData.eCardType.debito;
                        if (cdata.cardType == cardData.eCardType.debito)
                        {
                            uSettings.LogEvent("La tarjeta utilizada no es de crédito. Operación no permitida.", EventLogEntryType.Information);
                            trnMV.trn_internal_respcode = "-3";
                            _errMessage.sError = "No es posible hacer check in con una tarjeta de débito.";
                            _errMessage.iError = -3;
                            trnMV.trn_msg_host = _errMessage.sError;
                            return false;

                        }
                        else
                        {
                            uSettings.LogEvent("La tarjeta utilizada es de crédito. Verificación exitosa.", EventLogEntryType.Information);
                        }
                    }
                }
            }
            // A supplied card number replaces the read data for display; name and formatted expiry
            // are blanked because none were read.
            if (trnMV.trn_card_number != string.Empty && trnMV.trn_card_number != null)
            {
                cdata.sCardMasked = maskingCard(trnMV.trn_card_number);
                cdata.sCardNumber = trnMV.trn_card_number;
                cdata.sCardholderN = string.Empty;
                cdata.sCardExpDateFormat = string.Empty;

            }
            // "1" or "" means no installments (0); any other value is parsed, e.g. "6" → 6. It is
            // only passed to showCard.
            iMeses = Convert.ToInt32(trnMV.trn_qty_pay == "1" | trnMV.trn_qty_pay == "" ? "0" : trnMV.trn_qty_pay);
            // An empty tip becomes "0" so bConditionalFieldFilter can parse it when the message is
            // built.
            trnMV.trn_tip_amount = trnMV.trn_tip_amount == "" | trnMV.trn_tip_amount == null ? "0" : trnMV.trn_tip_amount;

            if (necesitaLectura(transaccion))
            {
                sResult = showCard(cdata, trnMV, iMeses, _errMessage, transaccion);
                if (!sResult)
                {
                    return false;
                }

                // A card the pinpad reports as typed (isEMVRead "2") is refused for profiles
                // without manual capture, and the pinpad is closed.
                if (necesitaLectura(transaccion) && (cdata.isEMVRead == "2") && !tieneCapManualEnPinpad())
                {
                    trnMV.trn_internal_respcode = "No tiene asignados privilegios para realizar captura manual.";
                    _errMessage.sError = "No tiene asignados privilegios para realizar captura manual.";
                    _errMessage.iError = -3;
                    trnMV.trn_msg_host = _errMessage.sError;

                    if (pinpadAbierto.flag)
                    {
                        cierraComPinpad(_errMessage);
                    }

                    return false;
                }
            }
            // Opening a session throws ArgumentException on failure, which ends this call before
            // the message is built.
            if (necesitaSesion(transaccion)) {
                manageSession(requestValues, sessionOperation.open, ctx, trnMV);
            }
            // fillTrnMV must run after the session open, because it copies the new session.ID into
            // the message.
            fillTrnMV(transaccion, trnMV, cdata);
            trnGeneraMensaje(transaccion, campos, trnMV, ctx);

            
            // A failed send sets the communication text but the flow continues, so the reply
            // (possibly empty) is still read and interpreted, which may overwrite the text.
            sResult = authorize(transaccion, _errMessage, true, ctx);
            if (!sResult) {
                _errMessage.iTipo = 2;
                _errMessage.sError = "No se pudo establecer comunicación, por favor reintente.";
            }


            trnResponseValues responseValues = trnGetResponseValues(transaccion,ctx);

            // The login reply's mer_version_ becomes userMenu.version, which setCtxConn copies
            // into multi_version of later messages.
            if (transaccion == transacciones.login)
            {
                if(responseValues != null)
                    userMenu.version = responseValues.merValues.mer_version_;
            }

            sResult = interpretaRespuesta(transaccion, responseValues, _errMessage , trnMV);


            // Commit when a reply arrived and the transaction stands, or when it was declined by
            // the host rather than by the pinpad; e.g. a host decline with code 05 still commits
            // the session.
            if (((sResult && respuestaRecibida.flag) ||
                (!rejectedByPinpad.flag && respuestaRecibida.flag && !sResult)) && necesitaSesion(transaccion))
            {
                manageSession(requestValues, sessionOperation.commit, ctx, trnMV);
            }

            // Roll back when the pinpad refused an approved transaction or no reply arrived;
            // session-control messages themselves are never rolled back here.
            if (((!sResult && rejectedByPinpad.flag) || !respuestaRecibida.flag ) && !(transaccion == transacciones.sessionControl) && necesitaSesion(transaccion))
            {
                manageSession(requestValues, sessionOperation.rollback, ctx, trnMV);
            }
            return sResult;
        
        
        
        }


        /// <summary>
        /// Chooses the driver from settings.settingpinpad: "Serial" or any unknown value →
        /// Pinpad.Pinpad, "PCL" → PclPinpad, "PLC WIFI" → PclPinpad bound to
        /// settings.settingippinpad. Sets SelectedPinpad and the pinpad field and returns the
        /// driver.
        /// </summary>
        public PinpadCommonData.IPinpad CrearPinpad()
        {
            if (settings.settingpinpad.Equals("Serial"))
            {
                SelectedPinpad = Pinpads.Serial;
                
            }
            else if (settings.settingpinpad.Equals("PCL"))
            {
                SelectedPinpad = Pinpads.PCL;
                
            }
            else if (settings.settingpinpad.Equals("PLC WIFI"))
            {
                SelectedPinpad = Pinpads.PLCWIFI;
            }
            else {
                SelectedPinpad = Pinpads.Serial;
               
            }

            switch (SelectedPinpad)
            {
                case Pinpads.Serial:
                    pinpad = new Pinpad.Pinpad();
                    break;
                case Pinpads.PCL:
                    pinpad = new IngenicoPCLPinPad.Pinpad.PclPinpad();
                    break;
                case Pinpads.PLCWIFI:
                    pinpad = new IngenicoPCLPinPad.Pinpad.PclPinpad(settings.settingippinpad);
                    break;
            }
            return pinpad;
        }


        /// <summary>
        /// Sends the message that trnGeneraMensaje put on ctx and waits for the reply. Opens the
        /// connection if needed; Execute returning 0 means success. The result also goes into
        /// respuestaRecibida.flag, which pinpadReadCard uses to choose commit or rollback. The
        /// exception path closes the pinpad for card-reading kinds and reports the exception text,
        /// leaving respuestaRecibida.flag as it was.
        /// </summary>
        public bool authorize(transacciones transaccion, errMessage _errMessage, bool isChip, GPAY ctx)
        {
            bool result = true;
            try
            {
                uSettings.LogEvent("Iniciando proceso de autorización para la transacción: " + transaccion.ToString(), EventLogEntryType.Information);
                if (!ctx.isConnected()) {
                    ctx.TCP_Open();
                }
                if (ctx.Execute() ==0)
                {
                    result= true ;
                }
                else
                {
                    result = false;
                }
                
                // The context's TipOperation text is kept for returnCadena, which parses type and
                // subtype out of it.
                TipOperation = ctx.TipOperation;

                respuestaRecibida.flag = result;
            }
            catch (Exception ex)
            {
                if (necesitaLectura(transaccion))
                {
                    if (pinpadAbierto.flag)
                    {
                        cierraComPinpad(_errMessage);
                    }
                }

                _errMessage.sError = ex.Message;
                _errMessage.iError = -2;
                result = false;
                uSettings.LogEvent("No se pudo autorizar la transacción", EventLogEntryType.Warning);

            }
            return result;
        }
        /// <summary>
        /// Turns the host reply into the outcome. It resolves what a reprint refers to, answers the
        /// pinpad for card transactions (an approval can still become a decline there), and records
        /// the last transaction id and key-update flags. On approval it runs the follow-up for the
        /// kind: login profile, session id, key values or ticket data. On decline it builds
        /// _errMessage and copies code and text into trnMV. "-1" is this protocol's approval code;
        /// returns true when the transaction stands approved.
        /// </summary>
        public bool interpretaRespuesta(transacciones transaccion, trnResponseValues responseValues, errMessage _errMessage, trnMessageValues trnMV)
        {
            uSettings.LogEvent("Iniciando interpretación de la respuesta para la transacción: " + transaccion.ToString(), EventLogEntryType.Information);
            bool resultado = true;
            string resultPinpad = string.Empty;
            int InputTimeout = 90000;
            // Reset on each call so only this reply's pinpad decision reaches pinpadReadCard's
            // commit or rollback choice.
            rejectedByPinpad.flag = false;

            if (transaccion == transacciones.rePrint)
            {
                // A reprint reply without a response code is given "0", which takes the decline
                // path below.
                if (responseValues.trnValues.trn_internal_respcode == null)
                {
                    responseValues.trnValues.trn_internal_respcode = "0";
                }
                else
                {
                    if (responseValues.trnValues.trn_type_id != null)
                    {
                        // A reply carrying trn_token_4 is recorded as a ventaCAB original for the
                        // ticket.
                        if (responseValues.trnValues.trn_token_4 != null) {
                            ReimpOriginalTransaction.tran = transacciones.ventaCAB;
                            ReimpOriginalTransaction.isReimp = true;
                            ReimpOriginalTransaction.cabonline = true;
                            }
                        else
                        {
                            // transaccion is replaced by the original kind, so the rest of this
                            // method (pinpad reply, ticket data, decline texts) treats the reprint
                            // as that transaction.
                            transaccion = this.getResponseTransaccion(responseValues.trnValues.trn_type_id, responseValues.trnValues.trn_subtype_id);

                            ReimpOriginalTransaction.tran = transaccion;
                            ReimpOriginalTransaction.isReimp = true;
                            ReimpOriginalTransaction.cabonline = false;

                        }
                    }
                    else
                    {
                        // Without a type id the referenced operation is unknown, so the host's
                        // code and message are reported and the reprint fails.
                        _errMessage.sError = responseValues.trnValues.trn_internal_respcode + "  :  " + responseValues.trnValues.trn_msg_host;
                        _errMessage.iTipo = 2;
                        return false;
                    }
                }
            }

            // Password changes report through op fields: status "0" is turned into the approval
            // code "-1", and op_error_msg becomes the host message in every case.
            if (transaccion == transacciones.cambioPassword)
            {
                if(responseValues.opValues.op_val_status == "0")
                {
                    responseValues.trnValues.trn_internal_respcode = "-1";
                }

                responseValues.trnValues.trn_msg_host = responseValues.opValues.op_error_msg;
                
            }

            // The debit check only needs the pre type, so it returns before any pinpad reply or
            // last-id update.
            if (transaccion == transacciones.debitCheck)
            {
                trnMV.trn_pre_type = responseValues.trnValues.trn_pre_type;
                return true;
            }

            // The pinpad is answered only if a card read left it open; key initialisation and
            // session messages never answer it.
            if (pinpadAbierto.flag && !(transaccion == transacciones.keyInit) && !(transaccion == transacciones.sessionControl))
            {
                string sModo = responseValues.trnValues.trn_input_mode;
                // Modes 1, 2, 8 and 5 wait 8000 ms for the pinpad; other modes, such as chip mode
                // 7, wait up to 90000 ms.
                if (sModo.Equals("1") || sModo.Equals("2") || sModo.Equals("8") || sModo.Equals("5"))
                {
                    InputTimeout = 8000;
                }
                // Host approval: the pinpad gets code "0" plus the issuer tokens B5 and B6 (empty
                // when missing) and decides whether the card accepts.
                if (responseValues.trnValues.trn_internal_respcode == "-1")
                {
                    resultPinpad = pinpad.Respuesta(settings.settingippinpad, "0",
                        responseValues.trnValues.trn_token_B5 == null ? string.Empty : responseValues.trnValues.trn_token_B5,
                        responseValues.trnValues.trn_token_B6 == null ? string.Empty : responseValues.trnValues.trn_token_B6,
                        InputTimeout);
                    // Replies of type "0041" count as accepted by the pinpad whatever it answered.
                    if (responseValues.trnValues.trn_type_id.Equals("0041") & responseValues.trnValues.trn_internal_respcode.Equals("-1"))
                    {
                        resultPinpad = "001";
                    }
                    // "030" and "000" set and clear rejectedByRollback; other answers leave it as
                    // it was.
                    if (resultPinpad == "030")
                    {
                        rejectedByRollback.flag = true;
                    }
                    if (resultPinpad == "000")
                    {
                        rejectedByRollback.flag = false;
                    }

                    // Any pinpad answer other than "001" declines the approved transaction: the
                    // answer becomes the error code (Convert.ToInt32 throws if it is not numeric),
                    // the reply is rewritten as RECHAZADA, and rejectedByPinpad makes
                    // pinpadReadCard roll the session back.
                    if (!resultPinpad.Equals("001"))
                    {
                        resultado = false;
                        _errMessage.iTipo = 2;
                        _errMessage.iError = Convert.ToInt32(resultPinpad);

                        _errMessage.sError = resultPinpad + " : EMV rechazar tarjeta";
                        responseValues.trnValues.trn_internal_respcode = resultPinpad;
                        responseValues.trnValues.trn_msg_host = "RECHAZADA";
                        rejectedByPinpad.flag = true;


                    }
                    // A non-empty ET token is kept in tokenET for later use.
                    if (responseValues.trnValues.trn_token_ET != null & responseValues.trnValues.trn_token_ET != String.Empty)
                    {
                        tokenET.existe = true;
                        tokenET.token = responseValues.trnValues.trn_token_ET;
                    }
                    
                
                }
                else
                {
                    // Host decline: the pinpad gets code "1" with the same tokens.
                    resultPinpad = pinpad.Respuesta(settings.settingippinpad, "1",
                        responseValues.trnValues.trn_token_B5 == null ? string.Empty : responseValues.trnValues.trn_token_B5,
                        responseValues.trnValues.trn_token_B6 == null ? string.Empty : responseValues.trnValues.trn_token_B6,
                        InputTimeout);

                    if (responseValues.trnValues.trn_token_ET != null & responseValues.trnValues.trn_token_ET != string.Empty)
                    {
                        tokenET.existe = true;
                        tokenET.token = responseValues.trnValues.trn_token_ET;
                    }

                }
                // The pinpad counts as closed once it has been answered.
                pinpadAbierto.flag = false;
                
            }

            if (responseValues.trnValues.trn_internal_respcode == "-1")
            {
                // Key initialisation does not update the stored last transaction id.
                if (transaccion != transacciones.keyInit)
                {
                    setLastTrnID(responseValues.trnValues.trn_id);
                }
                //Actualizacion de llaves
                string inputValidation = responseValues.trnValues.trn_token_ER == "" | responseValues.trnValues.trn_token_ER == null ? "0" : responseValues.trnValues.trn_token_ER.Substring(10, 1);
                // The 11th character of token ER equal to "1" or "2" requests a key
                // re-initialisation, which actualizaLlaves acts on. A missing or empty token
                // counts as "0"; a token shorter than 11 characters makes Substring throw.
                if (inputValidation == "1" | inputValidation == "2")
                {
                    capXinitKeys.flag = true;
                }

                switch (transaccion)
                {
                    case transacciones.cambioTurno:
                        break;
                    // getKey results are stored in regkey for login to compare.
                    case transacciones.getKey:
                        recuperaLlave(responseValues);
                        break;
                    // Login approval loads the profile; procesaLogin can still return false for an
                    // invalid profile.
                    case transacciones.login:
                        resultado = procesaLogin(responseValues, _errMessage);
                        break;
                    // A session-open reply stores the new session id; commit and rollback store
                    // whatever the host returns until manageSession resets it to "0".
                    case transacciones.sessionControl:
                        resultado = true;
                        session.ID = responseValues.trnValues.trn_sess_id;
                        break;
                    default:

                        // Every other approved kind copies the reply into trnMV for the ticket,
                        // which also resets the cipher counter.
                        getTicketData(responseValues, trnMV);
                        break;
                }
                
            }
            else
            {
                // After a decline the request's reference trace, when present, becomes the last
                // transaction id.
                if (transaccion != transacciones.keyInit)
                {
                    if (trnMV.trn_referencia_trace != null)
                    {
                        setLastTrnID(trnMV.trn_referencia_trace);
                    }
                }
                // Copies the declined amount and host date and time into trnMV so
                // getCamposTransaccionDenegada can report them.
                if (ReimpOriginalTransaction.isReimp || transaccion != transacciones.venta || transaccion != transacciones.noShow || transaccion != transacciones.depositoAdelantado || transaccion != transacciones.MerchandiseReturn || transaccion != transacciones.adjustTip || transaccion != transacciones.cancelation || transaccion != transacciones.checkIn || transaccion != transacciones.checkOut || transaccion != transacciones.adjustCheckout || transaccion != transacciones.checkOutExpress || transaccion != transacciones.CancelCheckIn || transaccion != transacciones.reAuthorization)
                {
                    getDataDenegada(responseValues, trnMV);
                }
                // Code 453 marks the user session as expired.
                if (responseValues.trnValues.trn_internal_respcode == "453" )
                {
                    userSession.expired = true;

                }
                // Code 71 requests a key re-initialisation.
                if (responseValues.trnValues.trn_internal_respcode == "71")
                {
                    capXinitKeys.flag = true;
                }

                //Actualizacion de llaves
                string inputValidation = responseValues.trnValues.trn_token_ER == "" | responseValues.trnValues.trn_token_ER == null ? "0" : responseValues.trnValues.trn_token_ER.Substring(10, 1);
                if (inputValidation == "1" | inputValidation == "2")
                {
                    capXinitKeys.flag = true;
                }

                // The numeric form of the host code becomes the error number.
                _errMessage.iError = responseValues.trnValues.trn_internal_respcode.ToValidatedInt32();
                switch (responseValues.trnValues.trn_internal_respcode)
                {
                    // Codes 70 and 73 advance the cipher counter; 71 requests key
                    // re-initialisation instead.
                    case "70":
                        incrementaContadorCyph(false);
                        _errMessage.sError = responseValues.trnValues.trn_internal_respcode + "  : No se pudo relizar la transacción, reintente.";
                        break;
                    case "71":
                        _errMessage.sError = responseValues.trnValues.trn_internal_respcode + "  : No se pudo relizar la transacción, reintente.";
                        capXinitKeys.flag = true;
                        break;
                    case "73":
                        incrementaContadorCyph(false);
                        _errMessage.sError = responseValues.trnValues.trn_internal_respcode + "  : No se pudo relizar la transacción, reintente.";
                        break;
                    // Other codes build "code  : host message"; a null code leaves the earlier
                    // text.
                    default:
                        if (responseValues.trnValues.trn_internal_respcode != null)
                        {
                            _errMessage.sError = responseValues.trnValues.trn_internal_respcode + "  : " + responseValues.trnValues.trn_msg_host;
                        }
                        break;
                }

                // The transaction kind refines the text and always marks the result as failed.
                switch (transaccion)
                {
                    case transacciones.login:
                        // Login statuses -1 and -2 show the op error message; -2 also asks for a
                        // new password on the next step.
                        switch (responseValues.opValues.op_val_status)
                        {
                            case "-1":
                                _errMessage.sError = responseValues.opValues.op_error_msg;
                                _errMessage.iError = responseValues.trnValues.trn_internal_respcode.ToValidatedInt32();
                                break;
                            case "-2":
                                _errMessage.sError = responseValues.opValues.op_error_msg;
                                _errMessage.iError = responseValues.trnValues.trn_internal_respcode.ToValidatedInt32();
                                termConfiguration.requestNewPassword = true;
                                break;
                            default:
                                
                                _errMessage.sError = responseValues.trnValues.trn_internal_respcode + ": " + responseValues.trnValues.trn_msg_host + " " + responseValues.opValues.op_error_msg;
                                break;
                        }
                        _errMessage.iTipo = 2;
                        resultado = false;
                        break;
                    // A declined sale asks the customer to remove the card.
                    case transacciones.venta:
                        _errMessage.sError = _errMessage.sError + " Retire la tarjeta.";
                        _errMessage.iTipo = 2;

                        resultado = false;
                        break;
                    // A declined check-in keeps the text built above.
                    case transacciones.checkIn:
                        _errMessage.iTipo = 2;

                        resultado = false;
                        break;
                    default:
                        if (responseValues.trnValues.trn_internal_respcode != null)
                        {
                            _errMessage.sError = responseValues.trnValues.trn_internal_respcode + "  :  " + responseValues.trnValues.trn_msg_host;
                        }
                        _errMessage.iTipo = 2;
                        resultado = false;
                        break;
                }
                // trnMV receives the normalised numeric code and final text for the response
                // string.
                trnMV.trn_internal_respcode = _errMessage.iError.ToString();
                trnMV.trn_msg_host = _errMessage.sError;

            }
            // Key initialisation succeeds only if the pinpad accepts token EX from the reply
            // ("00"); without the token an empty update is sent and the call fails, overriding any
            // earlier approval.
            if (transaccion == transacciones.keyInit)
            {
                if (responseValues.trnValues.trn_token_EX != String.Empty & responseValues.trnValues.trn_token_EX != null)
                {

                    if (!pinpad.Actualizacion(settings.settingippinpad, responseValues.trnValues.trn_token_EX).Equals("00"))
                    {
                        resultado = false;
                    }
                    else
                    {
                        resultado = true;
                    }
                }
                else
                {
                    pinpad.Actualizacion(settings.settingippinpad, "");
                    resultado = false;
                }
            }
            return resultado;
        }
        #region Get transaction response values
        /// <summary>
        /// Keeps only amount and host date and time from a declined reply.
        /// </summary>
        private void getDataDenegada(trnResponseValues responseValues, trnMessageValues trnMV) {
            trnMV.trn_amount = responseValues.trnValues.trn_amount;
            trnMV.trn_host_date = responseValues.trnValues.trn_host_date;
            trnMV.trn_host_hour = responseValues.trnValues.trn_host_hour;
        }
        /// <summary>
        /// Copies approved-reply fields into trnMV for the ticket and the response string. It first
        /// calls incrementaContadorCyph(true), which resets the stored cipher counter to "00" after
        /// each approval.
        /// </summary>
        private void getTicketData(trnResponseValues responseValues, trnMessageValues trnMV)
        {
            incrementaContadorCyph(true);
            trnMV.trn_auth_code = responseValues.trnValues.trn_auth_code;
            trnMV.trn_internal_respcode = responseValues.trnValues.trn_internal_respcode;
            trnMV.trn_WasClosedPreviousBlock = responseValues.trnValues.trn_WasClosedPreviousBlock;
            trnMV.trn_id = responseValues.trnValues.trn_id;
            trnMV.trn_internal_ter_id = responseValues.trnValues.trn_internal_ter_id;
            trnMV.trn_external_mer_id = responseValues.trnValues.trn_external_mer_id;
            trnMV.trn_external_ter_id = responseValues.trnValues.trn_external_ter_id;
            trnMV.trn_amount = responseValues.trnValues.trn_amount;
            trnMV.trn_tip_amount = responseValues.trnValues.trn_tip_amount;
            trnMV.trn_cashback_amount = responseValues.trnValues.trn_cashback_amount;
            trnMV.trn_auth_code = responseValues.trnValues.trn_auth_code;
            // trn_card_number is replaced by the host's account id, which imprimeTicket masks for
            // display.
            trnMV.trn_card_number = responseValues.trnValues.trn_aco_id;
            trnMV.trn_pro_name = responseValues.trnValues.trn_pro_name;
            trnMV.trn_internal_bat_number = responseValues.trnValues.trn_bat_number_internal;
            trnMV.trn_input_mode = responseValues.trnValues.trn_input_mode;
            trnMV.reauths = responseValues.trnValues.trn_reauths == null ? "" : responseValues.trnValues.trn_reauths;
            trnMV.trn_qty_pay = responseValues.trnValues.trn_qty_pay;
            // trn_exp_date now holds host date and hour; imprimeTicket prints it as the ticket
            // date.
            trnMV.trn_exp_date = responseValues.trnValues.trn_host_date + " " + responseValues.trnValues.trn_host_hour;
            trnMV.trn_cur_id1 = responseValues.trnValues.trn_cur_id1;
            trnMV.trn_key = responseValues.trnValues.trn_key == null ? "" : responseValues.trnValues.trn_key;
            trnMV.trn_pro_id = responseValues.trnValues.trn_pro_id;
            trnMV.trn_pre_type = responseValues.trnValues.trn_pre_type;
            // trn_cvc now holds tokens 1–3 joined; reprints read AID, FII and signature data back
            // out of it with tkAID, tkFII and tkIsElectronicSignature.
            trnMV.trn_cvc = responseValues.trnValues.trn_token_1 + responseValues.trnValues.trn_token_2 + responseValues.trnValues.trn_token_3;
            // trn_a_version now holds mer_owner_id, which the ticket prints as the correspondent.
            trnMV.trn_a_version = responseValues.merValues.mer_owner_id;
            trnMV.trn_msg_host = responseValues.trnValues.trn_msg_host;
            trnMV.trn_host_date = responseValues.trnValues.trn_host_date;
            trnMV.trn_host_hour = responseValues.trnValues.trn_host_hour;
            // Reply legends replace the message legends only when a legend1 value was already set
            // on trnMV (null means none was).
            if (trnMV.mer_legend1 != null)
            {
                trnMV.mer_legend1 = responseValues.trnValues.mer_legend1;
                trnMV.mer_legend2 = responseValues.trnValues.mer_legend2;
                trnMV.mer_legend3 = responseValues.trnValues.mer_legend3;
            }

            // The host cryptogram is used when the card gave none or gave "21".
            if (trnMV.trn_emv_cryptogram == string.Empty || trnMV.trn_emv_cryptogram == "21")
            {
                trnMV.trn_emv_cryptogram = responseValues.trnValues.trn_emv_cryptogram;
            }
            // Each reference is overwritten only when the reply carries a value, so request
            // references survive empty reply fields.
            if (!string.IsNullOrEmpty(responseValues.opValues.trn_referencia_1))
            {
                trnMV.trn_referencia_1 = responseValues.opValues.trn_referencia_1;
            }
            if (!string.IsNullOrEmpty(responseValues.opValues.trn_referencia_2))
            {
                trnMV.trn_referencia_2 = responseValues.opValues.trn_referencia_2;
            }
            if (!string.IsNullOrEmpty(responseValues.opValues.trn_referencia_3))
            {
                trnMV.trn_referencia_3 = responseValues.opValues.trn_referencia_3;
            }
            if (!string.IsNullOrEmpty(responseValues.opValues.trn_referencia_4))
            {
                trnMV.trn_referencia_4 = responseValues.opValues.trn_referencia_4;
            }
            if (!string.IsNullOrEmpty(responseValues.opValues.trn_referencia_5))
            {
                trnMV.trn_referencia_5 = responseValues.opValues.trn_referencia_5;
            }
            if (!string.IsNullOrEmpty(responseValues.opValues.trn_referencia_6))
            {
                trnMV.trn_referencia_6 = responseValues.opValues.trn_referencia_6;
            }
            if (!string.IsNullOrEmpty(responseValues.opValues.trn_referencia_7))
            {
                trnMV.trn_referencia_7 = responseValues.opValues.trn_referencia_7;
            }
            if (!string.IsNullOrEmpty(responseValues.opValues.trn_referencia_8))
            {
                trnMV.trn_referencia_8 = responseValues.opValues.trn_referencia_8;
            }
            if (!string.IsNullOrEmpty(responseValues.opValues.trn_referencia_9))
            {
                trnMV.trn_referencia_9 = responseValues.opValues.trn_referencia_9;
            }
            if (!string.IsNullOrEmpty(responseValues.opValues.trn_referencia_10))
            {
                trnMV.trn_referencia_10 = responseValues.opValues.trn_referencia_10;
            }
            
        }

        /// <summary>
        /// Builds the '&amp;'-joined response string for a declined transaction. Example: code
        /// "05", message "DECLINADA", trace "123", amount "50.00", no host date →
        /// "trn_internal_respcode=05&amp;trn_msg_host=DECLINADA&amp;trn_id=123&amp;trn_internal_mer_id=…&amp;trn_internal_ter_id=…&amp;trn_amount=50.00".
        /// Values are concatenated as they are.
        /// </summary>
        public string getCamposTransaccionDenegada(trnMessageValues trnMV, transacciones transaccion, string respCode, string msg_host)
        {
            uSettings.LogEvent("Generando campos para transacción denegada.", EventLogEntryType.Information);
            string sResult = string.Empty;
            string trn_referencia_trace = string.Empty;
            string _trn_amount= "";
            string _trn_fechatrans= "";
            // A reprint reports fmi_key, the id of the operation asked for, as trn_id.
            if (transaccion == transacciones.rePrint)
            {
                trn_referencia_trace = trnMV.fmi_key;
            }
            else {
                trn_referencia_trace = trnMV.trn_referencia_trace;
            }
            if(trnMV.trn_amount != "")
            {
                _trn_amount = "&trn_amount="+ trnMV.trn_amount;
            }
            // The date part is added only when both host date and hour are present.
            if (trnMV.trn_host_date != "" && trnMV.trn_host_hour != "")
            {
                _trn_fechatrans = "&trn_fechaTrans="+ trnMV.trn_host_date + " " + trnMV.trn_host_hour;
            }
            return "trn_internal_respcode=" + respCode +"&trn_msg_host=" + msg_host + "&trn_id=" + trn_referencia_trace + "&trn_internal_mer_id=" + trnMV.trn_internal_mer_id + "&trn_internal_ter_id=" + trnMV.trn_internal_ter_id + _trn_amount + _trn_fechatrans;
        }

        /// <summary>
        /// Produces the receipt for a finished transaction. It can write an authorisation file for
        /// check-in, reauthorisation and check-out, fills a frmTicket with card, amount and host
        /// data, and builds and returns the '&amp;'-joined response string. For PCL pinpads it also
        /// prints the configured number of copies on the device. Tip and check-out adjustments
        /// first reprint the original transaction to recover its EMV data.
        /// </summary>
        public string imprimeTicket(cardData cdata, trnMessageValues trnMV, transacciones transaccion) {

            // Type/subtype 28/3 is check-in, 28/4 reauthorisation and 56/3 check-out, as
            // setTrnType assigns them.
            if (((trnMV.trn_type_id.Equals("28")) && (trnMV.trn_subtype_id.Equals("3")) ||
                (trnMV.trn_type_id.Equals("28")) && (trnMV.trn_subtype_id.Equals("4")) ||
                (trnMV.trn_type_id.Equals("56")) && (trnMV.trn_subtype_id.Equals("3"))))
            {
                // The file is written only when an authorisation code exists and a file path is
                // configured.
                if (!trnMV.trn_auth_code.Equals("") && !settings.authFile.Equals(""))
                {
                    string textToFile = "";



                    // Line format key,amount,auth,TAG,last four digits, e.g.
                    // "305,1500.00,A1B2C3,CI,1234"; any earlier file is deleted first, so the file
                    // holds one line.
                    textToFile = textToFile + trnMV.trn_key + "," + trnMV.trn_amount + "," + trnMV.trn_auth_code;

                    if (trnMV.trn_type_id.Equals("28") && trnMV.trn_subtype_id.Equals("3"))
                    {
                        textToFile = textToFile + ",CI,";
                    }
                    if (trnMV.trn_type_id.Equals("28") && trnMV.trn_subtype_id.Equals("4"))
                    {
                        textToFile = textToFile + ",RA,";
                    }
                    if (trnMV.trn_type_id.Equals("56") && trnMV.trn_subtype_id.Equals("3"))
                    {
                        textToFile = textToFile + ",CO,";
                    }
                    // The card number must have at least four characters here or Substring throws.
                    textToFile = textToFile + trnMV.trn_card_number.Substring(trnMV.trn_card_number.Length - 4, 4);
                    if (File.Exists(settings.authFile))
                    {
                        File.Delete(settings.authFile);
                    }
                    File.WriteAllText(settings.authFile, textToFile);
                }
            }
            string sVersion = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductVersion;
            string sRespuesta = string.Empty;
            frmTicket myfrmTicket = new frmTicket();
            // Reprints take the AID from the token data stored in trn_cvc; new transactions use
            // the card read.
            if (transaccion != transacciones.rePrint)
            {
                myfrmTicket.sAID = cdata.sAID;
            }
            else {
                myfrmTicket.sAID = trnMV.trn_cvc.tkAID();
            }

            if (trnMV.trn_input_mode == "5")
            {
                if (transaccion != transacciones.rePrint)
                {
                    myfrmTicket.fii = cdata.sFII;
                }
                else
                {
                    myfrmTicket.fii = trnMV.trn_cvc.tkFII();
                }
            }
            if (transaccion == transacciones.rePrint)
            {
                trnMV.trn_fe = trnMV.trn_cvc.tkIsElectronicSignature() ? "1" : "0";
            }

            // An empty card number, or the fixed number tested here, makes the masked account come
            // from trn_sucursal + trn_cuenta instead.
            if (trnMV.trn_card_number != "5177714840400000" && trnMV.trn_card_number != string.Empty && trnMV.trn_card_number != null)
            {
                myfrmTicket.sCardM = this.maskingCard(trnMV.trn_card_number);
            }
            else
            {
                myfrmTicket.sCardM = this.maskingCard(trnMV.trn_sucursal + trnMV.trn_cuenta);
            }
            myfrmTicket.sAut = trnMV.trn_auth_code;
            myfrmTicket.sOper = "";
            myfrmTicket.sLote = "";
            myfrmTicket.sRef = cdata.sConsecutivo;
            // The card's own cryptogram is preferred; otherwise the host's is printed.
            if (cdata.sARQC != string.Empty && cdata.sARQC != null)
            {
                myfrmTicket.sARQC = cdata.sARQC;
            }
            else
            {
                myfrmTicket.sARQC = trnMV.trn_emv_cryptogram;
            }

            // Adjustments print the original's id (trn_orig_id) as tracking number and fetch that
            // transaction again through a separate rePrint exchange on its own GPAY context, so
            // the ticket can show the original's AID and cryptogram. A failed fetch only sets a
            // local error, and the ticket prints with the values already gathered.
            if (transaccion == transacciones.adjustTip || transaccion == transacciones.adjustCheckout)
            {
                myfrmTicket.sNTracing = trnMV.trn_orig_id;
                errMessage _errMessage = new errMessage();
                _errMessage.iError = 0;
                transacciones lastTransaction = 0;
                trnMessageValues trnMV2 = new trnMessageValues();
                trnMessageValues.camposTRN campos = 0;
                GPAY ctxRePrint = new GPAY();

                cardData cdataReprint = new cardData();

                lastTransaction = transacciones.rePrint;
                trnMV2.clear();
                cdataReprint.clear();


                trnMV2.HOST = trnMV.HOST;
                trnMV2.PORT = trnMV.PORT;
                trnMV2.ter_id = trnMV.ter_id;
                trnMV2.mer_id = trnMV.mer_id;
                trnMV2.terUSD_id = trnMV.terUSD_id;
                trnMV2.merUSD_id = trnMV.merUSD_id;
                trnMV2.puertoCom = trnMV.puertoCom;
                trnMV2.TIMEOUT = trnMV.TIMEOUT;
                trnMV2.WSFiltrosBM = trnMV.WSFiltrosBM;
                trnMV2.llave = trnMV.llave;
                trnMV2.trn_usr_id = trnMV.trn_usr_id;
                trnMV2.usr_id = termConfiguration.usr_id;
                // The fetch is sent in pesos, typed, for amount 0; fmi_key and fmi_table name the
                // transaction being looked up.
                trnMV2.trn_cur_id1 = "484";
                trnMV2.trn_input_mode = "2";
                trnMV2.trn_amount = "0";


                trnMV2.fmi_key = trnMV.trn_orig_id;


                trnMV2.mer_legend1 = trnMV.mer_legend1;
                trnMV2.mer_legend2 = trnMV.mer_legend2;
                trnMV2.mer_legend3 = trnMV.mer_legend3;
                trnMV2.fmi_table = "Transactions";

                trnMV2.trn_internal_mer_id = trnMV.trn_internal_mer_id;
                trnMV2.trn_internal_ter_id = trnMV.trn_internal_ter_id;

                // rePrint maps to type 2048, subtype 1 in setTrnType.
                setTrnType(lastTransaction, trnMV2);

                setCtxConn(ctxRePrint, trnMV2);


                campos = clsDefineMensajes.defineTransaccion(lastTransaction);
                if (!ctxRePrint.isConnected()) {
                    ctxRePrint.TCP_Open();
                }
                
                // fillTrnMV runs with empty card data, so only shared state and the fields set
                // above reach the fetch message.
                fillTrnMV(lastTransaction, trnMV2, cdataReprint);
                trnGeneraMensaje(lastTransaction, campos, trnMV2, ctxRePrint);

                if (!authorize(lastTransaction, _errMessage, true, ctxRePrint))
                {
                    _errMessage.iTipo = 2;
                    _errMessage.sError = "No se pudo establecer comunicación, por favor reintente.";
                }
                else
                {
                    trnResponseValues responseValues = trnGetResponseValues(lastTransaction, ctxRePrint);

                    // getTicketData on the copy also resets the cipher counter and puts the
                    // original's token data into trnMV2.trn_cvc, read right after.
                    getTicketData(responseValues, trnMV2);
                    myfrmTicket.sAID = trnMV2.trn_cvc.tkAID();
                    myfrmTicket.sARQC = trnMV2.trn_emv_cryptogram;
                    if (trnMV.trn_input_mode == "5")
                    {
                        myfrmTicket.fii = trnMV.trn_cvc.tkFII();
                    }
                }
                if (ctxRePrint.isConnected())
                {
                    ctxRePrint.TCP_Close();
                }
            }
            else
            {
                // Other transactions print their own id as tracking number.
                myfrmTicket.sNTracing = trnMV.trn_id;
            }
            myfrmTicket.sProducto = trnMV.trn_pro_name;
            // Amounts are normalised to two decimals and the total is amount + tip + cashback,
            // e.g. "100", "15", "" → "100.00", "15.00", "0.00", total "115.00".
            myfrmTicket.sConsumo = (Convert.ToDouble(trnMV.trn_amount == "" ? "0" : trnMV.trn_amount)).ToString("0.00");
            myfrmTicket.sPropina = (Convert.ToDouble(trnMV.trn_tip_amount == "" ? "0" : trnMV.trn_tip_amount)).ToString("0.00");
            myfrmTicket.sCashBack = (Convert.ToDouble(trnMV.trn_cashback_amount == "" ? "0" : trnMV.trn_cashback_amount)).ToString("0.00");
            myfrmTicket.sTotal = (Convert.ToDouble(trnMV.trn_amount == "" ? "0" : trnMV.trn_amount) + Convert.ToDouble(trnMV.trn_tip_amount == "" ? "0" : trnMV.trn_tip_amount) + Convert.ToDouble(trnMV.trn_cashback_amount == "" ? "0" : trnMV.trn_cashback_amount)).ToString("0.00");
            myfrmTicket.sCardholder = cdata.sCardholderN;
            // Reprints print as the kind found by returnCadena and switch on the tip line when
            // that kind was a sale with a tip.
            if (transaccion == transacciones.rePrint)
            {
                if (this.transaccionOperativa == transacciones.venta && myfrmTicket.sPropina != "0.00")
                {
                    propina.flag = true;
                }
                myfrmTicket.mType = this.transaccionOperativa;
                transaccionFirma = transaccion.ToString();
                ReimpOriginalTransaction.isReimp = true;
            }
            else
            {
                myfrmTicket.mType = transaccion;
                ReimpOriginalTransaction.isReimp = false;
            }
            // Sales and tip adjustments with a non-zero tip also switch on the tip line.
            if (transaccion == transacciones.adjustTip || transaccion == transacciones.venta) {
                if (myfrmTicket.sPropina != "0.00")
                {
                    propina.flag = true;
                }
            }
            myfrmTicket.sReauths = trnMV.reauths;

            myfrmTicket.extMerchant = trnMV.trn_external_mer_id;
            myfrmTicket.extTerminal = trnMV.trn_external_ter_id;
            myfrmTicket.intTerminal = trnMV.trn_internal_ter_id;
            myfrmTicket.sMeses = trnMV.trn_qty_pay;
            myfrmTicket.sUser = termConfiguration.usr_id;
            myfrmTicket.numOper = termConfiguration.usr_process;
            myfrmTicket.sInputMode = trnMV.trn_input_mode;
            // trn_a_version holds mer_owner_id after getTicketData and is printed as the
            // correspondent.
            myfrmTicket.corresponsal = trnMV.trn_a_version;
            myfrmTicket.msg_host = trnMV.trn_msg_host;
            // Non-empty message legends win; an empty legend1 falls back to termConfiguration; a
            // null legend1 leaves the ticket's own values.
            if (trnMV.mer_legend1 != null) {
                if (trnMV.mer_legend1.Length > 0)
                {
                    myfrmTicket.mer_legend1 = trnMV.mer_legend1;
                    myfrmTicket.mer_legend2 = trnMV.mer_legend2;
                    myfrmTicket.mer_legend3 = trnMV.mer_legend3;
                }
                else
                {
                    myfrmTicket.mer_legend1 = termConfiguration.mer_legend1;
                    myfrmTicket.mer_legend2 = termConfiguration.mer_legend2;
                    myfrmTicket.mer_legend3 = termConfiguration.mer_legend3;
                }
            }

            if (transaccion != transacciones.rePrint)
            {
                myfrmTicket.firmaElectronica = cdata.firmaElectronica;
            }
            else {
                myfrmTicket.firmaElectronica = trnMV.trn_cvc.tkIsElectronicSignature();
            }

            myfrmTicket.sMoneda = trnMV.trn_cur_id1;
            myfrmTicket.sNoCuarto = trnMV.trn_key;
            myfrmTicket.sNumerolote = trnMV.trn_internal_bat_number;
            myfrmTicket.dt = trnMV.trn_exp_date;
            myfrmTicket.trn_pre_type = trnMV.trn_pre_type;
            // TrimStart with an empty array trims leading white space.
            myfrmTicket.alabel = cdata.alabel.TrimStart(new Char[] { });
            myfrmTicket.aprnam = cdata.aprnam.TrimStart(new Char[] { });
            myfrmTicket.sCuenta = trnMV.trn_cuenta;

            myfrmTicket.cardType = cdata.cardType;

            myfrmTicket.autorizada = cdata.autorizada;

            myfrmTicket.respCode = trnMV.trn_internal_respcode;

            // "12345,ABC" splits into numeric reference "12345" and alphanumeric "ABC"; text
            // without a comma leaves both as the ticket's defaults, and parts after the second are
            // ignored.
            if (trnMV.trn_referencia_1.IndexOf(',')!=-1)
            {
                string[] reference = trnMV.trn_referencia_1.Split(',');
                myfrmTicket.refNum = reference[0] ;
                myfrmTicket.refAlfa = reference[1] ;
            }

            // Response string for the caller; the ticket's values are used so the caller sees what
            // was printed.
            sRespuesta = "trn_internal_respcode=" + myfrmTicket.respCode + "&trn_msg_host=" + myfrmTicket.msg_host + " &trn_reauths=" + trnMV.reauths + "&trn_id=" + myfrmTicket.sNTracing + "&trn_internal_ter_id=" + myfrmTicket.intTerminal + "&trn_key=" + myfrmTicket.sNoCuarto + "&trn_external_mer_id=" + myfrmTicket.extMerchant + "&trn_external_ter_id=" + myfrmTicket.extTerminal + "&trn_pro_id=" + trnMV.trn_pro_id;
            // The account is masked keeping its first six digits here, unlike the printed form.
            sRespuesta = sRespuesta + "&trn_amount=" + myfrmTicket.sConsumo + "&trn_tip_amount=" + myfrmTicket.sPropina + "&trn_cashback_amount=" + myfrmTicket.sCashBack + "&trn_auth_code=" + myfrmTicket.sAut + "&trn_aco_id=" + this.maskingCardWithBIN(trnMV.trn_card_number);
            // trn_fechaTrans is the local clock at build time, formatted dd-MM-yyyy HH:mm:ss.
            sRespuesta = sRespuesta + "&trn_pro_name=" + myfrmTicket.sProducto + "&trn_qty_pay=" + myfrmTicket.sMeses + "&trn_bat_number_external=" + myfrmTicket.sLote + "&trn_cardholder_name=" + myfrmTicket.sCardholder + "&trn_host_date=" + trnMV.trn_host_date + "&trn_host_hour=" + trnMV.trn_host_hour + "&trn_fechaTrans=" + System.DateTime.Now.ToString("dd-MM-yyyy") + " " + String.Format("{0:HH:mm:ss}", System.DateTime.Now) + "&trn_input_mode=" + trnMV.trn_input_mode + "&mer_legend1=" + myfrmTicket.mer_legend1 + "&mer_legend2=" + myfrmTicket.mer_legend2 + "&mer_legend3=" + myfrmTicket.mer_legend3 + "&trn_pre_type=" + trnMV.trn_pre_type;
            if (!string.IsNullOrEmpty(trnMV.trn_referencia_1))
            {
                // Reference 1 reports only its numeric part.
                sRespuesta = sRespuesta + "&trn_referencia_1=" + myfrmTicket.refNum;

            }
            if (!string.IsNullOrEmpty(trnMV.trn_referencia_2))
            {
                sRespuesta = sRespuesta + "&trn_referencia_2=" + trnMV.trn_referencia_2 ;

            }
            if (!string.IsNullOrEmpty(trnMV.trn_referencia_3))
            {
                sRespuesta = sRespuesta + "&trn_referencia_3=" + trnMV.trn_referencia_3 ;

            }
            if (!string.IsNullOrEmpty(trnMV.trn_referencia_4))
            {
                sRespuesta = sRespuesta + "&trn_referencia_4=" + trnMV.trn_referencia_4 ;

            }
            if (!string.IsNullOrEmpty(trnMV.trn_referencia_5))
            {
                sRespuesta = sRespuesta + "&trn_referencia_5=" + trnMV.trn_referencia_5 ;

            }
            if (!string.IsNullOrEmpty(trnMV.trn_referencia_6))
            {
                sRespuesta = sRespuesta + "&trn_referencia_6=" + trnMV.trn_referencia_6 ;

            }
            if (!string.IsNullOrEmpty(trnMV.trn_referencia_7))
            {
                sRespuesta = sRespuesta + "&trn_referencia_7=" + trnMV.trn_referencia_7 ;

            }
            if (!string.IsNullOrEmpty(trnMV.trn_referencia_8))
            {
                sRespuesta = sRespuesta + "&trn_referencia_8=" + trnMV.trn_referencia_8 ;

            }
            if (!string.IsNullOrEmpty(trnMV.trn_referencia_9))
            {
                sRespuesta = sRespuesta + "&trn_referencia_9=" + trnMV.trn_referencia_9 ;

            }
            if (!string.IsNullOrEmpty(trnMV.trn_referencia_10))
            {
                sRespuesta = sRespuesta + "&trn_referencia_10=" + trnMV.trn_referencia_10 ;

            }

            sRespuesta = sRespuesta + "&trn_cur_id1=" + trnMV.trn_cur_id1;
            // EMV fields are reported only for chip and contactless reads; FII only for
            // contactless.
            if (trnMV.trn_input_mode == "7" || trnMV.trn_input_mode == "5")
            {
                sRespuesta = sRespuesta + "&trn_label=" + trnMV.trn_label + "&trn_emv_cryptogram=" + myfrmTicket.sARQC + "&trn_aprnam=" + trnMV.trn_aprnam + "&trn_fe=" + trnMV.trn_fe + "&trn_AID=" + myfrmTicket.sAID;
            }
            if (trnMV.trn_input_mode == "5")
            {
                sRespuesta = sRespuesta + "&trn_fii=" + myfrmTicket.fii;
            }
            
            // The running assembly's product version is appended to every response.
            sRespuesta = sRespuesta + "&trn_assembly=" + sVersion;

            // EMV data is blanked on the ticket after the response string was built, so the caller
            // still receives it.
            if (transaccion == transacciones.rePrint)
            {
                myfrmTicket.alabel = "";
                myfrmTicket.aprnam = "";
                myfrmTicket.sARQC = "";
                myfrmTicket.sAID = "";
            }
            if (transaccion == transacciones.checkOut || transaccion == transacciones.checkOutExpress || transaccion == transacciones.adjustTip) //no imprimir tag 4f,50,82,84,9f06,95,9a,9b,9c,5f2a,5f34
            {
                myfrmTicket.alabel = "";
                myfrmTicket.aprnam = "";
                myfrmTicket.sARQC = "";
                myfrmTicket.sAID = "";
            }

            // Recomputed from settings with the same rules as CrearPinpad.
            SelectedPinpad = settings.settingpinpad.Equals("Serial") ? Pinpads.Serial : settings.settingpinpad.Equals("PCL") ? Pinpads.PCL : settings.settingpinpad.Equals("PLC WIFI") ? Pinpads.PLCWIFI : Pinpads.Serial;

            // Only PCL drivers print here. Each copy is rebuilt from voucher.xml, and the first
            // pass is the customer copy. settingprintcopy "0" prints nothing; non-numeric text
            // makes Convert.ToInt32 throw.
            if (SelectedPinpad == Pinpads.PLCWIFI || SelectedPinpad == Pinpads.PCL) {
                IngenicoPCLPinPad.Pinpad.PclPinpad test = new IngenicoPCLPinPad.Pinpad.PclPinpad("192.168.1.80");

                bool customerNotPrinted = true;

                if (Convert.ToInt32(settings.settingprintcopy) > 0)
                {
                    for (int i = 0; i < Convert.ToInt32(settings.settingprintcopy); i++)
                    {
                        string[] ticket = createFromTicket(trnMV, myfrmTicket, cdata , customerNotPrinted);
                        test.ImprimeTiket(settings.settingippinpad, ticket);
                        customerNotPrinted = false;
                        // A five-second pause follows the first copy only.
                        if (i ==0)
                        {
                            Thread.Sleep(5000);
                        }
                    }
                }
            }

            
            return sRespuesta;
        }

        /// <summary>
        /// Fills an IcmPcl TicketData map from the message, ticket form and card data. Currency 484
        /// gives "MXN" and 840 "USD"; any other code leaves CURRENCY unset. The amount goes in
        /// cents, e.g. sConsumo "115.00" → "11500", and the result reads APPROVED only for response
        /// code "-1".
        /// </summary>
        private IcmPcl.TicketUtilities.TicketData createTicketPairs(trnMessageValues trnMessageValues,
            frmTicket frmTicket, cardData cardData)
        {
            IcmPcl.TicketUtilities.TicketData ticketData = new IcmPcl.TicketUtilities.TicketData();

            ticketData[IcmPcl.TicketUtilities.TicketFields.AFFILICATION] = trnMessageValues.trn_internal_mer_id;
            ticketData[IcmPcl.TicketUtilities.TicketFields.AGREEMENT] = frmTicket.mer_legend2;
            ticketData[IcmPcl.TicketUtilities.TicketFields.BRANCH] = frmTicket.mer_legend3;
            ticketData[IcmPcl.TicketUtilities.TicketFields.AID]=cardData.sAID;
            ticketData[IcmPcl.TicketUtilities.TicketFields.APP_LABEL] = frmTicket.alabel;
            ticketData[IcmPcl.TicketUtilities.TicketFields.APPLET_VER] = cardData.sAPPVERSION;
            ticketData[IcmPcl.TicketUtilities.TicketFields.ARQC] = cardData.sARQC;
            ticketData[IcmPcl.TicketUtilities.TicketFields.AUTH_CODE] = frmTicket.sAut;
            ticketData[IcmPcl.TicketUtilities.TicketFields.EVVATO_OPERATION] = IcmPcl.TicketUtilities.TicketExtensions.transaccionesToString( (int)frmTicket.mType);
            ticketData[IcmPcl.TicketUtilities.TicketFields.BAT_NUMBER] = frmTicket.sNumerolote;
            ticketData[IcmPcl.TicketUtilities.TicketFields.CARD_HOLDER] = frmTicket.aprnam;
            ticketData[IcmPcl.TicketUtilities.TicketFields.CARD_EXPIRATION]= cardData.sCardExpDate;
            ticketData[IcmPcl.TicketUtilities.TicketFields.CARDHOLDER_NAME] = cardData.sCardholderN;
            ticketData[IcmPcl.TicketUtilities.TicketFields.CONCEPT] = frmTicket.sProducto ;
            ticketData[IcmPcl.TicketUtilities.TicketFields.CONFIG_COUNTERS] = string.Empty;
            ticketData[IcmPcl.TicketUtilities.TicketFields.CONFIGURATION] = cardData.sCardMasked ;
            ticketData[IcmPcl.TicketUtilities.TicketFields.COPY_TYPE] = string.Empty;
            ticketData[IcmPcl.TicketUtilities.TicketFields.CURRENCY_CODE] = frmTicket.sMoneda ;
            if (frmTicket.sMoneda.Equals("484"))
            {
                ticketData[IcmPcl.TicketUtilities.TicketFields.CURRENCY] = "MXN";
            }
            else if(frmTicket.sMoneda.Equals("840")){
                ticketData[IcmPcl.TicketUtilities.TicketFields.CURRENCY] = "USD";
            }
            ticketData[IcmPcl.TicketUtilities.TicketFields.INTERNAL_TRANSACTION_ID]= string.Empty ;
            ticketData[IcmPcl.TicketUtilities.TicketFields.TICKET_VERSION] = (cardData.firmaElectronica ? "8010" : "8001");
            ticketData[IcmPcl.TicketUtilities.TicketFields.HEADER] = frmTicket.mer_legend1 ;
            ticketData[IcmPcl.TicketUtilities.TicketFields.HOST_MESSAGE] = frmTicket.msg_host ;
            ticketData[IcmPcl.TicketUtilities.TicketFields.HOST_REFERENCE] = frmTicket.sRef ;
            ticketData[IcmPcl.TicketUtilities.TicketFields.LANGUAGE] = "" ;//idioma
            ticketData[IcmPcl.TicketUtilities.TicketFields.OFFLINE] = cardData.sTC ;

            // Modes 1 MAGSTRIPE, 2 MANUAL, 3 and 5 CONTACTLESS, 7 EMV_CHIP, 8 FALLBACK; any other
            // mode passes through as its digit.
            String myInputMode = frmTicket.sInputMode;
            switch (myInputMode) {
                case "1":
                    myInputMode = "MAGSTRIPE";
                    break;
                case "2":
                    myInputMode = "MANUAL";
                    break;
                case "3":
                    myInputMode = "CONTACTLESS";
                    break;
                case "5":
                    myInputMode = "CONTACTLESS";
                    break;
                case "7":
                    myInputMode = "EMV_CHIP";
                    break;
                case "8":
                    myInputMode = "FALLBACK";
                    break;
                default:
                    break;
            }
            ticketData[IcmPcl.TicketUtilities.TicketFields.READ_MODE] = myInputMode;
            ticketData[IcmPcl.TicketUtilities.TicketFields.EVVATO_SERVICE]= IcmPcl.TicketUtilities.TicketExtensions.transaccionesToService( (int)frmTicket.mType) ;
            // Double.Parse uses the current culture, and fractional cents keep their decimals in
            // the text.
            ticketData[IcmPcl.TicketUtilities.TicketFields.AMOUNT] = (Double.Parse(frmTicket.sConsumo)*100).ToString();
            ticketData[IcmPcl.TicketUtilities.TicketFields.TRANSACTION_ID] = frmTicket.sNTracing ;
            ticketData[IcmPcl.TicketUtilities.TicketFields.TRANSACTION_RESULT] = (frmTicket.respCode == "-1") ? "APPROVED" : "DECLINED";
            ticketData[IcmPcl.TicketUtilities.TicketFields.TSI]= cardData.sTSI;
            ticketData[IcmPcl.TicketUtilities.TicketFields.TVR] = cardData.sTVR;
            return ticketData;
        }
        private string[] createFromTicket(trnMessageValues trnMessageValues,
         frmTicket frmTicket, cardData cardData , bool copiaCliente)
        {
            XmlDocument xmlDoc = new XmlDocument();
            String pathApplication = Application.StartupPath;
            String resultCad = "";
            resultTiket = "PRN\n";

            xmlDoc.Load(pathApplication + "\\voucher.xml");
            XmlNodeList ticket = xmlDoc.SelectNodes("//ticket");

            if (ticket.Count > 0) {

                foreach (XmlNode node in ticket)
                {
                    XmlNodeList renglones = node.SelectNodes("renglon");

                    if (renglones.Count > 0) {

                        foreach (XmlNode renglon in renglones)
                        {
                            String text = renglon.SelectSingleNode("text").InnerText;
                            String size = renglon.SelectSingleNode("size").InnerText;
                            String blod = renglon.SelectSingleNode("bold").InnerText;
                            String italic = renglon.SelectSingleNode("italic").InnerText;
                            String center = renglon.SelectSingleNode("center").InnerText;
                            // Literal rows are copied as written; only "xx" placeholders are
                            // expanded and offset.
                            resultCad = addTicketRow(text, copiaCliente,trnMessageValues,frmTicket);
                            if (!resultCad.Equals("")) {
                                resultTiket += ("@lsb|" + resultCad + "\n");
                            }
                        }
                    }
                }
            }
            string[] mySeparator = { "CUBRIRE\n" };

            string[] result = new string[2];
            // A literal CUBRIRE row becomes "@lsb|CUBRIRE\n", so the first part ends with "@lsb|".
            // A template without that row yields one part and indexing [1] below throws
            // IndexOutOfRangeException.
            result = resultTiket.Split(mySeparator , StringSplitOptions.None );
            result[1] = "PRN" + result[1];

            return result;
        }
        /// <summary>
        /// Rows starting with "xx" in any case are placeholders expanded by procesaCampoEspecial;
        /// other rows are returned unchanged, without the offset.
        /// </summary>
        private string addTicketRow(string text, bool copiaCliente, trnMessageValues trnMessageValues,
            frmTicket frmTicket) {
            if (text.Length >= 2 && text.Substring(0, 2).ToLower() == "xx") {
                text = procesaCampoEspecial(text, copiaCliente, trnMessageValues, frmTicket);
            }
            return text;
        }

        /// <summary>
        /// Replaces one placeholder row with its text, matching case-insensitively; unknown
        /// placeholders give "". Many fields print only on authorised tickets
        /// (frmTicket.autorizada). Every result is left-padded with settings.offset spaces, so with
        /// an offset above 0 even an empty result is non-empty and createFromTicket prints it as a
        /// blank line.
        /// </summary>
        private string procesaCampoEspecial(string text, bool copiaCliente, trnMessageValues trnMessageValues, frmTicket frmTicket)
        {
            String campoEspecial = text.ToLower();
            switch (campoEspecial)
            {
                // The REIMPRESION row appears only while ReimpOriginalTransaction.isReimp is set.
                case "xxreimp":
                    if (funcionesPinpad.ReimpOriginalTransaction.isReimp)
                    {
                        text = "                    REIMPRESION";
                    }else
                    {
                        text = "";
                    }
                       
                    break;
                case "xxspace":
                    text = " ";
                    break;
                case "xxlegend3":
                    text = "              " + frmTicket.mer_legend3;
                    break;
                case "xxlegend1":
                    text = "              " + frmTicket.mer_legend1;
                    break;
                case "xxlegend2":
                    text = "              " + frmTicket.mer_legend2;
                    break;
                // The operation title also goes into sTipoOperacion on the ticket form.
                case "xxtipomov":
                    switch (frmTicket.mType)
                    {
                        case transacciones.venta:
                            text = "                    VENTA";
                            break;
                        case transacciones.MerchandiseReturn:
                            text = "                    DEVOLUCION";
                            break;
                        case transacciones.adjustCheckout:
                            text = "                    AJUSTE CHECKOUT";
                            break;
                        case transacciones.cancelation:
                            text = "                    CANCELACION";
                            break;
                        case transacciones.checkIn:
                            text = "                    CHECK IN";
                            break;
                        case transacciones.checkinCancelation:
                            text = "                    CANCELACION CHECK IN";
                            break;
                        case transacciones.checkOut:
                            text = "                    CHECK OUT";
                            break;
                        case transacciones.checkOutExpress:
                            text = "                    CHECKOUT EXPRESS";
                            break;
                        case transacciones.reAuthorization:
                            text = "                    REAUTORIZACION";
                            break;
                        case transacciones.CancelCheckIn:
                            text = "                    CANCELACION CHECKIN"; 
                            break;
                        case transacciones.VentaManual:
                            text = "                    VENTA MANUAL"; 
                            break;
                        case transacciones.VentaOffline:
                            text = "                    VENTA OFFLINE";
                            break;
                        case transacciones.depositoAdelantado:
                            text = "                    DEPOSITO ADELANTADO";
                            break;
                        case transacciones.noShow:
                            text = "                    NO SHOW";
                            break;
                        case transacciones.checkinOffline:
                            text = "                    CHECKIN OFFLINE";
                            break;
                        case transacciones.adjustTip:
                            text = "                    AJUSTE DE VENTA";
                            break;
                        // Withdrawals name the card type, which the typed-card path of
                        // pinpadReadCard records.
                        case transacciones.retiro:
                            if (frmTicket.cardType == cardData.eCardType.debito)
                            {
                                text = "                    RETIRO DE EFECTIVO / DEBITO";
                            }else
                            {
                                text = "                    RETIRO DE EFECTIVO / CREDITO";
                            }
                            break;
                        // Any numeric or alphanumeric reference makes a cheque deposit print as a
                        // deposit to a concentrator account.
                        case transacciones.depositoCheques:
                            if(frmTicket.refNum != string.Empty || frmTicket.refAlfa != string.Empty)
                            {
                                text = "DEPÓSITO EN EFECTIVO A CUENTA  CONCENTRADORA";
                            }
                            else
                            {
                                text = "DEPÓSITO EN EFECTIVO A CUENTA  DE CHEQUES";
                            }
                            break;
                        case transacciones.DepositoTarjeta:
                            if (frmTicket.cardType == cardData.eCardType.debito)
                            {
                                text = "DEPÓSITO EN EFECTIVO A TARJETA DE DEBITO EVVATO";
                            }
                            else
                            {
                                text = "DEPÓSITO EN EFECTIVO A TARJETA DE CREDITO EVVATO";
                            }
                            break;
                        case transacciones.ventaCAB:
                            text = "                    CAB ONLINE";
                            break;
                        case transacciones.servicios:
                            text = "                    SERVICIOS";
                            break;
                        default:
                            text = " ";
                            break;
                    }
                    frmTicket.sTipoOperacion = text;
                    break;
                // Signature text appears only on authorised tickets and depends on the kind; card
                // deposits print none.
                case "xxfirma":
                    if (frmTicket.autorizada)
                    {
                        switch (frmTicket.mType)
                        {
                            case transacciones.checkOutExpress:
                                text = "      Salida express" + Environment.NewLine + "firma en archivo";
                                break;
                            case transacciones.depositoAdelantado:
                                text = "      Depósito adelantado";
                                break;
                            case transacciones.noShow:
                                text = "      No show";
                                break;
                            case transacciones.DepositoTarjeta:
                                text = "";
                                break;
                            case transacciones.retiro:
                                text = "      FIRMA :__________________";
                                break;
                            case transacciones.depositoCheques:
                                text = "      FIRMA :__________________";
                                break;
                            // The default prints the electronic-signature line when the card
                            // reported one, but reprints always print a handwritten signature
                            // line.
                            default:
                                if (frmTicket.firmaElectronica) {
                                    text = "      Autorizado con Firma Electrónica";
                                }
                                else
                                {
                                    text = "      FIRMA :__________________";
                                }
                                if (funcionesPinpad.ReimpOriginalTransaction.isReimp){
                                    text = "      FIRMA :__________________";
                                }
                                break;
                        }
                    }
                    else
                    {
                        text = "";
                    }

                    break;
                case "xxautorizacion":
                    if (frmTicket.autorizada)
                    {
                        text = "Autorización " + frmTicket.sAut;
                    }

                    break;
                // Formats the total with thousands separators and two decimals, right-aligned in
                // 12 characters, e.g. "1234.5" → "    1,234.50"; parsing and formatting follow the
                // current culture.
                case "xxtotal":
                    if (frmTicket.autorizada)
                    {
                        if (frmTicket.sTotal == "")
                        {
                            frmTicket.sTotal = frmTicket.sConsumo;
                        }

                        decimal total = decimal.Parse(frmTicket.sTotal, NumberStyles.Currency);
                        frmTicket.sTotal = String.Format("{0:###,###,###,##0.00}", total);
                        text = "Total $\t" + frmTicket.sTotal.PadLeft(12);
                    }

                    break;
                case "xxfolio":
                    if (frmTicket.autorizada)
                    {
                        text = "Folio " + frmTicket.sNTracing;
                    }

                    break;
                case "xxfecha":
                    text = "FECHA: " + frmTicket.dt;

                    break;
                case "xxprename":
                    if (frmTicket.aprnam != string.Empty) {
                        text = "APRNAM: " + frmTicket.aprnam;
                    }
                    else {
                        text = string.Empty;
                    }
                    break;
                case "xximporte":
                    if (frmTicket.autorizada)
                    {
                        if (frmTicket.sTotal == "")
                        {
                            frmTicket.sTotal = frmTicket.sConsumo;
                        }

                        decimal importe = decimal.Parse(frmTicket.sTotal, NumberStyles.Currency);
                        frmTicket.sTotal = String.Format("{0:###,###,###,##0.00}", importe);
                        text = "   IMPORTE $\t" + frmTicket.sTotal.PadLeft(12);
                    }

                    break;
                // Amount block: blanks are filled from each other, amounts formatted with
                // separators, cancellations shown negative, and returns shown as total minus tip.
                // Example return with consumo 100.00, tip 10.00, total 110.00 → "-100.00",
                // "-10.00" and "-100.00". Peso tickets print MONTO $, others MONTO USD.
                case "xxconsumo":
                    if (frmTicket.autorizada)
                    {
                        if (frmTicket.sPropina == "")
                        {
                            frmTicket.sPropina = "0.00";
                        }

                        if (frmTicket.sConsumo == "")
                        {
                            frmTicket.sConsumo = frmTicket.sTotal;
                        }

                        if (frmTicket.sTotal == "")
                        {
                            frmTicket.sTotal = frmTicket.sConsumo;
                        }
                        if (frmTicket.sCashBack == "")
                        {
                            frmTicket.sCashBack = "0.00";
                        }
                        // Collapses a double minus left by an earlier pass, e.g. "--5.00" →
                        // "-5.00".
                        frmTicket.sConsumo = frmTicket.sConsumo.Replace("--", "-");
                        frmTicket.sPropina = frmTicket.sPropina.Replace("--", "-");
                        frmTicket.sTotal = frmTicket.sTotal.Replace("--", "-");

                        decimal montoPropina = decimal.Parse(frmTicket.sPropina, NumberStyles.Currency);
                        decimal monto = decimal.Parse(frmTicket.sConsumo, NumberStyles.Currency);
                        decimal total = decimal.Parse(frmTicket.sTotal, NumberStyles.Currency);
                        frmTicket.sConsumo = String.Format("{0:###,###,###,##0.00}", monto);
                        frmTicket.sPropina = String.Format("{0:###,###,###,##0.00}", montoPropina);
                        frmTicket.sTotal = String.Format("{0:###,###,###,##0.00}", total);
                        if (frmTicket.mType == transacciones.cancelation)
                        {
                            frmTicket.sConsumo = "-" + frmTicket.sConsumo;
                            frmTicket.sPropina = "-" + frmTicket.sPropina;
                            frmTicket.sTotal = "-" + frmTicket.sTotal;
                            frmTicket.sConsumo = frmTicket.sConsumo.Replace("--", "-");
                            frmTicket.sPropina = frmTicket.sPropina.Replace("--", "-");
                            frmTicket.sTotal = frmTicket.sTotal.Replace("--", "-");
                        }

                        if (frmTicket.mType == transacciones.MerchandiseReturn)
                        {
                            frmTicket.sConsumo = "-" + frmTicket.sConsumo;
                            frmTicket.sPropina = "-" + frmTicket.sPropina;
                            frmTicket.sTotal = "-" + Convert.ToString(total - montoPropina);
                            frmTicket.sConsumo = frmTicket.sConsumo.Replace("--", "-");
                            frmTicket.sPropina = frmTicket.sPropina.Replace("--", "-");
                            frmTicket.sTotal = frmTicket.sTotal.Replace("--", "-");
                        }

                        if (frmTicket.sMoneda == "484")
                        {
                            text = ("   MONTO   $\t" + frmTicket.sConsumo) + "\n";
                        }
                        else
                        {
                            text = ("   MONTO USD\t" + frmTicket.sConsumo.PadLeft(12)) + Environment.NewLine;
                        }

                        // With tips on and a non-zero tip, tip and total lines are added, and each
                        // embedded line is followed by "\n@lsb|" so the printer starts a new row
                        // for it.
                        if (propina.flag)
                        {
                            if (frmTicket.sPropina != "0.00" & frmTicket.sPropina != "-0.00")
                            {
                                if (frmTicket.mType != transacciones.MerchandiseReturn)
                                {
                                    text += frmTicket.sPropina == "0.00" | frmTicket.sPropina == "-0.00" ? "" : "   PROPINA $\t" + frmTicket.sPropina + "\n";
                                }

                                text += frmTicket.sPropina == "0.00" | frmTicket.sPropina == "-0.00" ? "" : "   TOTAL   $\t" + frmTicket.sTotal + "\n";
                                String[] lines = text.Split(new string[] { "\n" }, StringSplitOptions.None);
                                text = "";
                                foreach (String line in lines)
                                {
                                    text += line + "\n@lsb|";
                                }
                            }
                            else
                            {
                                // With tips on but a zero tip, underscored lines are printed
                                // instead of amounts.
                                text = text + "   RETIRO   $\t" + "_________".PadLeft(12) + Environment.NewLine;
                                text = text + "   TOTAL    $\t" + "_________".PadLeft(12);
                            }
                        }

                        // Cashback lines need the cashback setting "1" and a non-zero amount.
                        if (settings.cashback == "1" && frmTicket.sCashBack!="0.00")
                        {
                            text = text + (frmTicket.sCashBack == "0.00" | frmTicket.sCashBack == "-0.00" ? "" : "   RETIRO  $\t" + frmTicket.sCashBack.PadLeft(12) + Environment.NewLine);
                            text = text + (frmTicket.sCashBack == "0.00" | frmTicket.sCashBack == "-0.00" ? "" : "   TOTAL   $\t" + frmTicket.sTotal.PadLeft(12));
                        }
                    }
                    break;
                // Plan 7 prints the deferred-payment text with trn_grace_numbers (fillTrnMV sends
                // "0"); otherwise a count other than "" or "1" prints the interest-free months,
                // else COMPRA NORMAL.
                case "xxmeses":
                    if (frmTicket.autorizada)
                    {
                        if (trnMessageValues.trn_plan_id == "7")
                        {
                            text = ("COMPRE HOY Y PAGUE EN " + trnMessageValues.trn_grace_numbers + " MESES DESPUES");
                            if (frmTicket.sMeses != "" & frmTicket.sMeses != "1")
                            {
                                text = text + ("\n" + frmTicket.sMeses + " MESES SIN INTERESES");
                            }
                        }
                        else
                        {
                            if (frmTicket.sMeses != "" & frmTicket.sMeses != "1")
                            {
                                text = frmTicket.sMeses + " MESES SIN INTERESES";
                            }
                            else
                            {
                                text = "        COMPRA NORMAL";
                            }
                        }
                    }
                    break;
                case "xxseguimiento":
                    if (frmTicket.autorizada)
                    {
                        text = "N. SEGUIMIENTO: " + frmTicket.sNTracing;
                    }

                    break;
                // The total in words comes from the cantidadEnLetras extension.
                case "xximportel":
                    if (frmTicket.autorizada)
                    {
                        if (frmTicket.sTotal == "")
                        {
                            frmTicket.sTotal = frmTicket.sConsumo;
                        }

                        text = "(" + frmTicket.sTotal.cantidadEnLetras() + ")";
                    }

                    break;
                // Withdrawals and deposits print NO. CUENTA; other kinds prefix the masked number
                // with "#" for typed entry and "%" for any read.
                case "xxnotarjeta":
                    string firstOperationCharacter = "";
                    switch (frmTicket.mType)
                    {
                        case transacciones.retiro:
                            text = "NO. CUENTA " + frmTicket.sCardM;
                            break;
                        case transacciones.depositoCheques:
                            text = "NO. CUENTA " + frmTicket.sCardM;
                            break;
                        case transacciones.DepositoTarjeta:
                            text = "NO. CUENTA " + frmTicket.sCardM;
                            break;
                        default:
                            if (frmTicket.sInputMode == "2") //MANUAL
                            {
                                firstOperationCharacter = "#";
                            }
                            else
                            {
                                firstOperationCharacter = "%";
                            }

                            text = firstOperationCharacter + " " + frmTicket.sCardM;
                            break;
                    }

                    break;
                // An AID ending in "041010" prints MASTERCARD, any other non-empty AID VISA; an
                // AID shorter than six characters makes Substring throw.
                case "xxmarca":
                    if (frmTicket.sAID.Length > 0)
                    {
                        if (frmTicket.sAID.Substring(frmTicket.sAID.Length - 6).Equals("041010"))
                        {
                            text = "MASTERCARD";
                        }
                        else
                        {
                            text = "VISA";
                        }
                    }

                    break;
                // With two copies, the first is labelled for the customer and the rest for the
                // merchant; 0 or 1 copies blank the row, and any other value leaves the row text
                // as written in the template.
                case "xxcopia":
                    if (settings.settingprintcopy == "2")
                    {
                        if (copiaCliente)
                        {
                            text = "<< COPIA CLIENTE >>";
                        }
                        else
                        {
                            text = "<< COMERCIO >>";
                        }
                    }
                    else
                    {
                        if (settings.settingprintcopy == "0" || settings.settingprintcopy == "1")
                        {
                            text = "";
                        }
                    }
                    break;
                case "xxarqc":
                    if (frmTicket.sARQC != string.Empty && frmTicket.sARQC != null)
                    {
                        text = "ARQC: " + frmTicket.sARQC;
                    }
                    else
                    {
                        text = string.Empty;
                    }
                    break;
                case "xxaid":
                    if (frmTicket.sAID != string.Empty)
                    {
                        text = "AID: " + frmTicket.sAID;
                    }
                    else
                    {
                        text = string.Empty;
                    }

                    break;
                case "xxapplabel":
                    if (frmTicket.alabel != string.Empty)
                    {
                        text = "ALABEL: " + frmTicket.alabel;
                    }
                    else
                    {
                        text = string.Empty;
                    }
                    break;
                case "xxproducto":
                    text = frmTicket.sProducto;
                    break;
                case "xxnocuarto":
                    if (frmTicket.sNoCuarto != string.Empty)
                    {
                        text = "No. Cuarto: " + frmTicket.sNoCuarto;
                    }
                    else
                    {
                        text = string.Empty;
                    }
                    break;
                case "xximportec":
                    if (frmTicket.autorizada)
                    {
                        if (frmTicket.sTotal == "")
                        {
                            frmTicket.sTotal = frmTicket.sConsumo;
                        }

                        decimal total = decimal.Parse(frmTicket.sTotal, NumberStyles.Currency);
                        frmTicket.sTotal = String.Format("{0:###,###,###,##0.00}", total);
                        text = "IMPORTE $\t" + frmTicket.sTotal.PadLeft(12);
                    }
                    break;
                // Brand as in xxmarca, prefixed DEBITO or CREDITO from cdata.cardType; an unknown
                // type replaces the whole text with "XX".
                case "xxtipotarjeta":
                    if (frmTicket.sAID.Length > 0)
                    {
                        if (frmTicket.sAID.Substring(frmTicket.sAID.Length - 6).Equals("041010"))
                        {
                            text = "MASTERCARD";
                        }
                        else
                        {
                            text = "VISA";
                        }
                    }
                    else
                    {
                        text = "";
                    }

                    switch (frmTicket.cardType)
                    {
                        case cardData.eCardType.debito:
                            text = "DEBITO " + text;
                            break;
                        case cardData.eCardType.credito:
                            text = "CREDITO " + text;
                            break;
                        default:
                            text = "XX";
                            break;
                    }
                    break;
                case "xxiva":
                    if (frmTicket.autorizada)
                    {
                        text = "IVA $\t0.00";
                    }
                    break;
                case "xxcomision":
                    if (frmTicket.autorizada)
                    {
                        text = "Comisión $\t0.00";
                    }
                    break;
                // Authorisation and operator on one row, tab-separated; each part is printed only
                // when non-empty.
                case "xxtabla1":
                    text = "";
                    if (frmTicket.sAut != "")
                    {
                        text = "AUT: " + frmTicket.sAut + "\t";
                    }
                    if (frmTicket.sOper != "")
                    {
                        text = text + "OPER: " + frmTicket.sOper;
                    }
                    break;
                case "xxtabla2":
                    text = "";
                    if (frmTicket.sLote != "")
                    {
                        text = "LOTE: " + frmTicket.sLote + "\t";
                    }
                    if (frmTicket.sRef != "")
                    {
                        text = text + "REF: " + frmTicket.sRef;
                    }
                    break;
                case "xxrefnum":
                    if (frmTicket.refNum != string.Empty)
                    {
                        text = "REFERENCIA NUMERICA " + frmTicket.refNum;
                    }
                    break;
                case "xxrefalfa":
                    if (frmTicket.refAlfa != string.Empty)
                    {
                        text = "REFERENCIA ALFANUMERICA " + frmTicket.refAlfa;
                    }
                    break;
                case "xxnomoper":
                    text = "Le atendió: " + frmTicket.sUser;
                    break;
                case "xxrechazo":
                    if (frmTicket.autorizada)
                    {
                    }
                    else
                    {
                        text = "TRANSACCION NO REALIZADA";
                    }
                    break;
                case "xxrechazo1":
                    if (frmTicket.autorizada)
                    {
                        text = "";
                    }
                    else
                    {
                        text = "DECLINADA - " + frmTicket.respCode;
                    }
                    break;
                case "xxextmer":
                    text = "NEGOCIO " + frmTicket.extMerchant;
                    break;
                // Check-ins append the amount as a six-digit integer, e.g. "1500.00" → 1500 →
                // "001500". Convert.ToInt32 rounds half to even (1500.50 → 1500), and values over
                // six digits keep their first six.
                case "xxextter":
                    text = "TERMINAL  7V " + frmTicket.extTerminal;
                    if (frmTicket.mType == transacciones.checkIn)
                    {
                        text += " ";
                        int imp = Convert.ToInt32(Convert.ToDecimal(frmTicket.sConsumo));
                        string implend = imp.ToString();
                        text += implend.PadLeft(6, '0').Substring(0,6);
                    }
                    break;
                case "xxintmer":
                    text = "               " + frmTicket.intTerminal + " " + frmTicket.sUser;
                    break;
                case "xxintter":
                    text = "Caja " + frmTicket.intTerminal;
                    break;
                case "xxcorresponsal":
                    text = "CORRESPONSAL EVVATO " + frmTicket.corresponsal;
                    break;
                case "xxctls":
                    if (frmTicket.sInputMode.Equals("5"))
                    {
                        text = "CTLS";
                    }
                    break;
                case "xxfii":
                    if (frmTicket.fii != string.Empty && frmTicket.fii !=null)
                    {
                        text = "FII:" +frmTicket.fii ;
                    }
                    else
                    {
                        text = "";
                    }
                    break;
                case "xxcholdern":
                    if (frmTicket.autorizada)
                    {
                        if (frmTicket.sCardholder == "")
                        {
                            text = "xx";
                        }
                        text = frmTicket.sCardholder;
                    }
                    else
                    {
                        text = "";
                    }
                    break;
                case "xxcholdernc":
                    if (frmTicket.autorizada)
                    {
                        if (frmTicket.sCardholder == "")
                        {
                            text = "xx";
                        }
                        text = "NOMBRE DEL CLIENTE: " + frmTicket.sCardholder;
                    }
                    break;
                case "xxnumoper":
                    text = "Número de operador: "+ frmTicket.numOper;
                    break;
                // One row per reauthorisation from trnGetResponseValues; the trailing "|" there
                // yields a last empty element, printed as a bare "@lsb|" row.
                case "xxrea":
                    if (frmTicket.sReauths != "" & frmTicket.sReauths != null)
                    {
                        string[] reauths = frmTicket.sReauths.Split('|');
                        text = "FECHA   AUTORIZ.  $  " + Environment.NewLine;
                        foreach (String line in reauths)
                        {
                            text = text + "@lsb|" + line + Environment.NewLine;
                        }
                    }
                    else
                    {
                        text = "";
                    }
                    break; 
                default:
                    text = "";
                    break;
            }


            // Convert.ToInt32 throws if the offset setting is not numeric.
            return String.Empty.PadLeft(Convert.ToInt32(settings.offset)) + text;
        }
        #endregion
        /// <summary>
        /// Loads session and profile from a login reply: terminal configuration, userSession.ID,
        /// and usr_cat_id into userMenu.value. Values shorter than four characters are refused.
        /// Four-character codes turn tips on when their middle two digits are "02", e.g. 1021 or
        /// 2023; longer values are hex masks, and tips follow the PROPINA bit.
        /// </summary>
        private bool procesaLogin(trnResponseValues responseValues, errMessage _errMessage) {
            bool resultado = true;
            // Reset first so tips stay off unless this profile grants them.
            propina.flag = false;
            getTermConfig(responseValues);
            resultado = true;
            userSession.ID = responseValues.trnValues.trn_ses_id;
                //obtenerle su perfil 
                userMenu.value = responseValues.usrValues.usr_cat_id;
                if (userMenu.value.Length < 4)
                {
                    _errMessage.sError = "Usuario sin privilegios para transaccionar, perfil inválido";
                    _errMessage.iTipo = 2;
                    resultado = false;
                }
                else if (userMenu.value.Length == 4)
                {
                    if (userMenu.value.Substring(1, 2) == "02")
                    {
                        propina.flag = true;


                    }
                }
                else
                {
                    
                    availableOperatives permisos = (availableOperatives)Convert.ToUInt32(userMenu.value, 16);
                    if (permisos.HasFlag(availableOperatives.PROPINA))
                    {
                        propina.flag = true;
                    }
                    else
                    {
                        propina.flag = false;
                    }
                }
            return resultado;
        }
        /// <summary>
        /// Finds the stored registration pair in a getKey reply. Name fields (keyN) and value
        /// fields (dataN) come in pairs: the loop notes which key member holds "regkey" and which
        /// holds "calcregkey", strips "key" to get the suffix, and reads the data member with the
        /// same suffix. Example: key2 = "regkey", key5 = "calcregkey" → regkey.code = data2,
        /// regkey.cCode = data5. Without a "regkey" name, regkey is left unchanged.
        /// </summary>
        private void recuperaLlave(trnResponseValues responseValues )
        {
            string regkeyData = string.Empty;
            string regkeyCalc = string.Empty;
            string responseDataData = string.Empty;
            string responseCalcData = string.Empty;
            foreach (trnResponse.respuestaKey value in Enum.GetValues(typeof(trnResponse.respuestaKey)))
            {
                if (responseValues.keyValues[value.ToString()] != null)
                {
                    if (responseValues.keyValues[value.ToString()].ToString() == "regkey")
                    {
                        regkeyData = value.ToString();
                    }
                    if (responseValues.keyValues[value.ToString()].ToString() == "calcregkey")
                    {
                        regkeyCalc = value.ToString();
                    }
                }
            }

            if (regkeyData != string.Empty)
            {
                regkeyData = regkeyData.Replace("key", "");
                regkeyCalc = regkeyCalc.Replace("key", "");
                foreach (trnResponse.respuestaData value in Enum.GetValues(typeof(trnResponse.respuestaData)))
                {
                    if (regkeyData == value.ToString().Replace("data", ""))
                    {
                        responseDataData = responseValues.dataValues[value.ToString()].ToString();
                    }
                    if (regkeyCalc == value.ToString().Replace("data", ""))
                    {
                        responseCalcData = responseValues.dataValues[value.ToString()].ToString();
                    }
                }


                regkey.code = responseDataData;
                regkey.cCode = responseCalcData;
            }
        }
        /// <summary>
        /// Applies a typed card from the request. trn_moto "1" with manual-capture rights puts
        /// number, expiry and, when flag_cvc is "1", the CVC on trnMV with input mode "2", so
        /// pinpadReadCard skips the pinpad. Without rights it returns the error string for the
        /// response; a missing or other trn_moto sets trn_moto "0". An empty return means go ahead;
        /// Convert.ToInt16 throws on non-numeric trn_moto or flag_cvc.
        /// </summary>
        public string informacionTarjetaManual(trnRequestValues requestValues, transacciones transaccion, trnMessageValues trnMV) {
            string _errMessage = string.Empty;

            if (!string.IsNullOrEmpty(requestValues.trn_moto))
            {
                if (Convert.ToInt16(requestValues.trn_moto) == 1)
                {
                    if (tieneCapManual())
                    {
                        trnMV.trn_input_mode = "2";
                        trnMV.trn_card_number = requestValues.trn_card_number;
                        trnMV.flag_cvc = requestValues.flag_cvc;
                        if (Convert.ToInt16(requestValues.flag_cvc) == 1)
                        {
                            trnMV.trn_cvc = requestValues.trn_cvc;
                        }
                        else
                        {
                            trnMV.trn_cvc = "";
                        }
                        trnMV.trn_exp_date = requestValues.trn_exp_date;
                        trnMV.trn_moto = "1";
                    }
                    else {
                        _errMessage = "trn_internal_respcode=-2&trn_msg_host=No tiene asignados privilegios para realizar captura manual.";
                       return _errMessage;
                    }
                }
                else
                {
                    trnMV.trn_moto = "0";
                }
            }
            else { trnMV.trn_moto = "0";}
            return _errMessage;
        }

        /// <summary>
        /// Checks a request against the logged-in profile and returns an error string for the
        /// response, or "" when allowed. The transaction must map to an action name matching a
        /// label from getMenuOptions, compared after the hyphen, trimmed and uppercased, e.g. "2048
        /// - Cancelación" → "CANCELACIÓN". Kinds missing from the switch always fail. The later
        /// checks overwrite the message instead of returning, so only the last failing check's text
        /// is reported.
        /// </summary>
        public string validarPerfil(trnRequestValues requestValues, transacciones transaccion, trnMessageValues trnMV)
        {
            string _errMessage = string.Empty;
            string myAction = string.Empty;
            bool hasAction = false;


            string[] sMenus = getMenuOptions();
            if (sMenus.Length == 0)
            {
                _errMessage = "trn_internal_respcode=-2&trn_msg_host=Usuario sin privilegios para transaccionar, perfil inválido";
                return _errMessage;
            }

            switch (transaccion)
            {
                case transacciones.venta:
                    myAction = "VENTA";
                    break;
                case transacciones.MerchandiseReturn:
                    myAction = "DEVOLUCIÓN";
                    break;
                case transacciones.checkIn:
                    myAction = "CHECK IN";
                    break;
                case transacciones.CancelCheckIn:
                    myAction = "CANCELACIÓN CHECK IN";
                    break;
                case transacciones.reAuthorization:
                    myAction = "REAUTORIZACIÓN";
                    break;
                case transacciones.cancelation:
                    myAction = "CANCELACIÓN";
                    break;
                case transacciones.rePrint:
                    myAction = "REIMPRESIÓN";
                    break;
                case transacciones.noShow:
                    myAction = "NO SHOW";
                    break;
                case transacciones.checkOut:
                    myAction = "CHECK OUT";
                    break;
                case transacciones.depositoAdelantado:
                    myAction = "DEPOSITO ADELANTADO";
                    break;
                case transacciones.adjustTip:
                    myAction = "AJUSTE";
                    break;
                case transacciones.checkOutExpress:
                    myAction = "SALIDA EXPRESS";
                    break;
                case transacciones.cambioCuarto:
                    myAction = "CAMBIO DE CUARTO";
                    break;
                case transacciones.adjustCheckout:
                    myAction = "AJUSTE CHECK OUT";
                    break;
            }

            if (!String.IsNullOrEmpty(myAction)) {
                
                    for (int i = 0; sMenus.Length > i; i++) {
                        // Text after the first hyphen is the label; labels contain no hyphen, so
                        // the whole label is compared.
                        if (sMenus[i].Substring(sMenus[i].IndexOf("-") + 1).Trim().ToUpper().Equals(myAction)) {
                            hasAction = true;
                            break;
                        }
                    }
            }
                    


            if (!hasAction) {
                _errMessage = "trn_internal_respcode=-2&trn_msg_host=Usuario sin privilegios para transaccionar, perfil inválido";
                return _errMessage;
            }

            // Profiles starting with "8" must send an affiliation; all others must not.
            if (userMenu.value.Substring(0, 1).Equals("8"))
            {
                if (String.IsNullOrEmpty(requestValues.trn_mer_id))
                {
                    _errMessage = "trn_internal_respcode=-2&trn_msg_host=Campo de afiliacion faltante";
                }

            }
            else
            {
                if (!String.IsNullOrEmpty(requestValues.trn_mer_id))
                {
                    _errMessage = "trn_internal_respcode=-2&trn_msg_host=Usuario sin privilegios para transaccionar con campo de afiliacion";
                }
            }

            // A dollar profile is a four-digit code starting with "2" or a hex mask with the
            // DOLARES bit.
            bool esPerfilDolares = false;
            if (userMenu.value.Length == 4)
            {
                if (userMenu.value.Substring(0, 1) == "2")
                {
                    esPerfilDolares = true;
                   
                }
            }
            else {
                availableOperatives permisos = (availableOperatives)Convert.ToUInt32(userMenu.value, 16);
                if (permisos.HasFlag(availableOperatives.DOLARES))
                {
                    esPerfilDolares = true;

                }
            }

            // A USD request (840) needs a dollar profile and configured USD merchant and terminal
            // ids; otherwise the pesos-only message is returned.
            if (!String.IsNullOrEmpty(requestValues.trn_cur_id1) && requestValues.trn_cur_id1.Equals("840")) {
                if (!esPerfilDolares) {
                    _errMessage = "trn_internal_respcode=-2&trn_msg_host=Tiene privilegios para transaccionar en dólares, pero no está correctamente configurada la terminal para esa moneda. Solo podrá transaccionar en pesos.";
                }
                else
                {
                    
                    if (String.IsNullOrEmpty(requestValues.settingmerusd_id) || String.IsNullOrEmpty(requestValues.settingterusd_id) ) 
                    {
                        _errMessage = "trn_internal_respcode=-2&trn_msg_host=Tiene privilegios para transaccionar en dólares, pero no está correctamente configurada la terminal para esa moneda. Solo podrá transaccionar en pesos.";
                    }
                }
            };

            return _errMessage;
        }


        /// <summary>
        /// Advances or resets the cipher counter ConfigApp/conCifradosF in the encrypted
        /// configuration. An empty or "0" value means the counter is off and nothing is written.
        /// Otherwise it stores value + 1, or 0 when reset is true, as two digits: "07" → "08",
        /// reset → "00". Because "00" is not "0", a reset counter stays active and the next
        /// increment gives "01". capXCheckConsecutivo reads it through getContCifrados.
        /// </summary>
        public void incrementaContadorCyph(bool reset) {
            string result = "";
            long consTmp = 0;


            //Se abre el archivo de configuración para obtener las configuraciones
            XmlDocument xmlDoc = new System.Xml.XmlDocument();
            String pathAppConfig = settings.filesPath;
            settings.DecryptFile(pathAppConfig + "\\AppConfigEncryp.xml", pathAppConfig + "\\AppConfig.xml");
            xmlDoc.Load(pathAppConfig + "\\AppConfig.xml");

            XmlNode node = xmlDoc.SelectSingleNode("ConfigApp/conCifradosF");
            result = node.InnerText;
            if (result.Equals("") || result.Equals("0"))
            {
                return;
            }
            consTmp = Int64.Parse(result);
            consTmp++;
            if (reset)
            {
                consTmp = 0;
            }

            node.InnerText = consTmp.ToString("00");
            xmlDoc.Save(pathAppConfig + "\\AppConfig.xml");
            result = formatString(result, "0", 5, true);
            result += digitVerificator(result);
            settings.EncryptFile(pathAppConfig + "\\AppConfig.xml", pathAppConfig + "\\AppConfigEncryp.xml");

        }
        /// <summary>
        /// Flips the stored capX setting between "0" and "1" and mirrors it in pinpadStatus.capX;
        /// any stored value other than "0" is treated as on and turned off.
        /// </summary>
        public void toggleCapX()
        {
            if (settings.getXMLValue("capX") == "0")
            {
                settings.setXMLValue("capX", "1");
                pinpadStatus.capX = true;
            }
            else
            {
                settings.setXMLValue("capX", "0");
                pinpadStatus.capX = false;
            }
        }

        /// <summary>
        /// Writes the cipher counter into the EZ token: unless the counter is "00", the two
        /// characters at zero-based positions 36–37 are replaced by it, e.g. counter "03" puts "03"
        /// there. The token must be at least 38 characters long. pinpadReadCard then substitutes
        /// the rewritten token into the raw pinpad result.
        /// </summary>
        public string capXCheckConsecutivo(string tokenEZ)
        {
            string constmp = "";
            constmp = getContCifrados();
            if (constmp != "00")
            {
                tokenEZ = tokenEZ.Substring(0, 36) + constmp + tokenEZ.Substring(38);
            }
            
            return tokenEZ;

        }
        /// <summary>
        /// Initialises pinpad keys for capX when the stored init flag is 0; a pending capXinitKeys
        /// request from interpretaRespuesta first resets that flag to 0. The pinpad's
        /// Inicializacion answer becomes the card token of a keyInit message (input mode 9, amount
        /// 0) sent through pinpadReadCard, and interpretaRespuesta pushes token EX from the reply
        /// back to the pinpad. An answer of "50" or of one character or less switches capX off.
        /// Each outcome sets the init flag to 1; errors end in manageException on a local
        /// errMessage.
        /// </summary>
        public void actualizaLlaves(trnRequestValues requestValues)
        {
            uSettings.LogEvent("Actualizando llaves", EventLogEntryType.Information);
            trnMessageValues trnMV = new trnMessageValues();
            cardData cdata = new cardData();
            trnMessageValues.camposTRN campos = 0;
            transacciones transaccion = 0;
            GPAY ctx = new GPAY();


            trnMV.HOST = requestValues.settinghost;
            trnMV.PORT = requestValues.settingport;
            trnMV.ter_id = requestValues.settingter_id;
            trnMV.mer_id = requestValues.settingmer_id;
            trnMV.terUSD_id = requestValues.settingterusd_id;
            trnMV.merUSD_id = requestValues.settingmerusd_id;
            trnMV.puertoCom = requestValues.settingpuertocom;
            trnMV.TIMEOUT = requestValues.settingtimeout;
            trnMV.WSFiltrosBM = requestValues.settingwsfiltrosbm;
            trnMV.llave = requestValues.settingllave;

            // setCtxConn fills termConnSettings, whose host, port, timeout and ids are reused on
            // the context further down.
            setCtxConn(ctx, trnMV);

            if (capXinitKeys.flag)
            {
                this.setKeyInitDone(0);
            }

            errMessage _errMessage = new errMessage();
            int inicializado = getKeyInitDone();

           
            if (!settings.capX)
            {
                pinpadStatus.capX = false;
            }
            else
            {
                pinpadStatus.capX = true;
            }
            

                try
                {

                    

                    if (inicializado == 0)
                    {
                        string resultado = "";
                        int count = 0;
                        bool flag = false;
                        // capX is switched on in the stored settings before the pinpad is asked,
                        // and switched off again if it declines.
                        settings.setXMLValue("capX", "1");
                        trnMV.trn_input_mode = "9";//inicializacion de llaves
                        trnMV.trn_card_number = "4931610259645317";
                        trnMV.trn_internal_mer_id = requestValues.mer_id;
                        trnMV.trn_internal_ter_id = requestValues.ter_id;
                        trnMV.trn_amount = "0.0";
                        trnMV.trn_capx ="1";
                        trnMV.trn_token_ER = string.Empty;
                        trnMV.trn_token_EX = string.Empty;
                        trnMV.trn_internal_trace = getConsecutivo();
                        trnMV.trn_cur_id1 = "484";
                        trnMV.trn_qty_pay = "1";
                        trnMV.trn_type_id = "60";
                        trnMV.trn_subtype_id = "0";
                        trnMV.trn_ukey = requestValues.ter_id + trnMV.trn_internal_trace;
                        while (!flag)
                        {
                            count++;
                            resultado = pinpad.Inicializacion(settings.settingippinpad);//IP
                            if (resultado != "50")
                            {
                                cdata.token = resultado;
                                
                                // An answer of one character or less means the pinpad offers no
                                // key data, so capX is turned off and initialisation counts as
                                // done.
                                if (resultado.Length <= 1)
                                {
                                    settings.setXMLValue("capX", "0");
                                    pinpadStatus.capX = false;
                                    this.setKeyInitDone(1);
                                    return;
                                }
                                pinpadStatus.capX = true;
                                ctx.SetAttribute("HOST", termConnSettings.host);
                                ctx.SetAttribute("PORT", termConnSettings.port);
                                ctx.SetAttribute("TIMEOUT", termConnSettings.timeout);
                                trnMV.trn_internal_mer_id = termConnSettings.mer_id;
                                trnMV.trn_internal_ter_id = termConnSettings.ter_id;
                                // keyInit skips card reading and sessions, so fillTrnMV keeps
                                // input mode 9 and sends cdata.token as trn_emv_icc.
                                transaccion = transacciones.keyInit;
                                campos = clsDefineMensajes.defineTransaccion(transaccion);

                                ctx.TCP_Open();
                                // A failed exchange still marks initialisation done and then
                                // throws to the catch below.
                                if (!pinpadReadCard(requestValues, transaccion, campos, trnMV, ctx, _errMessage, cdata))
                                {
                                    setErrMsg(_errMessage);
                                    ctx.TCP_Close();
                                    this.setKeyInitDone(1);
                                    if (count > 10)
                                    {
                                        flag = true;
                                    }
                                    throw new ArgumentException("Error al ejecutar la operación", "login");


                                }
                                pinpadStatus.capX = true;
                                flag = true;
                                this.setKeyInitDone(1);
                                ctx.TCP_Close();
                            }
                            else
                            {
                                flag = true;
                                settings.setXMLValue("capX", "0");
                                pinpadStatus.capX = false;
                                this.setKeyInitDone(1);
                                return;
                            }


                        }

                    }

                    uSettings.LogEvent("Actualización de llaves completada exitosamente.", EventLogEntryType.Information);

                }

                catch (Exception ex)
                {
                    uSettings.LogEvent("No se pudo completar la actualización de llaves.", EventLogEntryType.Warning);
                    manageException(ex, _errMessage);
                }

        }
        /// <summary>
        /// Writes flag into ConfigApp/inicializado, 0 meaning keys still to be initialised and 1
        /// meaning done, using the decrypt, edit, encrypt order of the other accessors.
        /// </summary>
        public void setKeyInitDone(int flag) {
            XmlDocument xmlDoc = new System.Xml.XmlDocument ();
            String pathAppConfig = settings.filesPath;
            settings.DecryptFile(pathAppConfig + "\\AppConfigEncryp.xml", pathAppConfig + "\\AppConfig.xml");
            xmlDoc.Load(pathAppConfig + "\\AppConfig.xml");

            XmlNode node = xmlDoc.SelectSingleNode("ConfigApp/inicializado");

            node.InnerText = Convert.ToString(flag);
            xmlDoc.Save(pathAppConfig + "\\AppConfig.xml");
            settings.EncryptFile(pathAppConfig + "\\AppConfig.xml", pathAppConfig + "\\AppConfigEncryp.xml");

        }
        /// <summary>
        /// Returns the cipher counter text, or "" when it is empty or "0" (counter off).
        /// </summary>
        public string getContCifrados()
        {
            string result = "";
            //Se abre el archivo de configuración para obtener las configuraciones
            XmlDocument xmlDoc = new System.Xml.XmlDocument();
            String pathAppConfig = settings.filesPath;
            settings.DecryptFile(pathAppConfig + "\\AppConfigEncryp.xml", pathAppConfig + "\\AppConfig.xml");
            xmlDoc.Load(pathAppConfig + "\\AppConfig.xml");

            XmlNode node = xmlDoc.SelectSingleNode("ConfigApp/conCifradosF");
            result = node.InnerText;
            if (result.Equals("") || result.Equals("0"))
            {
                return "";
            }
            settings.EncryptFile(pathAppConfig + "\\AppConfig.xml", pathAppConfig + "\\AppConfigEncryp.xml");
            return result;

        }
        /// <summary>
        /// Reads ConfigApp/inicializado; Convert.ToInt32 throws FormatException if the node is
        /// empty or non-numeric.
        /// </summary>
        public int getKeyInitDone()
        {
            //Se abre el archivo de configuración para obtener las configuraciones
            XmlDocument xmlDoc = new System.Xml.XmlDocument();
            String pathAppConfig = settings.filesPath;
            settings.DecryptFile(pathAppConfig + "\\AppConfigEncryp.xml", pathAppConfig + "\\AppConfig.xml");
            xmlDoc.Load(pathAppConfig + "\\AppConfig.xml");

            XmlNode node = xmlDoc.SelectSingleNode("ConfigApp/inicializado");
            var result = node.InnerText;
            settings.EncryptFile(pathAppConfig + "\\AppConfig.xml", pathAppConfig + "\\AppConfigEncryp.xml");
            return Convert.ToInt32(result);
        }
        #endregion

        /// <summary>
        /// Raw operation text copied from the GPAY context after each authorize; returnCadena
        /// parses it.
        /// </summary>
        public string TipOperation {
            get { return this.tipoOperacion; }
            set { this.tipoOperacion = value; }
        }

        /// <summary>
        /// Recovers the transaction kind from TipOperation text containing, e.g., "trn_type_id=61"
        /// and "trn_subtype_id=0", which getResponseTransaccion maps to venta, and stores it in
        /// transaccionOperativa for reprint tickets.
        /// </summary>
        public void returnCadena()
        {
            string expressionType = @"(trn_type_id=[0-9]{1,10})";
            string expressionSubType = @"(trn_subtype_id=[0-9]{1,10})";
            string valueType = "";
            string valueSubType = "";
            
            valueType =returnvalueTRN(expressionType);
            valueSubType= returnvalueTRN(expressionSubType);
            this.transaccionOperativa = getResponseTransaccion(valueType,valueSubType);
        }

        /// <summary>
        /// Returns the digits after '=' from the last match of expresionValue in TipOperation. With
        /// no match it returns "", since IndexOf gives -1 and Substring(0) keeps the empty text.
        /// </summary>
        public string returnvalueTRN(string expresionValue)
        {
            string valorTRN = "";
            foreach (System.Text.RegularExpressions.Capture captura in System.Text.RegularExpressions.Regex.Matches(TipOperation, expresionValue))
            {
                valorTRN = captura.Value;
            }
            valorTRN = valorTRN.Substring(valorTRN.IndexOf('=') + 1);
            return valorTRN;
        }
        #endregion
    }
}
