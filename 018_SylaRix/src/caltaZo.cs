/*
 * Turns point-of-sale requests from a COM client into pinpad and host exchanges and returns each
 * result as a text string of "name=value" pairs joined by "&". Most card operations follow one
 * path. Configuration is copied from the request into a fresh trnMessageValues, opsplogin runs,
 * and the profile and manual-card checks may end the call early. Then the connection opens,
 * myFuncs.pinpadReadCard talks to the pinpad and host, the connection closes, and imprimeTicket
 * builds the answer. The instance fields myFuncs, _errMessage and cdata carry state between login,
 * the read and error formatting, so login has to run before any other myFuncs call in an
 * operation. A denied read fills strRespuesta and then throws, and the catch block returns that
 * prepared text.
 */
using System;
using System.IO;
using System.Text;

namespace SylaRix
{
    /// <summary>
    /// Clase Caltazo
    /// <para>Definicióon de las operaciones de punto de venta.</para> 
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("6F1D2C3B-8A4E-4F5D-B7C9-2E1A0D3F4B85")]
    [System.Runtime.InteropServices.ProgId("SylaRix.Caltazo")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class Caltazo : ComSylaRix
    {
        /// <summary>
        /// Event source name used by LogEvent and by the direct EventLog writes in the catch
        /// blocks. CreateEventSource registers it under sLog the first time LogEvent needs it.
        /// </summary>
        public static string sSource = "caltaZoService";
        /// <summary>
        /// Windows event log that the sSource source is registered under when LogEvent finds the
        /// source missing.
        /// </summary>
        public static string sLog = "Application";

        /// <summary>
        /// Every operation on one Caltazo instance shares and overwrites these fields, and login even
        /// replaces myFuncs. An instance should therefore run one operation at a time, or two calls
        /// would read each other's pinpad helper, error and card data.
        /// </summary>
        private funcionesPinpad myFuncs;
        /// <summary>
        /// Shared error slot. login and myFuncs write an error code into iError and a "code:text"
        /// string into sError, for example "-2:Usuario sin privilegios para transaccionar, perfil
        /// inválido". Every denial branch splits sError on ':' to build trn_internal_respcode and
        /// trn_msg_host, so whatever writes it must keep that colon-separated shape.
        /// </summary>
        private errMessage _errMessage = new errMessage();
        /// <summary>
        /// Card data for the current operation. Each operation clears it after a successful login.
        /// pinpadReadCard fills it, and it is flagged autorizada just before imprimeTicket reads it
        /// to build the ticket fields. login also receives it, so login can change it before the
        /// operation clears it.
        /// </summary>
        private cardData cdata = new cardData();
        private string user = string.Empty;
        private Utility Utilities;
        private Transinpinpad sinpinpad = new Transinpinpad();
        /// <summary>
        /// Result of the most recent login attempt. opsplogin and opcpiniciallave overwrite it on
        /// every call, so it describes only the latest operation and not a lasting session.
        /// </summary>
        internal bool isLoginOK = false;

        /// <summary>
        /// Settings reader used only by LogEvent to look up the "eventViewer" switch on every call.
        /// </summary>
        AppSettings appSetting = new AppSettings();

        /// <summary>
        /// Constructor de la clase Caltazo.
        /// </summary>
        public Caltazo()
        {
        }

        /// <summary>
        /// Función para grabar en el log el mensaje indicado.
        /// </summary>
        /// <param name="cadena">Texto a grabar.</param>
        public static void log(string cadena)
        {
            // The log file lives in the folder named by settings.filesPath, joined with a
            // backslash. filesPath() joins the same folder with a forward slash instead.
            string filePath = settings.filesPath + "\\log.txt";
            // When the file is missing it is created empty first. File.AppendText then opens it
            // for the first entry exactly as it does for later ones.
            if (!File.Exists(filePath))
            {
                // File.Create returns an open FileStream. Disposing it at once releases the handle
                // so that AppendText on the next line can open the same file without a sharing
                // conflict.
                File.Create(filePath).Dispose();
                using (StreamWriter w = File.AppendText(filePath))
                {
                    // Each entry starts with a blank line and a header carrying the long time and
                    // the long date, followed by an indented line with the message. A call with
                    // "Exception : boom" therefore adds "Log Entry : <time> <date>" and then "
                    // :Exception : boom".
                    w.Write("\r\nLog Entry : ");
                    w.WriteLine("{0} {1}", DateTime.Now.ToLongTimeString(),
                        DateTime.Now.ToLongDateString());
                    w.WriteLine("  :{0}", cadena);
                    w.Close();
                }
            }
            else
            {
                // Runs when the file already existed. It writes the same three-part entry as the
                // branch above, so both paths produce identical output.
                if (File.Exists(filePath))
                {
                    using (StreamWriter w = File.AppendText(filePath))
                    {
                        w.Write("\r\nLog Entry : ");
                        w.WriteLine("{0} {1}", DateTime.Now.ToLongTimeString(),
                            DateTime.Now.ToLongDateString());
                        w.WriteLine("  :{0}", cadena);
                        w.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Destructor de la clase.
        /// </summary>
        ~Caltazo()
        {
            
        }

        /// <summary>
        /// Writes to the Windows event log only when the "eventViewer" setting reads exactly
        /// "true". The comparison is ordinal and case-sensitive, so "True" or " true" disables
        /// event logging. Nothing is written to log.txt from here, and every type, including the
        /// failures reported by the operations, is passed through as given.
        /// </summary>
        public void LogEvent(string message, System.Diagnostics.EventLogEntryType type = System.Diagnostics.EventLogEntryType.Information)
        {
            if (appSetting.GetPass("eventViewer").Equals("true"))
            {
                // Creating an event source needs administrative rights. The check lets later calls
                // skip creation once the source exists, and the write on the following line uses
                // the same sSource name.
                if (!System.Diagnostics.EventLog.SourceExists(sSource))
                {
                    System.Diagnostics.EventLog.CreateEventSource(sSource, sLog);
                }
                System.Diagnostics.EventLog.WriteEntry(sSource, message, type);
            }
        }

        /// <summary>
        /// Operación de obtención de partes de configuración del pinpad
        /// </summary>
        /// <param name="requestValues">Valores de la transacción a procesar, valores requeridos datos de configuración</param>
        public void opgetconfiguracion(trnRequestValues requestValues)
        {
            // Fills the given request object from stored settings. The two parameterless COM entry
            // points at the end of the class rely on this to turn an empty trnRequestValues into a
            // usable one.
            settings.getConfig(requestValues);
        }

        /// <summary>
        /// Operación de obtención de el directorio donde se levanta el Pinpad y donde se utilizan las llaves
        /// </summary>
        /// <returns>Retorna la ruta donde se levanta el pinpad</returns>
        public string filesPath()
        {
            // Returns the settings folder with a trailing forward slash, so callers can append a
            // file name directly. For a folder "C:\data" the result is "C:\data/".
            return settings.filesPath + "/";
        }

        /// <summary>
        /// Operación de configuración de puerto SCAReceiver y Seleción de la IP ConexionPOS
        /// </summary>
        /// <param name="requestValues">Valores de la transacción a procesar, valores requeridos para la IP, Puerto SCAReceiver y Seleción de la IP ConexionPOS </param>
        public void opsetconfiguracion(trnRequestValues requestValues)
        {
            // Persists the configuration values carried by the request through
            // settings.saveConfig. No result or error is returned to the COM caller from here.
            settings.saveConfig(requestValues);
        }

        public void opsetSocket()
        {
            // Delegates to settings.saveSocket with no arguments, so whatever it stores comes from
            // state already held by settings.
            settings.saveSocket();
        }

        /// <summary>
        /// Operación de inicio de llaves .
        /// </summary>
        /// <param name="requestValues">Valores de la transacción a procesar</param>
        /// <returns>Cadena con los campos resultado de la transacción</returns>
        public string opcpiniciallave(trnRequestValues requestValues)
        {
            // Stays empty on a successful login, so a caller sees an empty string as success and a
            // "trn_internal_respcode=...&trn_msg_host=..." string as failure.
            string strRespuesta = "";

            try
            {
                // This helper is replaced inside login() by the instance that performs the login.
                // The calls after login therefore act on that replacement, while a failure before
                // login leaves this instance for the catch block to use.
                myFuncs = new funcionesPinpad();
                LogEvent("Iniciando proceso de login", System.Diagnostics.EventLogEntryType.Information);

                // Unlike the card operations, this calls login directly instead of opsplogin. The
                // setKeyInitDone call below can therefore run before actualizaLlaves on the
                // instance that just logged in.
                isLoginOK = login(requestValues);

                if (isLoginOK)
                {
                    LogEvent("Login exitoso", System.Diagnostics.EventLogEntryType.Information);
                    // Order matters here. The key-init flag is reset to 0 before actualizaLlaves
                    // runs, so the key update starts from a fresh state. A failure in either call
                    // is not reported in strRespuesta and jumps to the catch block instead.
                    myFuncs.setKeyInitDone(0);
                    myFuncs.actualizaLlaves(requestValues);
                }
                else
                {
                    LogEvent("Login fallido", System.Diagnostics.EventLogEntryType.Information);
                    // setErrMsg receives the shared error object before it is read. The branches
                    // below read iError and sError only after that call.
                    myFuncs.setErrMsg(_errMessage);
                    if (_errMessage.iError != 0)
                    {
                        // sError is expected as "code:text". Splitting "-2:Usuario sin privilegios
                        // para transaccionar, perfil inválido" on ':' gives "-2" and the text,
                        // producing "trn_internal_respcode=-2&trn_msg_host=Usuario sin privilegios
                        // para transaccionar, perfil inválido" after trimming both parts.
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        // With no numeric error recorded, the code -2 is used, and the whole
                        // sError string goes into trn_msg_host unsplit.
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                // Returns "" after a successful login and key update, or the formatted login
                // failure.
                return strRespuesta;
            }
            catch (Exception e)
            {
                // manageException records the exception into _errMessage, and the lines after it
                // read that object. The entry is also written to the event log and to log.txt,
                // whatever the "eventViewer" setting says, because these two calls bypass
                // LogEvent.
                myFuncs.manageException(e, _errMessage);
                System.Diagnostics.EventLog.WriteEntry(sSource, "Exception : " + e.ToString());
                log("Exception : " + e.ToString());
                // A response already prepared in the try block is kept. Otherwise the text is
                // rebuilt from the error that manageException left in _errMessage, using the same
                // "code:text" split as the login-failure path.
                if (string.IsNullOrEmpty(strRespuesta))
                {
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                return strRespuesta;
            }
        }

        /// <summary>
        /// Operación de operación de venta con PinPad
        /// </summary>
        /// <param name="requestValues">Valores de la transacción a procesar</param>
        /// <returns>Cadena con los campos resultado de la transacción</returns>
        public string opcpventa(trnRequestValues requestValues)
        {
            // Sale. The amount, tip, cashback and payment count come from the request. The tip and
            // cashback are filtered so that only positive numbers reach the host, and the result
            // is either the ticket fields from imprimeTicket or a denial string.
            string strRespuesta = "";
            Utilities = new Utility();
            trnMessageValues Messages = new trnMessageValues();
            funcionesPinpad.transacciones trn_type = funcionesPinpad.transacciones.noDefinida;
            // Created before the try so the catch block always has a helper to call
            // manageException on. opsplogin replaces it, and the one left after login does the
            // rest of the work.
            myFuncs = new funcionesPinpad();
            trnMessageValues.camposTRN _camposTrn = trnMessageValues.camposTRN.TRN_SIGNED;
            try
            {
                Messages.clear();

                // Config variables
                Messages.HOST = requestValues.settinghost;
                // Connection and identity settings travel inside the request. Messages is rebuilt
                // from them on every call, so no host, port, terminal or merchant value carries
                // over from a previous operation.
                Messages.PORT = requestValues.settingport;
                Messages.ter_id = requestValues.settingter_id;
                Messages.mer_id = requestValues.settingmer_id;
                Messages.terUSD_id = requestValues.settingterusd_id;
                Messages.merUSD_id = requestValues.settingmerusd_id;
                Messages.puertoCom = requestValues.settingpuertocom;
                Messages.TIMEOUT = requestValues.settingtimeout;
                Messages.WSFiltrosBM = requestValues.settingwsfiltrosbm;
                Messages.llave = requestValues.settingllave;

                double valor;
                // The gateway connection is created per call. It is opened only after all checks
                // pass, just before the pinpad read, and is closed on both the success and the
                // denial paths below.
                talnero.GPAY conn = new talnero.GPAY();

                // Login has to come first. It validates the merchant and terminal ids, refreshes
                // keys through actualizaLlaves, and replaces myFuncs, and every myFuncs call after
                // this point uses the logged-in instance.
                if (opsplogin(requestValues))
                {
                    // Se Asigna Parámetro a variable Global
                    settings.cashback = "1";
                    // Clear error
                    _errMessage.iError = 0;
                    // Clear cardData
                    cdata.clear();
                    // After login, the global cashback switch is set to "1", the error code is
                    // reset to 0 and the card data is cleared. The denial branches below then see
                    // only errors raised during this sale.
                    trn_type = funcionesPinpad.transacciones.venta;
                    // Validación de privilegio de transacción
                    strRespuesta = myFuncs.validarPerfil(requestValues, trn_type, Messages);
                    // validarPerfil returns a non-empty string when the user may not run this
                    // transaction type. That string is returned as it is, before the pinpad is
                    // touched or a trace number is drawn.
                    if (!String.IsNullOrEmpty(strRespuesta))
                        return strRespuesta;
                    //TRN_INDICATOR
                    Messages.trn_qty_pay = requestValues.trn_qty_pay;
                    // Exactly "1" selects plan "0". Any other count, including "01", an empty
                    // string or "3", selects plan "3". A null trn_qty_pay throws here, and the
                    // catch block turns that into an error string.
                    if (requestValues.trn_qty_pay.Equals("1"))   // 1 pago normal
                        Messages.trn_plan_id = "0";
                    else
                        Messages.trn_plan_id = "3";

                    Messages.trn_usr_id = requestValues.trn_usr_id;
                    Messages.trn_cur_id1 = requestValues.trn_cur_id1;
                    Messages.trn_amount = requestValues.trn_amount;

                    // The tip is kept only if it is non-empty, parses as a double and is greater
                    // than zero. "12.50" passes through unchanged, while "-5", "0", "abc" or an
                    // empty string all become "0.00". Parsing uses the current culture, so the
                    // decimal separator follows the machine settings.
                    if (!String.IsNullOrEmpty(requestValues.trn_tip_amount) && double.TryParse(requestValues.trn_tip_amount, out valor) && System.Convert.ToDouble(requestValues.trn_tip_amount) > 0)
                        Messages.trn_tip_amount = requestValues.trn_tip_amount;
                    else
                        Messages.trn_tip_amount = "0.00";

                    // The cashback amount uses the same filter as the tip. Only a positive
                    // parseable value such as "20" is sent, and anything else is sent as "0.00".
                    if (!String.IsNullOrEmpty(requestValues.trn_cashback_amount) && double.TryParse(requestValues.trn_cashback_amount, out valor) && System.Convert.ToDouble(requestValues.trn_cashback_amount) > 0)
                        Messages.trn_cashback_amount = requestValues.trn_cashback_amount;
                    else
                        Messages.trn_cashback_amount = "0.00";

                    // Solo envía una referencia por transacción pero puede ser la referencia1 de requestValues la que contiene la cadena de caracteres para enviar dentro de la
                    // una referencia a MultiPay
                    if (!string.IsNullOrEmpty(requestValues.referenciasTotales))
                        Messages.trn_referencia_1 = requestValues.referenciasTotales;

                    // Currency code "840" (USD in ISO 4217 numeric codes) selects the USD merchant
                    // and terminal ids. Every other code, including an empty one, uses the default
                    // pair. The comparison is exact, so " 840" takes the default pair.
                    if (requestValues.trn_cur_id1.Equals("840"))
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmerusd_id;
                        Messages.trn_internal_ter_id = requestValues.settingterusd_id;
                    }
                    else
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmer_id;
                        Messages.trn_internal_ter_id = requestValues.settingter_id;
                    }
                    // A new trace number is drawn for each sale and written back into
                    // requestValues as well as Messages. The caller's request object therefore
                    // leaves this call carrying the trace that was sent.
                    requestValues.trn_referencia_trace = myFuncs.getNumeroSeguimiento();

                    Messages.trn_referencia_trace = (requestValues.trn_referencia_trace);

                    // When the first character of userMenu.value is "8", the merchant id chosen
                    // above is replaced by the one in the request, and the terminal id stays as
                    // chosen. userMenu.value needs at least one character, because Substring(0, 1)
                    // throws on an empty string and the call then ends in the catch block.
                    if (userMenu.value.Substring(0, 1).Equals("8"))
                        Messages.trn_internal_mer_id = requestValues.trn_mer_id;

                    // A non-empty return ends the operation with that string before any connection
                    // is opened. Empty means the request may proceed to the pinpad.
                    strRespuesta = myFuncs.informacionTarjetaManual(requestValues, trn_type, Messages);
                    if (!String.IsNullOrEmpty(strRespuesta))
                        return strRespuesta;
                    // The transaction type and the connection context are handed to the helper
                    // before the field set is defined and the read starts, so the read sees this
                    // call's connection and message.
                    myFuncs.setTrnType(trn_type, Messages);
                    myFuncs.setCtxConn(conn, Messages);

                    // The set of message fields that the read sends for this transaction type is
                    // looked up from the type alone.
                    _camposTrn = clsDefineMensajes.defineTransaccion(trn_type);

                    // The connection opens only if it is not already connected. The return value
                    // of TCP_Open is not checked here, so an open failure shows up through
                    // pinpadReadCard.
                    if (!conn.isConnected())
                        conn.TCP_Open();
                    // The pinpad and host exchange. It fills Messages with the host response,
                    // _errMessage with any error and cdata with card details, and a false return
                    // means the sale was not approved.
                    if (!myFuncs.pinpadReadCard(requestValues, trn_type, _camposTrn, Messages, conn, _errMessage, cdata))
                    {
                        myFuncs.setErrMsg(_errMessage);
                        if (conn.isConnected())
                            conn.TCP_Close();
                        // The denial code and text are chosen in order: a recorded iError first,
                        // split as "code:text"; then a response code set by the host in Messages;
                        // and last the fixed code "-2" with the raw sError.
                        // getCamposTransaccionDenegada formats whichever pair is chosen.
                        if (_errMessage.iError != 0)
                        {
                            string[] errMessage = _errMessage.sError.Split(':');
                            strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, errMessage[0].ToString().Trim(), errMessage[1].ToString().Trim());
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Messages.trn_internal_respcode))
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, Messages.trn_internal_respcode, Messages.trn_msg_host);
                            else
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, "-2", _errMessage.sError);
                        }
                        // The exception is how a denial leaves the try block. The catch below
                        // keeps the strRespuesta prepared just above and logs the denial, and the
                        // parameter name only labels the exception.
                        throw new ArgumentException(_errMessage.sError, "venta");
                    }
                    // Reached only after an approved read. The connection closes before the ticket
                    // is built, so imprimeTicket works without it.
                    if (conn.isConnected())
                        conn.TCP_Close();
                    // cdata is marked authorized right before imprimeTicket reads it. That flag is
                    // the only change to cdata between the read and the ticket.
                    cdata.autorizada = true;
                    strRespuesta = myFuncs.imprimeTicket(cdata, Messages, trn_type);
                }
                else
                {
                    // Login failed. The reply is built from _errMessage as
                    // "trn_internal_respcode=<code>&trn_msg_host=<text>". Plain formatting is used
                    // here and not getCamposTransaccionDenegada, because no transaction type has
                    // been set yet.
                    myFuncs.setErrMsg(_errMessage);
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                return strRespuesta;
            }
            catch (Exception e)
            {
                // Logged at Information level like every other message in this class, and only
                // when the eventViewer switch is on.
                LogEvent("Operación Denegada", System.Diagnostics.EventLogEntryType.Information);
                myFuncs.manageException(e, _errMessage);
                // A denial thrown from the read branch arrives with strRespuesta already filled,
                // and that text is returned unchanged. Only unexpected exceptions, such as a parse
                // failure or an empty userMenu.value, fall through to building a reply from
                // manageException's result.
                if (string.IsNullOrEmpty(strRespuesta))
                {
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                // Logs the final error text after manageException has updated it, so the event log
                // shows the same sError the reply was built from.
                LogEvent("Excepción: " + _errMessage.sError, System.Diagnostics.EventLogEntryType.Information);
                return strRespuesta;
            }
        }

        /// <summary>
        /// Operación de operación de no show con PinPad
        /// </summary>
        /// <param name="requestValues">Valores de la transacción a procesar</param>
        /// <returns>Cadena con los campos resultado de la transacción</returns>
        public string opcpnoshow(trnRequestValues requestValues)
        {
            // No-show charge. It follows the sale flow with trn_type noShow, sends no tip or
            // cashback fields, and takes the plan from the payment count in the same way.
            string strRespuesta = "";
            Utilities = new Utility();
            trnMessageValues Messages = new trnMessageValues();
            funcionesPinpad.transacciones trn_type = funcionesPinpad.transacciones.noDefinida;
            myFuncs = new funcionesPinpad();
            trnMessageValues.camposTRN _camposTrn = trnMessageValues.camposTRN.TRN_SIGNED;
            try
            {
                Messages.clear();

                // Config variables
                Messages.HOST = requestValues.settinghost;
                Messages.PORT = requestValues.settingport;
                Messages.ter_id = requestValues.settingter_id;
                Messages.mer_id = requestValues.settingmer_id;
                Messages.terUSD_id = requestValues.settingterusd_id;
                Messages.merUSD_id = requestValues.settingmerusd_id;
                Messages.puertoCom = requestValues.settingpuertocom;
                Messages.TIMEOUT = requestValues.settingtimeout;
                Messages.WSFiltrosBM = requestValues.settingwsfiltrosbm;
                Messages.llave = requestValues.settingllave;

                talnero.GPAY conn = new talnero.GPAY();

                if (opsplogin(requestValues))
                {
                    // Se Asigna Parámetro a variable Global
                    settings.cashback = "1";
                    // Clear error
                    _errMessage.iError = 0;
                    // Clear cardData
                    cdata.clear();

                    // From this point the same type value drives profile validation, setTrnType,
                    // the field set from defineTransaccion and the ticket or denial formatting.
                    trn_type = funcionesPinpad.transacciones.noShow;
                    strRespuesta = myFuncs.validarPerfil(requestValues, trn_type, Messages);
                    if (!String.IsNullOrEmpty(strRespuesta))
                        return strRespuesta;
                    //TRN_INDICATOR
                    Messages.trn_qty_pay = requestValues.trn_qty_pay;
                    if (requestValues.trn_qty_pay.Equals("1"))   // 1 pago normal
                        Messages.trn_plan_id = "0";
                    else
                        Messages.trn_plan_id = "3";

                    Messages.trn_usr_id = requestValues.trn_usr_id;
                    Messages.trn_cur_id1 = requestValues.trn_cur_id1;
                    // The amount is copied as text without parsing or reformatting. Whatever
                    // string the caller sends, such as "100" or "100.5", goes to the host
                    // unchanged.
                    Messages.trn_amount = requestValues.trn_amount;

                    // Solo envía una referencia por transacción pero puede ser la referencia1 de requestValues la que contiene la cadena de caracteres para enviar dentro de la
                    // una referencia a MultiPay
                    if (!string.IsNullOrEmpty(requestValues.referenciasTotales))
                        Messages.trn_referencia_1 = requestValues.referenciasTotales;

                    if (requestValues.trn_cur_id1.Equals("840"))
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmerusd_id;
                        Messages.trn_internal_ter_id = requestValues.settingterusd_id;
                    }
                    else
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmer_id;
                        Messages.trn_internal_ter_id = requestValues.settingter_id;
                    }

                    requestValues.trn_referencia_trace = myFuncs.getNumeroSeguimiento();

                    Messages.trn_referencia_trace = (requestValues.trn_referencia_trace);

                    if (userMenu.value.Substring(0, 1).Equals("8"))
                        Messages.trn_internal_mer_id = requestValues.trn_mer_id;

                    strRespuesta = myFuncs.informacionTarjetaManual(requestValues, trn_type, Messages);
                    if (!String.IsNullOrEmpty(strRespuesta))
                        return strRespuesta;
                    myFuncs.setTrnType(trn_type, Messages);
                    myFuncs.setCtxConn(conn, Messages);

                    _camposTrn = clsDefineMensajes.defineTransaccion(trn_type);

                    if (!conn.isConnected())
                        conn.TCP_Open();
                    if (!myFuncs.pinpadReadCard(requestValues, trn_type, _camposTrn, Messages, conn, _errMessage, cdata))
                    {
                        myFuncs.setErrMsg(_errMessage);
                        if (conn.isConnected())
                            conn.TCP_Close();
                        if (_errMessage.iError != 0)
                        {
                            string[] errMessage = _errMessage.sError.Split(':');
                            strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, errMessage[0].ToString().Trim(), errMessage[1].ToString().Trim());
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Messages.trn_internal_respcode))
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, Messages.trn_internal_respcode, Messages.trn_msg_host);
                            else
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, "-2", _errMessage.sError);
                        }
                        // As in the sale, throwing moves the prepared denial text into the catch
                        // block, which returns it instead of rebuilding it.
                        throw new ArgumentException(_errMessage.sError, "noshow");
                    }
                    if (conn.isConnected())
                        conn.TCP_Close();
                    cdata.autorizada = true;
                    strRespuesta = myFuncs.imprimeTicket(cdata, Messages, trn_type);
                }
                else
                {
                    myFuncs.setErrMsg(_errMessage);
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                return strRespuesta;
            }
            catch (Exception e)
            {
                LogEvent("Operación Denegada", System.Diagnostics.EventLogEntryType.Information);
                myFuncs.manageException(e, _errMessage);
                if (string.IsNullOrEmpty(strRespuesta))
                {
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                LogEvent("Excepción: " + _errMessage.sError, System.Diagnostics.EventLogEntryType.Information);
                return strRespuesta;
            }
        }

        /// <summary>
        /// Operación de operación de depósito adelantado con PinPad
        /// </summary>
        /// <param name="requestValues">Valores de la transacción a procesar</param>
        /// <returns>Cadena con los campos resultado de la transacción</returns>
        public string opcpdepositoAdelantado(trnRequestValues requestValues)
        {
            // Advance deposit. It runs the same steps as the no-show charge, with trn_type
            // depositoAdelantado, and the amount and payment plan come straight from the request.
            string strRespuesta = "";
            Utilities = new Utility();
            trnMessageValues Messages = new trnMessageValues();
            funcionesPinpad.transacciones trn_type = funcionesPinpad.transacciones.noDefinida;
            myFuncs = new funcionesPinpad();
            trnMessageValues.camposTRN _camposTrn = trnMessageValues.camposTRN.TRN_SIGNED;
            try
            {
                Messages.clear();

                // Config variables
                Messages.HOST = requestValues.settinghost;
                Messages.PORT = requestValues.settingport;
                Messages.ter_id = requestValues.settingter_id;
                Messages.mer_id = requestValues.settingmer_id;
                Messages.terUSD_id = requestValues.settingterusd_id;
                Messages.merUSD_id = requestValues.settingmerusd_id;
                Messages.puertoCom = requestValues.settingpuertocom;
                Messages.TIMEOUT = requestValues.settingtimeout;
                Messages.WSFiltrosBM = requestValues.settingwsfiltrosbm;
                Messages.llave = requestValues.settingllave;

                talnero.GPAY conn = new talnero.GPAY();

                if (opsplogin(requestValues))
                {
                    // Se Asigna Parámetro a variable Global
                    settings.cashback = "1";
                    // Clear error
                    _errMessage.iError = 0;
                    // Clear cardData
                    cdata.clear();
                    // Login has already reset iError and cleared cdata at this point, so a denial
                    // below reports only errors raised during this deposit.
                    trn_type = funcionesPinpad.transacciones.depositoAdelantado;
                    strRespuesta = myFuncs.validarPerfil(requestValues, trn_type, Messages);
                    if (!String.IsNullOrEmpty(strRespuesta))
                        return strRespuesta;
                    // TRN_INDICATOR
                    Messages.trn_qty_pay = requestValues.trn_qty_pay;
                    if (requestValues.trn_qty_pay.Equals("1"))   // 1 pago normal
                        Messages.trn_plan_id = "0";
                    else
                        Messages.trn_plan_id = "3";

                    Messages.trn_usr_id = requestValues.trn_usr_id;
                    Messages.trn_cur_id1 = requestValues.trn_cur_id1;
                    Messages.trn_amount = requestValues.trn_amount;

                    // Solo envía una referencia por transacción pero puede ser la referencia1 de requestValues la que contiene la cadena de caracteres para enviar dentro de la
                    // una referencia a MultiPay
                    if (!string.IsNullOrEmpty(requestValues.referenciasTotales))
                        Messages.trn_referencia_1 = requestValues.referenciasTotales;

                    if (requestValues.trn_cur_id1.Equals("840"))
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmerusd_id;
                        Messages.trn_internal_ter_id = requestValues.settingterusd_id;
                    }
                    else
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmer_id;
                        Messages.trn_internal_ter_id = requestValues.settingter_id;
                    }

                    requestValues.trn_referencia_trace = myFuncs.getNumeroSeguimiento();

                    Messages.trn_referencia_trace = (requestValues.trn_referencia_trace);

                    if (userMenu.value.Substring(0, 1).Equals("8"))
                        Messages.trn_internal_mer_id = requestValues.trn_mer_id;

                    strRespuesta = myFuncs.informacionTarjetaManual(requestValues, trn_type, Messages);
                    if (!String.IsNullOrEmpty(strRespuesta))
                        return strRespuesta;
                    myFuncs.setTrnType(trn_type, Messages);
                    myFuncs.setCtxConn(conn, Messages);

                    _camposTrn = clsDefineMensajes.defineTransaccion(trn_type);

                    if (!conn.isConnected())
                        conn.TCP_Open();
                    if (!myFuncs.pinpadReadCard(requestValues, trn_type, _camposTrn, Messages, conn, _errMessage, cdata))
                    {
                        myFuncs.setErrMsg(_errMessage);
                        if (conn.isConnected())
                            conn.TCP_Close();
                        if (_errMessage.iError != 0)
                        {
                            string[] errMessage = _errMessage.sError.Split(':');
                            strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, errMessage[0].ToString().Trim(), errMessage[1].ToString().Trim());
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Messages.trn_internal_respcode))
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, Messages.trn_internal_respcode, Messages.trn_msg_host);
                            else
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, "-2", _errMessage.sError);
                        }
                        // The denial text is set just above. The exception exists so that the
                        // catch block can log it and return it as the reply.
                        throw new ArgumentException(_errMessage.sError, "Deposito adelantado");
                    }
                    if (conn.isConnected())
                        conn.TCP_Close();
                    cdata.autorizada = true;
                    strRespuesta = myFuncs.imprimeTicket(cdata, Messages, trn_type);
                }
                else
                {
                    myFuncs.setErrMsg(_errMessage);
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                return strRespuesta;
            }
            catch (Exception e)
            {
                LogEvent("Operación Denegada", System.Diagnostics.EventLogEntryType.Information);
                myFuncs.manageException(e, _errMessage);
                if (string.IsNullOrEmpty(strRespuesta))
                {
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                LogEvent("Excepción: " + _errMessage.sError, System.Diagnostics.EventLogEntryType.Information);
                return strRespuesta;
            }
        }

        /// <summary>
        /// Operación de devolución de un cargo con PinPad.
        /// </summary>
        /// <param name="requestValues">Valores de la transacción a procesar</param>
        /// <returns>Cadena con los campos resultado de la transacción.</returns>
        public string opcpdevolucion(trnRequestValues requestValues)
        {
            // Refund of an earlier charge, identified by the original transaction id and
            // authorization code. The message configuration is filled before the try, so an
            // exception while copying those values reaches the COM caller instead of becoming a
            // reply string.
            string strRespuesta = "";
            Utilities = new Utility();
            trnMessageValues Messages = new trnMessageValues();
            funcionesPinpad.transacciones trn_type = funcionesPinpad.transacciones.noDefinida;
            myFuncs = new funcionesPinpad();
            trnMessageValues.camposTRN _camposTrn = trnMessageValues.camposTRN.TRN_SIGNED;
            // These assignments run outside the try/catch, unlike in the other operations.
            Messages.clear();

            // Config variables
            Messages.HOST = requestValues.settinghost;
            Messages.PORT = requestValues.settingport;
            Messages.ter_id = requestValues.settingter_id;
            Messages.mer_id = requestValues.settingmer_id;
            Messages.terUSD_id = requestValues.settingterusd_id;
            Messages.merUSD_id = requestValues.settingmerusd_id;
            Messages.puertoCom = requestValues.settingpuertocom;
            Messages.TIMEOUT = requestValues.settingtimeout;
            Messages.WSFiltrosBM = requestValues.settingwsfiltrosbm;
            Messages.llave = requestValues.settingllave;

            talnero.GPAY conn = new talnero.GPAY();
            try
            {
                if (opsplogin(requestValues))
                {
                    // Clear error
                    _errMessage.iError = 0;
                    // Clear cardData
                    cdata.clear();
                    trn_type = funcionesPinpad.transacciones.MerchandiseReturn;
                    strRespuesta = myFuncs.validarPerfil(requestValues, trn_type, Messages);
                    if (!String.IsNullOrEmpty(strRespuesta))
                        return strRespuesta;
                    // A refund always uses one payment with plan "0" and a zero tip, whatever the
                    // request carries in those fields. Only the amount is taken from the caller.
                    Messages.trn_amount = requestValues.trn_amount;
                    Messages.trn_tip_amount = "0.00";
                    Messages.trn_qty_pay = "1";
                    Messages.trn_plan_id = "0";
                    // op_trn_search is fixed at "2" for refunds. No other operation in this class
                    // sets it.
                    Messages.op_trn_search = "2";

                    // The original transaction id and its authorization code identify the charge
                    // to be returned, and both are copied as given.
                    Messages.trn_orig_id = requestValues.trn_orig_id;
                    Messages.trn_auth_code = requestValues.trn_auth_code;



                    Messages.trn_cur_id1 = requestValues.trn_cur_id1;
                    Messages.trn_usr_id = requestValues.trn_usr_id;

                    // Solo envía una referencia por transacción pero puede ser la referencia1 de requestValues la que contiene la cadena de caracteres para enviar dentro de la
                    // una referencia a MultiPay
                    if (!string.IsNullOrEmpty(requestValues.referenciasTotales))
                        Messages.trn_referencia_1 = requestValues.referenciasTotales;

                    if (requestValues.trn_cur_id1.Equals("840"))
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmerusd_id;
                        Messages.trn_internal_ter_id = requestValues.settingterusd_id;
                    }
                    else
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmer_id;
                        Messages.trn_internal_ter_id = requestValues.settingter_id;
                    }

                    requestValues.trn_referencia_trace = myFuncs.getNumeroSeguimiento();

                    Messages.trn_referencia_trace = (requestValues.trn_referencia_trace);

                    if (userMenu.value.Substring(0, 1).Equals("8"))
                        Messages.trn_internal_mer_id = requestValues.trn_mer_id;

                    strRespuesta = myFuncs.informacionTarjetaManual(requestValues, trn_type, Messages);
                    if (!String.IsNullOrEmpty(strRespuesta))
                        return strRespuesta;
                    myFuncs.setTrnType(trn_type, Messages);
                    myFuncs.setCtxConn(conn, Messages);

                    _camposTrn = clsDefineMensajes.defineTransaccion(trn_type);

                    if (!conn.isConnected())
                        conn.TCP_Open();
                    if (!myFuncs.pinpadReadCard(requestValues, trn_type, _camposTrn, Messages, conn, _errMessage, cdata))
                    {
                        myFuncs.setErrMsg(_errMessage);
                        if (conn.isConnected())
                            conn.TCP_Close();
                        if (_errMessage.iError != 0)
                        {
                            string[] errMessage = _errMessage.sError.Split(':');
                            strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, errMessage[0].ToString().Trim(), errMessage[1].ToString().Trim());
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Messages.trn_internal_respcode))
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, Messages.trn_internal_respcode, Messages.trn_msg_host);
                            else
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, "-2", _errMessage.sError);
                        }
                        // Ends a denied refund. The catch block logs the denial and returns the
                        // strRespuesta prepared above.
                        throw new ArgumentException(_errMessage.sError, "Devolución");
                    }
                    if (conn.isConnected())
                        conn.TCP_Close();
                    cdata.autorizada = true;
                    strRespuesta = myFuncs.imprimeTicket(cdata, Messages, trn_type);
                }
                else
                {
                    myFuncs.setErrMsg(_errMessage);
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                return strRespuesta;
            }
            catch (Exception e)
            {
                LogEvent("Operación Denegada", System.Diagnostics.EventLogEntryType.Information);
                myFuncs.manageException(e, _errMessage);
                if (string.IsNullOrEmpty(strRespuesta))
                {
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                LogEvent("Excepción: " + _errMessage.sError, System.Diagnostics.EventLogEntryType.Information);
                return strRespuesta;
            }
        }

        /// <summary>
        /// Operación de checkIn con PinPad.
        /// </summary>
        /// <param name="requestValues">Valores de la transacción a procesar</param>
        /// <returns>Cadena con los campos resultado de la transacción.</returns>
        public string opcpcheckin(trnRequestValues requestValues)
        {
            // Check-in. The charged amount is the request amount plus any positive delivery
            // amount, normalized to two decimals, and it uses one payment with plan "0".
            string strRespuesta = "";
            // Holds the parsed sum so it can be formatted back into Messages.trn_amount with two
            // decimals.
            double amount = 0;
            Utilities = new Utility();
            trnMessageValues Messages = new trnMessageValues();
            funcionesPinpad.transacciones trn_type = funcionesPinpad.transacciones.noDefinida;
            myFuncs = new funcionesPinpad();
            trnMessageValues.camposTRN _camposTrn = trnMessageValues.camposTRN.TRN_SIGNED;
            try
            {
                Messages.clear();

                // Config variables
                Messages.HOST = requestValues.settinghost;
                Messages.PORT = requestValues.settingport;
                Messages.ter_id = requestValues.settingter_id;
                Messages.mer_id = requestValues.settingmer_id;
                Messages.terUSD_id = requestValues.settingterusd_id;
                Messages.merUSD_id = requestValues.settingmerusd_id;
                Messages.puertoCom = requestValues.settingpuertocom;
                Messages.TIMEOUT = requestValues.settingtimeout;
                Messages.WSFiltrosBM = requestValues.settingwsfiltrosbm;
                Messages.llave = requestValues.settingllave;

                double valor;
                talnero.GPAY conn = new talnero.GPAY();

                // Unlike the sale, this path neither resets _errMessage.iError nor sets
                // settings.cashback after login. The denial branch below reads whatever iError
                // holds at that point.
                if (opsplogin(requestValues))   // Se realiza el login de aplicación
                {
                    // Clear cardData
                    cdata.clear();
                    //'Indicador de tipo de transacción a llevar a cabo
                    trn_type = funcionesPinpad.transacciones.checkIn;
                    // Validación de privilegio de transacción
                    strRespuesta = myFuncs.validarPerfil(requestValues, trn_type, Messages);
                    if (!String.IsNullOrEmpty(strRespuesta))  // Si no se tienen los privilegios requeridos...
                        return strRespuesta;                  // retorna respuesta
                    //'Se guardan los datos recibidos en el objeto Messages
                    Messages.trn_cur_id1 = requestValues.trn_cur_id1;
                    Messages.trn_usr_id = requestValues.trn_usr_id;
                    //'Datos del cliente
                    Messages.trn_key = requestValues.trn_key;
                    // Check-in fixes plan "0" and one payment, and ignores trn_qty_pay.
                    Messages.trn_plan_id = "0";
                    Messages.trn_qty_pay = "1";

                    // Solo envía una referencia por transacción pero puede ser la referencia1 de requestValues la que contiene la cadena de caracteres para enviar dentro de la
                    // una referencia a MultiPay
                    if (!string.IsNullOrEmpty(requestValues.referenciasTotales))
                        Messages.trn_referencia_1 = requestValues.referenciasTotales;

                    // The delivery amount passes only if it is non-empty, parses and is greater
                    // than zero. Otherwise it becomes "0.00", so the sum below always has a number
                    // to add.
                    if (!String.IsNullOrEmpty(requestValues.trn_delivery_amount) && double.TryParse(requestValues.trn_delivery_amount, out valor) && System.Convert.ToDouble(requestValues.trn_delivery_amount) > 0)
                        Messages.trn_delivery_amount = requestValues.trn_delivery_amount;
                    else
                        Messages.trn_delivery_amount = "0.00";
                    amount = System.Convert.ToDouble(requestValues.trn_amount) + System.Convert.ToDouble(Messages.trn_delivery_amount);
                    Messages.trn_amount = amount.ToString("0.00");

                    if (requestValues.trn_cur_id1.Equals("840"))
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmerusd_id;
                        Messages.trn_internal_ter_id = requestValues.settingterusd_id;
                    }
                    else
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmer_id;
                        Messages.trn_internal_ter_id = requestValues.settingter_id;
                    }

                    requestValues.trn_referencia_trace = myFuncs.getNumeroSeguimiento();

                    Messages.trn_referencia_trace = (requestValues.trn_referencia_trace);

                    if (userMenu.value.Substring(0, 1).Equals("8"))
                        Messages.trn_internal_mer_id = requestValues.trn_mer_id;

                    strRespuesta = myFuncs.informacionTarjetaManual(requestValues, trn_type, Messages);
                    if (!String.IsNullOrEmpty(strRespuesta))
                        return strRespuesta;
                    myFuncs.setTrnType(trn_type, Messages);
                    myFuncs.setCtxConn(conn, Messages);

                    _camposTrn = clsDefineMensajes.defineTransaccion(trn_type);

                    if (!conn.isConnected())
                        conn.TCP_Open();
                    if (!myFuncs.pinpadReadCard(requestValues, trn_type, _camposTrn, Messages, conn, _errMessage, cdata))
                    {
                        myFuncs.setErrMsg(_errMessage);
                        if (conn.isConnected())
                            conn.TCP_Close();
                        if (_errMessage.iError != 0)
                        {
                            string[] errMessage = _errMessage.sError.Split(':');
                            strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, errMessage[0].ToString().Trim(), errMessage[1].ToString().Trim());
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Messages.trn_internal_respcode))
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, Messages.trn_internal_respcode, Messages.trn_msg_host);
                            else
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, "-2", _errMessage.sError);
                        }
                        // A denied check-in leaves the try here, carrying the denial string built
                        // by getCamposTransaccionDenegada.
                        throw new ArgumentException(_errMessage.sError, "checkin");
                    }
                    if (conn.isConnected())
                        conn.TCP_Close();
                    cdata.autorizada = true;
                    strRespuesta = myFuncs.imprimeTicket(cdata, Messages, trn_type);
                }
                else
                {
                    myFuncs.setErrMsg(_errMessage);
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                return strRespuesta;
            }
            catch (Exception e)
            {
                LogEvent("Operación Denegada", System.Diagnostics.EventLogEntryType.Information);
                myFuncs.manageException(e, _errMessage);
                if (string.IsNullOrEmpty(strRespuesta))
                {
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                LogEvent("Excepción: " + _errMessage.sError, System.Diagnostics.EventLogEntryType.Information);
                return strRespuesta;
            }
        }

        /// <summary>
        /// Operación de cancelación de una operación con PinPad.
        /// </summary>
        /// <param name="requestValues">Valores de la transacción a procesar</param>
        /// <returns>Cadena con los campos resultado de la transacción.</returns>
        public string opcpcancel(trnRequestValues requestValues)
        {
            // Cancellation of an earlier transaction, referenced by trn_orig_id. The payment
            // count, plan, amount and currency come from the request, and input mode is fixed at
            // "2".
            string strRespuesta = "";
            Utilities = new Utility();
            trnMessageValues Messages = new trnMessageValues();
            funcionesPinpad.transacciones trn_type = funcionesPinpad.transacciones.noDefinida;
            myFuncs = new funcionesPinpad();
            trnMessageValues.camposTRN _camposTrn = trnMessageValues.camposTRN.TRN_SIGNED;
            try
            {
                Messages.clear();

                // Config variables
                Messages.HOST = requestValues.settinghost;
                Messages.PORT = requestValues.settingport;
                Messages.ter_id = requestValues.settingter_id;
                Messages.mer_id = requestValues.settingmer_id;
                Messages.terUSD_id = requestValues.settingterusd_id;
                Messages.merUSD_id = requestValues.settingmerusd_id;
                Messages.puertoCom = requestValues.settingpuertocom;
                Messages.TIMEOUT = requestValues.settingtimeout;
                Messages.WSFiltrosBM = requestValues.settingwsfiltrosbm;
                Messages.llave = requestValues.settingllave;

                talnero.GPAY conn = new talnero.GPAY();

                if (opsplogin(requestValues))   // Se realiza el login de aplicación
                {
                    // Se Asigna Parámetro a variable Global
                    settings.cashback = "1";
                    // Clear error
                    _errMessage.iError = 0;
                    // Clear cardData
                    cdata.clear();
                    //'Indicador de tipo de transacción a llevar a cabo
                    trn_type = funcionesPinpad.transacciones.cancelation;

                    // Validación de privilegio de transacción
                    strRespuesta = myFuncs.validarPerfil(requestValues, trn_type, Messages);
                    if (!String.IsNullOrEmpty(strRespuesta))  // Si no se tienen los privilegios requeridos...
                        return strRespuesta;                  // retorna respuesta
                    //'Se guardan los datos recibidos en el objeto Messages
                    Messages.trn_orig_id = requestValues.trn_orig_id;
                    // The payment count is forwarded as given, and the plan follows the same rule
                    // as the sale: exactly "1" gives "0", anything else gives "3".
                    Messages.trn_qty_pay = requestValues.trn_qty_pay;
                    if (requestValues.trn_qty_pay.Equals("1"))   // 1 pago normal
                        Messages.trn_plan_id = "0";
                    else
                        Messages.trn_plan_id = "3";
                    // Input mode "2" is also set by checkout, tip adjustment, reauthorization,
                    // express checkout, cancelled check-in, room change, checkout adjustment and
                    // reprint. The sale, no-show, deposit, refund and check-in paths leave it
                    // unset.
                    Messages.trn_input_mode = "2";
                    Messages.trn_usr_id = requestValues.trn_usr_id;
                    Messages.trn_cur_id1 = requestValues.trn_cur_id1;
                    Messages.trn_amount = requestValues.trn_amount;

                    // Solo envía una referencia por transacción pero puede ser la referencia1 de requestValues la que contiene la cadena de caracteres para enviar dentro de la
                    // una referencia a MultiPay
                    if (!string.IsNullOrEmpty(requestValues.referenciasTotales))
                        Messages.trn_referencia_1 = requestValues.referenciasTotales;

                    if (requestValues.trn_cur_id1.Equals("840"))
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmerusd_id;
                        Messages.trn_internal_ter_id = requestValues.settingterusd_id;
                    }
                    else
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmer_id;
                        Messages.trn_internal_ter_id = requestValues.settingter_id;
                    }

                    requestValues.trn_referencia_trace = myFuncs.getNumeroSeguimiento();

                    Messages.trn_referencia_trace = (requestValues.trn_referencia_trace);

                    if (userMenu.value.Substring(0, 1).Equals("8"))
                        Messages.trn_internal_mer_id = requestValues.trn_mer_id;

                    strRespuesta = myFuncs.informacionTarjetaManual(requestValues, trn_type, Messages);
                    if (!String.IsNullOrEmpty(strRespuesta))
                        return strRespuesta;
                    myFuncs.setTrnType(trn_type, Messages);
                    myFuncs.setCtxConn(conn, Messages);

                    _camposTrn = clsDefineMensajes.defineTransaccion(trn_type);

                    if (!conn.isConnected())
                        conn.TCP_Open();
                    if (!myFuncs.pinpadReadCard(requestValues, trn_type, _camposTrn, Messages, conn, _errMessage, cdata))
                    {
                        myFuncs.setErrMsg(_errMessage);
                        if (conn.isConnected())
                            conn.TCP_Close();
                        if (_errMessage.iError != 0)
                        {
                            string[] errMessage = _errMessage.sError.Split(':');
                            strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, errMessage[0].ToString().Trim(), errMessage[1].ToString().Trim());
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Messages.trn_internal_respcode))
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, Messages.trn_internal_respcode, Messages.trn_msg_host);
                            else
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, "-2", _errMessage.sError);
                        }
                        // The exception carries the cancellation's denial text into the catch
                        // block, which returns it unchanged because strRespuesta is already set.
                        throw new ArgumentException(_errMessage.sError, "cancelacion");
                    }
                    if (conn.isConnected())
                        conn.TCP_Close();
                    cdata.autorizada = true;
                    strRespuesta = myFuncs.imprimeTicket(cdata, Messages, trn_type);
                }
                else
                {
                    myFuncs.setErrMsg(_errMessage);
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                return strRespuesta;
            }
            catch (Exception e)
            {
                LogEvent("Operación Denegada", System.Diagnostics.EventLogEntryType.Information);
                myFuncs.manageException(e, _errMessage);
                if (string.IsNullOrEmpty(strRespuesta))
                {
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                LogEvent("Excepción: " + _errMessage.sError, System.Diagnostics.EventLogEntryType.Information);
                return strRespuesta;
            }
        }

        /// <summary>
        /// Operación de checkOut con PinPad.
        /// </summary>
        /// <param name="requestValues">Valores de la transacción a procesar</param>
        /// <returns>Cadena con los campos resultado de la transacción.</returns>
        public string opcpcheckout(trnRequestValues requestValues)
        {
            // Checkout against a guest key. The amount is normalized to two decimals, one payment
            // with plan "0" is used, and input mode is "2".
            string strRespuesta = "";
            double amount = 0;
            Utilities = new Utility();
            trnMessageValues Messages = new trnMessageValues();
            funcionesPinpad.transacciones trn_type = funcionesPinpad.transacciones.noDefinida;
            myFuncs = new funcionesPinpad();
            trnMessageValues.camposTRN _camposTrn = trnMessageValues.camposTRN.TRN_SIGNED;
            try
            {
                Messages.clear();

                // Config variables
                Messages.HOST = requestValues.settinghost;
                Messages.PORT = requestValues.settingport;
                Messages.ter_id = requestValues.settingter_id;
                Messages.mer_id = requestValues.settingmer_id;
                Messages.terUSD_id = requestValues.settingterusd_id;
                Messages.merUSD_id = requestValues.settingmerusd_id;
                Messages.puertoCom = requestValues.settingpuertocom;
                Messages.TIMEOUT = requestValues.settingtimeout;
                Messages.WSFiltrosBM = requestValues.settingwsfiltrosbm;
                Messages.llave = requestValues.settingllave;

                talnero.GPAY conn = new talnero.GPAY();

                // Like check-in, this path clears cdata after login but does not reset iError or
                // touch settings.cashback.
                if (opsplogin(requestValues))   // Se realiza el login de aplicación
                {
                    // Clear cardData
                    cdata.clear();
                    //'Indicador de tipo de transacción a llevar a cabo
                    trn_type = funcionesPinpad.transacciones.checkOut;
                    // Validación de privilegio de transacción
                    strRespuesta = myFuncs.validarPerfil(requestValues, trn_type, Messages);
                    if (!String.IsNullOrEmpty(strRespuesta))  // Si no se tienen los privilegios requeridos...
                        return strRespuesta;                  // retorna respuesta
                    //'Se guardan los datos recibidos en el objeto Message
                    Messages.trn_cur_id1 = requestValues.trn_cur_id1;
                    Messages.trn_usr_id = requestValues.trn_usr_id;
                    //'Datos del cliente
                    Messages.trn_key = requestValues.trn_key;
                    // Checkout fixes input mode "2", plan "0" and one payment. Only the amount,
                    // currency, user, key and references come from the caller.
                    Messages.trn_input_mode = "2";
                    Messages.trn_plan_id = "0";
                    Messages.trn_qty_pay = "1";

                    // Solo envía una referencia por transacción pero puede ser la referencia1 de requestValues la que contiene la cadena de caracteres para enviar dentro de la
                    // una referencia a MultiPay
                    if (!string.IsNullOrEmpty(requestValues.referenciasTotales))
                        Messages.trn_referencia_1 = requestValues.referenciasTotales;

                    // The amount is reparsed and reformatted, so "80" is sent as "80.00" and
                    // "80.456" as "80.46". An empty or non-numeric amount throws and becomes an
                    // error reply in the catch block.
                    amount = System.Convert.ToDouble(requestValues.trn_amount);
                    Messages.trn_amount = amount.ToString("0.00");

                    if (requestValues.trn_cur_id1.Equals("840"))
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmerusd_id;
                        Messages.trn_internal_ter_id = requestValues.settingterusd_id;
                    }
                    else
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmer_id;
                        Messages.trn_internal_ter_id = requestValues.settingter_id;
                    }

                    requestValues.trn_referencia_trace = myFuncs.getNumeroSeguimiento();

                    Messages.trn_referencia_trace = (requestValues.trn_referencia_trace);

                    if (userMenu.value.Substring(0, 1).Equals("8"))
                        Messages.trn_internal_mer_id = requestValues.trn_mer_id;

                    strRespuesta = myFuncs.informacionTarjetaManual(requestValues, trn_type, Messages);
                    if (!String.IsNullOrEmpty(strRespuesta))
                        return strRespuesta;
                    myFuncs.setTrnType(trn_type, Messages);
                    myFuncs.setCtxConn(conn, Messages);

                    _camposTrn = clsDefineMensajes.defineTransaccion(trn_type);

                    if (!conn.isConnected())
                        conn.TCP_Open();
                    if (!myFuncs.pinpadReadCard(requestValues, trn_type, _camposTrn, Messages, conn, _errMessage, cdata))
                    {
                        myFuncs.setErrMsg(_errMessage);
                        if (conn.isConnected())
                            conn.TCP_Close();
                        if (_errMessage.iError != 0)
                        {
                            string[] errMessage = _errMessage.sError.Split(':');
                            strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, errMessage[0].ToString().Trim(), errMessage[1].ToString().Trim());
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Messages.trn_internal_respcode))
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, Messages.trn_internal_respcode, Messages.trn_msg_host);
                            else
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, "-2", _errMessage.sError);
                        }
                        throw new ArgumentException(_errMessage.sError, "Checkout");
                    }
                    if (conn.isConnected())
                        conn.TCP_Close();
                    cdata.autorizada = true;
                    strRespuesta = myFuncs.imprimeTicket(cdata, Messages, trn_type);
                }
                else
                {
                    myFuncs.setErrMsg(_errMessage);
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                return strRespuesta;
            }
            catch (Exception e)
            {
                LogEvent("Operación Denegada", System.Diagnostics.EventLogEntryType.Information);
                myFuncs.manageException(e, _errMessage);
                if (string.IsNullOrEmpty(strRespuesta))
                {
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                LogEvent("Excepción: " + _errMessage.sError, System.Diagnostics.EventLogEntryType.Information);
                return strRespuesta;
            }
        }

        /// <summary>
        /// Operación de ajuste propina con PinPad.
        /// </summary>
        /// <param name="requestValues">Valores de la transacción a procesar</param>
        /// <returns>Cadena con los campos resultado de la transacción.</returns>
        public string opcpajuste(trnRequestValues requestValues)
        {
            // Tip adjustment on an earlier transaction given by trn_orig_id. The tip is forwarded
            // only when present, and the amount is sent as the caller wrote it.
            string strRespuesta = "";
            Utilities = new Utility();
            trnMessageValues Messages = new trnMessageValues();
            funcionesPinpad.transacciones trn_type = funcionesPinpad.transacciones.noDefinida;
            myFuncs = new funcionesPinpad();
            trnMessageValues.camposTRN _camposTrn = trnMessageValues.camposTRN.TRN_SIGNED;
            try
            {
                Messages.clear();

                // Config variables
                Messages.HOST = requestValues.settinghost;
                Messages.PORT = requestValues.settingport;
                Messages.ter_id = requestValues.settingter_id;
                Messages.mer_id = requestValues.settingmer_id;
                Messages.terUSD_id = requestValues.settingterusd_id;
                Messages.merUSD_id = requestValues.settingmerusd_id;
                Messages.puertoCom = requestValues.settingpuertocom;
                Messages.TIMEOUT = requestValues.settingtimeout;
                Messages.WSFiltrosBM = requestValues.settingwsfiltrosbm;
                Messages.llave = requestValues.settingllave;

                talnero.GPAY conn = new talnero.GPAY();

                if (opsplogin(requestValues))   // Se realiza el login de aplicación
                {
                    // Se Asigna Parámetro a variable Global
                    settings.cashback = "1";
                    // Clear error
                    _errMessage.iError = 0;
                    // Clear cardData
                    cdata.clear();
                    //'Indicador de tipo de transacción a llevar a cabo
                    trn_type = funcionesPinpad.transacciones.adjustTip;
                    // Validación de privilegio de transacción
                    strRespuesta = myFuncs.validarPerfil(requestValues, trn_type, Messages);
                    if (!String.IsNullOrEmpty(strRespuesta))  // Si no se tienen los privilegios requeridos...
                        return strRespuesta;                  // retorna respuesta

                    //'Se guardan los datos recibidos en el objeto Messages
                    Messages.trn_orig_id = requestValues.trn_orig_id;
                    // The payment count and plan follow the sale rule, so a count other than
                    // exactly "1" selects plan "3".
                    Messages.trn_qty_pay = requestValues.trn_qty_pay;
                    if (requestValues.trn_qty_pay.Equals("1"))   // 1 pago normal
                        Messages.trn_plan_id = "0";
                    else
                        Messages.trn_plan_id = "3";
                    Messages.trn_input_mode = "2";
                    Messages.trn_usr_id = requestValues.trn_usr_id;
                    Messages.trn_cur_id1 = requestValues.trn_cur_id1;
                    Messages.trn_amount = requestValues.trn_amount;
                    // Unlike the sale, the tip is forwarded as any non-empty text, without the
                    // positive-number filter. An empty tip leaves the field as Messages.clear()
                    // set it.
                    if (!string.IsNullOrEmpty(requestValues.trn_tip_amount))
                        Messages.trn_tip_amount = requestValues.trn_tip_amount;

                    // Solo envía una referencia por transacción pero puede ser la referencia1 de requestValues la que contiene la cadena de caracteres para enviar dentro de la
                    // una referencia a MultiPay
                    if (!string.IsNullOrEmpty(requestValues.referenciasTotales))
                        Messages.trn_referencia_1 = requestValues.referenciasTotales;

                    if (requestValues.trn_cur_id1.Equals("840"))
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmerusd_id;
                        Messages.trn_internal_ter_id = requestValues.settingterusd_id;
                    }
                    else
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmer_id;
                        Messages.trn_internal_ter_id = requestValues.settingter_id;
                    }

                    requestValues.trn_referencia_trace = myFuncs.getNumeroSeguimiento();

                    Messages.trn_referencia_trace = (requestValues.trn_referencia_trace);

                    if (userMenu.value.Substring(0, 1).Equals("8"))
                        Messages.trn_internal_mer_id = requestValues.trn_mer_id;

                    strRespuesta = myFuncs.informacionTarjetaManual(requestValues, trn_type, Messages);
                    if (!String.IsNullOrEmpty(strRespuesta))
                        return strRespuesta;
                    myFuncs.setTrnType(trn_type, Messages);
                    myFuncs.setCtxConn(conn, Messages);

                    _camposTrn = clsDefineMensajes.defineTransaccion(trn_type);

                    if (!conn.isConnected())
                        conn.TCP_Open();
                    if (!myFuncs.pinpadReadCard(requestValues, trn_type, _camposTrn, Messages, conn, _errMessage, cdata))
                    {
                        myFuncs.setErrMsg(_errMessage);
                        if (conn.isConnected())
                            conn.TCP_Close();
                        if (_errMessage.iError != 0)
                        {
                            string[] errMessage = _errMessage.sError.Split(':');
                            strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, errMessage[0].ToString().Trim(), errMessage[1].ToString().Trim());
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Messages.trn_internal_respcode))
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, Messages.trn_internal_respcode, Messages.trn_msg_host);
                            else
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, "-2", _errMessage.sError);
                        }
                        throw new ArgumentException(_errMessage.sError, "ajuste");
                    }
                    if (conn.isConnected())
                        conn.TCP_Close();
                    cdata.autorizada = true;
                    strRespuesta = myFuncs.imprimeTicket(cdata, Messages, trn_type);
                }
                else
                {
                    myFuncs.setErrMsg(_errMessage);
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                return strRespuesta;
            }
            catch (Exception e)
            {
                LogEvent("Operación Denegada", System.Diagnostics.EventLogEntryType.Information);
                myFuncs.manageException(e, _errMessage);
                if (string.IsNullOrEmpty(strRespuesta))
                {
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                LogEvent("Excepción: " + _errMessage.sError, System.Diagnostics.EventLogEntryType.Information);
                return strRespuesta;
            }
        }

        /// <summary>
        /// Operación de login en el Pinpad.
        /// </summary>
        /// <param name="requestValues">Valores de la transacción a procesar</param>
        public bool opsplogin(trnRequestValues requestValues)
        {
            // Shared login step for the card operations. It logs the attempt, runs login, and on
            // success refreshes keys on the helper that login left in myFuncs. It returns the same
            // value it stores in isLoginOK.
            LogEvent("Iniciando proceso de login", System.Diagnostics.EventLogEntryType.Information);
            // login() replaces this instance before returning, so actualizaLlaves below always
            // runs on the helper that performed the login.
            myFuncs = new funcionesPinpad();
            
            // A false result leaves the reason in _errMessage. The calling operation reads it
            // there after calling setErrMsg.
            isLoginOK = login(requestValues);

            if (isLoginOK)
            {
                LogEvent("Login exitoso", System.Diagnostics.EventLogEntryType.Information);
                // Keys are refreshed after every successful login, and so before each card
                // operation that goes through opsplogin. No key-init reset is done here, unlike
                // opcpiniciallave.
                myFuncs.actualizaLlaves(requestValues);
            }
            else
            {
                LogEvent("Login fallido", System.Diagnostics.EventLogEntryType.Information);
            }

            return isLoginOK;
        }

        /// <summary>
        /// The merchant and terminal ids are checked before the helper is involved. If either is
        /// missing, login fails at once with code -2 and a fixed profile message, and no pinpad or
        /// host call is made.
        /// </summary>
        public bool login(trnRequestValues requestValues)
        {
            // Both default ids are required, even for a USD transaction that later switches to the
            // USD pair. An empty settingmer_id fails here whatever settingmerusd_id holds.
            if (string.IsNullOrEmpty(requestValues.settingmer_id) || string.IsNullOrEmpty(requestValues.settingter_id))
            {
                _errMessage.iError = -2;
                _errMessage.sError = "-2:Usuario sin privilegios para transaccionar, perfil inválido";
                return false;
            }
            // A new helper is created on every login and stored in the shared field. Any helper an
            // operation built earlier is dropped here.
            myFuncs = new funcionesPinpad();
            return myFuncs.login(requestValues, _errMessage, cdata);
        }

        /// <summary>
        /// Operación de Reversa de Transacciones en el Pinpad.
        /// </summary>
        /// <param name="requestValues">Valores de la transacción a procesar</param>
        /// <returns>Cadena con los campos resultado de la transacción.</returns>
        public string opsReverse(trnRequestValues requestValues)
        {
            // Reverses a pending transaction. It has no profile check, no references and no trace
            // number, and reports through a plain code and message string instead of ticket
            // fields.
            string strRespuesta = "";
            Utilities = new Utility();
            trnMessageValues Messages = new trnMessageValues();
            funcionesPinpad.transacciones trn_type = funcionesPinpad.transacciones.noDefinida;
            myFuncs = new funcionesPinpad();
            trnMessageValues.camposTRN _camposTrn = trnMessageValues.camposTRN.TRN_SIGNED;

            try
            {
                Messages.clear();

                // Config variables
                Messages.HOST = requestValues.settinghost;
                Messages.PORT = requestValues.settingport;
                Messages.ter_id = requestValues.settingter_id;
                Messages.mer_id = requestValues.settingmer_id;
                Messages.terUSD_id = requestValues.settingterusd_id;
                Messages.merUSD_id = requestValues.settingmerusd_id;
                Messages.puertoCom = requestValues.settingpuertocom;
                Messages.TIMEOUT = requestValues.settingtimeout;
                Messages.WSFiltrosBM = requestValues.settingwsfiltrosbm;
                Messages.llave = requestValues.settingllave;

                talnero.GPAY conn = new talnero.GPAY();

                // Only the card data is cleared after login. iError keeps whatever login left, and
                // the denial branch below reads it.
                if (opsplogin(requestValues))   // Se realiza el login de aplicación
                {
                    // Clear cardData
                    cdata.clear();

                    //'Indicador de tipo de transacción a llevar a cabo
                    trn_type = funcionesPinpad.transacciones.reverseControl;

                    //'Se guardan los datos recibidos en el objeto Messages
                    Messages.trn_cur_id1 = requestValues.trn_cur_id1;
                    Messages.trn_usr_id = requestValues.trn_usr_id;

                    if (requestValues.trn_cur_id1.Equals("840"))
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmerusd_id;
                        Messages.trn_internal_ter_id = requestValues.settingterusd_id;
                    }
                    else
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmer_id;
                        Messages.trn_internal_ter_id = requestValues.settingter_id;
                    }
                    // The session id is fixed at "0" for reversals. No other operation in this
                    // class sets it.
                    Messages.trn_sess_id = "0";

                    myFuncs.setTrnType(trn_type, Messages);
                    myFuncs.setCtxConn(conn, Messages);

                    _camposTrn = clsDefineMensajes.defineTransaccion(trn_type);

                    if (!conn.isConnected())
                        conn.TCP_Open();
                    // The same pinpadReadCard call carries the reversal, and its outcome is read
                    // from fields it sets in Messages.
                    if (!myFuncs.pinpadReadCard(requestValues, trn_type, _camposTrn, Messages, conn, _errMessage, cdata))
                    {
                        myFuncs.setErrMsg(_errMessage);
                        if (conn.isConnected())
                            conn.TCP_Close();
                        // The denial is formatted directly, without getCamposTransaccionDenegada.
                        // The order is a recorded iError split as "code:text", then the host's
                        // code and message from Messages, then -2 with the raw sError.
                        if (_errMessage.iError != 0)
                        {
                            string[] errMessage = _errMessage.sError.Split(':');
                            strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                        }
                        else if (!string.IsNullOrEmpty(Messages.trn_internal_respcode))
                            strRespuesta = "trn_internal_respcode=" + Messages.trn_internal_respcode + "&trn_msg_host=" + Messages.trn_msg_host;
                        else
                            strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                        // The parameter name here is only a label. As in the other operations, the
                        // exception hands the prepared text to the catch block.
                        throw new ArgumentException(_errMessage.sError, "Reautorizacion");
                    }
                    if (conn.isConnected())
                        conn.TCP_Close();

                    // Success is recognized only when the host code is "-1" and
                    // trn_WasClosedPreviousBlock is "1". The reply is then
                    // "trn_internal_respcode=-1&trn_msg_host=Transacción reversada". Any other
                    // pair is rewritten to code -2 with "No se encontró transacción pendiente de
                    // reversa".
                    if (Messages.trn_internal_respcode == "-1" && Messages.trn_WasClosedPreviousBlock == "1")
                        Messages.trn_msg_host = "Transacción reversada";
                    else
                    {
                        Messages.trn_internal_respcode = "-2";
                        Messages.trn_msg_host = "No se encontró transacción pendiente de reversa";
                    }
                    // The reply carries only the code and the message. No ticket is printed for a
                    // reversal, and cdata is not marked authorized.
                    strRespuesta = "trn_internal_respcode=" + Messages.trn_internal_respcode + "&trn_msg_host=" + Messages.trn_msg_host;
                }
                else
                {
                    myFuncs.setErrMsg(_errMessage);
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                return strRespuesta;
            }
            catch (Exception e)
            {
                LogEvent("Operación Denegada", System.Diagnostics.EventLogEntryType.Information);
                myFuncs.manageException(e, _errMessage);
                if (string.IsNullOrEmpty(strRespuesta))
                {
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                LogEvent("Excepción: " + _errMessage.sError, System.Diagnostics.EventLogEntryType.Information);
                return strRespuesta;
            }
        }

        /// <summary>
        /// Operación de reautorización con PinPad.
        /// </summary>
        /// <param name="requestValues">Valores de la transacción a procesar</param>
        /// <returns>Cadena con los campos resultado de la transacción.</returns>
        public string opspreautorizacion(trnRequestValues requestValues)
        {
            // Reauthorization against a guest key. It has the checkout setup: one payment, plan
            // "0", input mode "2", and the amount normalized to two decimals.
            string strRespuesta = "";
            double amount = 0;
            Utilities = new Utility();
            trnMessageValues Messages = new trnMessageValues();
            funcionesPinpad.transacciones trn_type = funcionesPinpad.transacciones.noDefinida;
            myFuncs = new funcionesPinpad();
            trnMessageValues.camposTRN _camposTrn = trnMessageValues.camposTRN.TRN_SIGNED;
            try
            {
                Messages.clear();

                // Config variables
                Messages.HOST = requestValues.settinghost;
                Messages.PORT = requestValues.settingport;
                Messages.ter_id = requestValues.settingter_id;
                Messages.mer_id = requestValues.settingmer_id;
                Messages.terUSD_id = requestValues.settingterusd_id;
                Messages.merUSD_id = requestValues.settingmerusd_id;
                Messages.puertoCom = requestValues.settingpuertocom;
                Messages.TIMEOUT = requestValues.settingtimeout;
                Messages.WSFiltrosBM = requestValues.settingwsfiltrosbm;
                Messages.llave = requestValues.settingllave;

                talnero.GPAY conn = new talnero.GPAY();

                if (opsplogin(requestValues))   // Se realiza el login de aplicación
                {
                    // Clear cardData
                    cdata.clear();

                    //'Indicador de tipo de transacción a llevar a cabo
                    trn_type = funcionesPinpad.transacciones.reAuthorization;
                    // The profile check runs before any field is copied, so a user without the
                    // privilege gets validarPerfil's answer and no trace number is drawn.
                    strRespuesta = myFuncs.validarPerfil(requestValues, trn_type, Messages);
                    if (!String.IsNullOrEmpty(strRespuesta))   // Si no se tienen los privilegios requeridos...
                        return strRespuesta;                   // retorna respuesta
                    //'Se guardan los datos recibidos en el objeto Messages
                    Messages.trn_cur_id1 = requestValues.trn_cur_id1;
                    Messages.trn_usr_id = requestValues.trn_usr_id;
                    //'Datos del cliente
                    Messages.trn_key = requestValues.trn_key;
                    Messages.trn_input_mode = "2";
                    Messages.trn_plan_id = "0";
                    Messages.trn_qty_pay = "1";

                    // Solo envía una referencia por transacción pero puede ser la referencia1 de requestValues la que contiene la cadena de caracteres para enviar dentro de la
                    // una referencia a MultiPay
                    if (!string.IsNullOrEmpty(requestValues.referenciasTotales))
                        Messages.trn_referencia_1 = requestValues.referenciasTotales;

                    // "250.5" becomes "250.50". The reformatting uses the current culture both to
                    // parse and to print.
                    amount = System.Convert.ToDouble(requestValues.trn_amount);
                    Messages.trn_amount = amount.ToString("0.00");

                    if (requestValues.trn_cur_id1.Equals("840"))
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmerusd_id;
                        Messages.trn_internal_ter_id = requestValues.settingterusd_id;
                    }
                    else
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmer_id;
                        Messages.trn_internal_ter_id = requestValues.settingter_id;
                    }

                    requestValues.trn_referencia_trace = myFuncs.getNumeroSeguimiento();

                    Messages.trn_referencia_trace = (requestValues.trn_referencia_trace);

                    if (userMenu.value.Substring(0, 1).Equals("8"))
                        Messages.trn_internal_mer_id = requestValues.trn_mer_id;

                    strRespuesta = myFuncs.informacionTarjetaManual(requestValues, trn_type, Messages);
                    if (!String.IsNullOrEmpty(strRespuesta))
                        return strRespuesta;
                    myFuncs.setTrnType(trn_type, Messages);
                    myFuncs.setCtxConn(conn, Messages);

                    _camposTrn = clsDefineMensajes.defineTransaccion(trn_type);

                    if (!conn.isConnected())
                        conn.TCP_Open();
                    if (!myFuncs.pinpadReadCard(requestValues, trn_type, _camposTrn, Messages, conn, _errMessage, cdata))
                    {
                        myFuncs.setErrMsg(_errMessage);
                        if (conn.isConnected())
                            conn.TCP_Close();
                        if (_errMessage.iError != 0)
                        {
                            string[] errMessage = _errMessage.sError.Split(':');
                            strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, errMessage[0].ToString().Trim(), errMessage[1].ToString().Trim());
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Messages.trn_internal_respcode))
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, Messages.trn_internal_respcode, Messages.trn_msg_host);
                            else
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, "-2", _errMessage.sError);
                        }
                        throw new ArgumentException(_errMessage.sError, "Reautorizacion");
                    }
                    if (conn.isConnected())
                        conn.TCP_Close();
                    cdata.autorizada = true;
                    strRespuesta = myFuncs.imprimeTicket(cdata, Messages, trn_type);
                }
                else
                {
                    myFuncs.setErrMsg(_errMessage);
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                return strRespuesta;
            }
            catch (Exception e)
            {
                LogEvent("Operación Denegada", System.Diagnostics.EventLogEntryType.Information);
                myFuncs.manageException(e, _errMessage);
                if (string.IsNullOrEmpty(strRespuesta))
                {
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                LogEvent("Excepción: " + _errMessage.sError, System.Diagnostics.EventLogEntryType.Information);
                return strRespuesta;
            }
        }


        /// <summary>
        /// Operación de checkOut express con PinPad.
        /// </summary>
        /// <param name="requestValues">Valores de la transacción a procesar</param>
        /// <returns>Cadena con los campos resultado de la transacción.</returns>
        public string opspsalidaexpress(trnRequestValues requestValues)
        {
            // Express checkout. Apart from trn_type checkOutExpress and the exception label, the
            // setup matches the regular checkout.
            string strRespuesta = "";
            double amount = 0;
            Utilities = new Utility();
            trnMessageValues Messages = new trnMessageValues();
            funcionesPinpad.transacciones trn_type = funcionesPinpad.transacciones.noDefinida;
            myFuncs = new funcionesPinpad();
            trnMessageValues.camposTRN _camposTrn = trnMessageValues.camposTRN.TRN_SIGNED;
            try
            {
                Messages.clear();

                // Config variables
                Messages.HOST = requestValues.settinghost;
                Messages.PORT = requestValues.settingport;
                Messages.ter_id = requestValues.settingter_id;
                Messages.mer_id = requestValues.settingmer_id;
                Messages.terUSD_id = requestValues.settingterusd_id;
                Messages.merUSD_id = requestValues.settingmerusd_id;
                Messages.puertoCom = requestValues.settingpuertocom;
                Messages.TIMEOUT = requestValues.settingtimeout;
                Messages.WSFiltrosBM = requestValues.settingwsfiltrosbm;
                Messages.llave = requestValues.settingllave;

                talnero.GPAY conn = new talnero.GPAY();

                if (opsplogin(requestValues))   // Se realiza el login de aplicación
                {
                        // Clear cardData
                        cdata.clear();
                        //'Indicador de tipo de transacción a llevar a cabo
                        trn_type = funcionesPinpad.transacciones.checkOutExpress;
                        // The transaction type used for the profile check also selects the field
                        // set and the ticket layout further down.
                        strRespuesta = myFuncs.validarPerfil(requestValues, trn_type, Messages);
                        if (!String.IsNullOrEmpty(strRespuesta))  // Si no se tienen los privilegios requeridos...
                            return strRespuesta;                  // retorna respuesta
                        //'Se guardan los datos recibidos en el objeto Message
                        Messages.trn_cur_id1 = requestValues.trn_cur_id1;
                        Messages.trn_usr_id = requestValues.trn_usr_id;
                        //'Datos del cliente
                        Messages.trn_key = requestValues.trn_key;
                        Messages.trn_input_mode = "2";
                        Messages.trn_plan_id = "0";
                        Messages.trn_qty_pay = "1";

                        // Solo envía una referencia por transacción pero puede ser la referencia1 de requestValues la que contiene la cadena de caracteres para enviar dentro de la
                        // una referencia a MultiPay
                        if (!string.IsNullOrEmpty(requestValues.referenciasTotales))
                            Messages.trn_referencia_1 = requestValues.referenciasTotales;

                        amount = System.Convert.ToDouble(requestValues.trn_amount);
                        Messages.trn_amount = amount.ToString("0.00");

                        if (requestValues.trn_cur_id1.Equals("840"))
                        {
                            Messages.trn_internal_mer_id = requestValues.settingmerusd_id;
                            Messages.trn_internal_ter_id = requestValues.settingterusd_id;
                        }
                        else
                        {
                            Messages.trn_internal_mer_id = requestValues.settingmer_id;
                            Messages.trn_internal_ter_id = requestValues.settingter_id;
                        }

                        requestValues.trn_referencia_trace = myFuncs.getNumeroSeguimiento();

                        Messages.trn_referencia_trace = (requestValues.trn_referencia_trace);

                        if (userMenu.value.Substring(0, 1).Equals("8"))
                            Messages.trn_internal_mer_id = requestValues.trn_mer_id;

                        strRespuesta = myFuncs.informacionTarjetaManual(requestValues, trn_type, Messages);
                        if (!String.IsNullOrEmpty(strRespuesta))
                            return strRespuesta;
                        myFuncs.setTrnType(trn_type, Messages);
                        myFuncs.setCtxConn(conn, Messages);

                        _camposTrn = clsDefineMensajes.defineTransaccion(trn_type);

                        if (!conn.isConnected())
                            conn.TCP_Open();
                        if (!myFuncs.pinpadReadCard(requestValues, trn_type, _camposTrn, Messages, conn, _errMessage, cdata))
                        {
                            myFuncs.setErrMsg(_errMessage);
                            if (conn.isConnected())
                                conn.TCP_Close();
                            if (_errMessage.iError != 0)
                            {
                                string[] errMessage = _errMessage.sError.Split(':');
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, errMessage[0].ToString().Trim(), errMessage[1].ToString().Trim());
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(Messages.trn_internal_respcode))
                                    strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, Messages.trn_internal_respcode, Messages.trn_msg_host);
                                else
                                    strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, "-2", _errMessage.sError);
                            }
                            throw new ArgumentException(_errMessage.sError, "Salida express");
                        }
                        if (conn.isConnected())
                            conn.TCP_Close();
                        cdata.autorizada = true;
                        strRespuesta = myFuncs.imprimeTicket(cdata, Messages, trn_type);
                }
                else
                {
                    myFuncs.setErrMsg(_errMessage);
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                return strRespuesta;
            }
            catch (Exception e)
            {
                LogEvent("Operación Denegada", System.Diagnostics.EventLogEntryType.Information);
                myFuncs.manageException(e, _errMessage);
                if (string.IsNullOrEmpty(strRespuesta))
                {
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                LogEvent("Excepción: " + _errMessage.sError, System.Diagnostics.EventLogEntryType.Information);
                return strRespuesta;
            }
        }

        /// <summary>
        /// Operación de cancelar checkIn con PinPad.
        /// </summary>
        /// <param name="requestValues">Valores de la transacción a procesar</param>
        /// <returns>Cadena con los campos resultado de la transacción.</returns>
        public string opspcancelcheckin(trnRequestValues requestValues)
        {
            // Cancels a check-in identified by the guest key. One payment, plan "0" and input mode
            // "2" are fixed, and no amount is copied from the request.
            string strRespuesta = "";
            Utilities = new Utility();
            trnMessageValues Messages = new trnMessageValues();
            funcionesPinpad.transacciones trn_type = funcionesPinpad.transacciones.noDefinida;
            myFuncs = new funcionesPinpad();
            trnMessageValues.camposTRN _camposTrn = trnMessageValues.camposTRN.TRN_SIGNED;
            try
            {
                Messages.clear();

                // Config variables
                Messages.HOST = requestValues.settinghost;
                Messages.PORT = requestValues.settingport;
                Messages.ter_id = requestValues.settingter_id;
                Messages.mer_id = requestValues.settingmer_id;
                Messages.terUSD_id = requestValues.settingterusd_id;
                Messages.merUSD_id = requestValues.settingmerusd_id;
                Messages.puertoCom = requestValues.settingpuertocom;
                Messages.TIMEOUT = requestValues.settingtimeout;
                Messages.WSFiltrosBM = requestValues.settingwsfiltrosbm;
                Messages.llave = requestValues.settingllave;

                talnero.GPAY conn = new talnero.GPAY();

                if (opsplogin(requestValues))   // Se realiza el login de aplicación
                {
                    // Clear cardData
                    cdata.clear();
                    //'Indicador de tipo de transacción a llevar a cabo
                    trn_type = funcionesPinpad.transacciones.CancelCheckIn;
                    // Validación de privilegio de transacción
                    strRespuesta = myFuncs.validarPerfil(requestValues, trn_type, Messages);
                    if (!String.IsNullOrEmpty(strRespuesta))  // Si no se tienen los privilegios requeridos...
                        return strRespuesta;                  // retorna respuesta
                    //'Se guardan los datos recibidos en el objeto Messages
                    Messages.trn_cur_id1 = requestValues.trn_cur_id1;
                    Messages.trn_usr_id = requestValues.trn_usr_id;
                    // The key ties this cancellation to the earlier check-in, and it is sent as
                    // given.
                    Messages.trn_key = requestValues.trn_key;
                    Messages.trn_input_mode = "2";
                    Messages.trn_plan_id = "0";
                    Messages.trn_qty_pay = "1";

                    // Solo envía una referencia por transacción pero puede ser la referencia1 de requestValues la que contiene la cadena de caracteres para enviar dentro de la
                    // una referencia a MultiPay
                    if (!string.IsNullOrEmpty(requestValues.referenciasTotales))
                        Messages.trn_referencia_1 = requestValues.referenciasTotales;

                    if (requestValues.trn_cur_id1.Equals("840"))
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmerusd_id;
                        Messages.trn_internal_ter_id = requestValues.settingterusd_id;
                    }
                    else
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmer_id;
                        Messages.trn_internal_ter_id = requestValues.settingter_id;
                    }

                    requestValues.trn_referencia_trace = myFuncs.getNumeroSeguimiento();

                    Messages.trn_referencia_trace = (requestValues.trn_referencia_trace);

                    if (userMenu.value.Substring(0, 1).Equals("8"))
                        Messages.trn_internal_mer_id = requestValues.trn_mer_id;

                    strRespuesta = myFuncs.informacionTarjetaManual(requestValues, trn_type, Messages);
                    if (!String.IsNullOrEmpty(strRespuesta))
                        return strRespuesta;
                    myFuncs.setTrnType(trn_type, Messages);
                    myFuncs.setCtxConn(conn, Messages);

                    _camposTrn = clsDefineMensajes.defineTransaccion(trn_type);

                    if (!conn.isConnected())
                        conn.TCP_Open();
                    if (!myFuncs.pinpadReadCard(requestValues, trn_type, _camposTrn, Messages, conn, _errMessage, cdata))
                    {
                        myFuncs.setErrMsg(_errMessage);
                        if (conn.isConnected())
                            conn.TCP_Close();
                        if (_errMessage.iError != 0)
                        {
                            string[] errMessage = _errMessage.sError.Split(':');
                            strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, errMessage[0].ToString().Trim(), errMessage[1].ToString().Trim());
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Messages.trn_internal_respcode))
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, Messages.trn_internal_respcode, Messages.trn_msg_host);
                            else
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, "-2", _errMessage.sError);
                        }
                        // A denied cancellation ends here with the strRespuesta built just above.
                        throw new ArgumentException(_errMessage.sError, "Cancel CheckIn");
                    }
                    if (conn.isConnected())
                        conn.TCP_Close();
                    cdata.autorizada = true;
                    strRespuesta = myFuncs.imprimeTicket(cdata, Messages, trn_type);
                }
                else
                {
                    myFuncs.setErrMsg(_errMessage);
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                return strRespuesta;
            }
            catch (Exception e)
            {
                LogEvent("Operación Denegada", System.Diagnostics.EventLogEntryType.Information);
                myFuncs.manageException(e, _errMessage);
                if (string.IsNullOrEmpty(strRespuesta))
                {
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                LogEvent("Excepción: " + _errMessage.sError, System.Diagnostics.EventLogEntryType.Information);
                return strRespuesta;
            }
        }

        /// <summary>
        /// Operación de cambio de cuarto con PinPad.
        /// </summary>
        /// <param name="requestValues">Valores de la transacción a procesar</param>
        /// <returns>Cadena con los campos resultado de la transacción.</returns>
        public string opspcambioCuarto(trnRequestValues requestValues)
        {
            // Room change for a guest key. The new room number is sent with input mode "2", and no
            // amount, plan or payment count is set.
            string strRespuesta = "";
            Utilities = new Utility();
            trnMessageValues Messages = new trnMessageValues();
            funcionesPinpad.transacciones trn_type = funcionesPinpad.transacciones.noDefinida;
            myFuncs = new funcionesPinpad();
            trnMessageValues.camposTRN _camposTrn = trnMessageValues.camposTRN.TRN_SIGNED;
            try
            {
                Messages.clear();

                // Config variables
                Messages.HOST = requestValues.settinghost;
                Messages.PORT = requestValues.settingport;
                Messages.ter_id = requestValues.settingter_id;
                Messages.mer_id = requestValues.settingmer_id;
                Messages.terUSD_id = requestValues.settingterusd_id;
                Messages.merUSD_id = requestValues.settingmerusd_id;
                Messages.puertoCom = requestValues.settingpuertocom;
                Messages.TIMEOUT = requestValues.settingtimeout;
                Messages.WSFiltrosBM = requestValues.settingwsfiltrosbm;
                Messages.llave = requestValues.settingllave;

                talnero.GPAY conn = new talnero.GPAY();

                if (opsplogin(requestValues))   // Se realiza el login de aplicación
                {
                    // Clear cardData
                    cdata.clear();
                    //'Indicador de tipo de transacción a llevar a cabo
                    trn_type = funcionesPinpad.transacciones.cambioCuarto;
                    // Validación de privilegio de transacción
                    strRespuesta = myFuncs.validarPerfil(requestValues, trn_type, Messages);
                    if (!String.IsNullOrEmpty(strRespuesta))  // Si no se tienen los privilegios requeridos...
                        return strRespuesta;                  // retorna respuesta
                    //'Se guardan los datos recibidos en el objeto Messages
                    Messages.trn_cur_id1 = requestValues.trn_cur_id1;
                    Messages.trn_usr_id = requestValues.trn_usr_id;
                    Messages.trn_key = requestValues.trn_key;
                    // trn_new_room is copied without any check, so an empty value is sent as it
                    // is.
                    Messages.trn_new_room = requestValues.trn_new_room;
                    Messages.trn_input_mode = "2";

                    // Solo envía una referencia por transacción pero puede ser la referencia1 de requestValues la que contiene la cadena de caracteres para enviar dentro de la
                    // una referencia a MultiPay
                    if (!string.IsNullOrEmpty(requestValues.referenciasTotales))
                        Messages.trn_referencia_1 = requestValues.referenciasTotales;

                    if (requestValues.trn_cur_id1.Equals("840"))
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmerusd_id;
                        Messages.trn_internal_ter_id = requestValues.settingterusd_id;
                    }
                    else
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmer_id;
                        Messages.trn_internal_ter_id = requestValues.settingter_id;
                    }

                    requestValues.trn_referencia_trace = myFuncs.getNumeroSeguimiento();

                    Messages.trn_referencia_trace = (requestValues.trn_referencia_trace);

                    if (userMenu.value.Substring(0, 1).Equals("8"))
                        Messages.trn_internal_mer_id = requestValues.trn_mer_id;

                    strRespuesta = myFuncs.informacionTarjetaManual(requestValues, trn_type, Messages);
                    if (!String.IsNullOrEmpty(strRespuesta))
                        return strRespuesta;
                    myFuncs.setTrnType(trn_type, Messages);
                    myFuncs.setCtxConn(conn, Messages);

                    _camposTrn = clsDefineMensajes.defineTransaccion(trn_type);

                    if (!conn.isConnected())
                        conn.TCP_Open();
                    if (!myFuncs.pinpadReadCard(requestValues, trn_type, _camposTrn, Messages, conn, _errMessage, cdata))
                    {
                        myFuncs.setErrMsg(_errMessage);
                        if (conn.isConnected())
                            conn.TCP_Close();
                        if (_errMessage.iError != 0)
                        {
                            string[] errMessage = _errMessage.sError.Split(':');
                            strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, errMessage[0].ToString().Trim(), errMessage[1].ToString().Trim());
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Messages.trn_internal_respcode))
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, Messages.trn_internal_respcode, Messages.trn_msg_host);
                            else
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, "-2", _errMessage.sError);
                        }
                        // The label reads "Cancel CheckIn", but the catch block uses only the
                        // prepared strRespuesta and _errMessage, not this name.
                        throw new ArgumentException(_errMessage.sError, "Cancel CheckIn");
                    }
                    if (conn.isConnected())
                        conn.TCP_Close();
                    cdata.autorizada = true;
                    strRespuesta = myFuncs.imprimeTicket(cdata, Messages, trn_type);
                }
                else
                {
                    myFuncs.setErrMsg(_errMessage);
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                return strRespuesta;
            }
            catch (Exception e)
            {
                LogEvent("Operación Denegada", System.Diagnostics.EventLogEntryType.Information);
                myFuncs.manageException(e, _errMessage);
                if (string.IsNullOrEmpty(strRespuesta))
                {
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                LogEvent("Excepción: " + _errMessage.sError, System.Diagnostics.EventLogEntryType.Information);
                return strRespuesta;
            }
        }

        /// <summary>
        /// Operación de ajuste de checkOut con PinPad.
        /// </summary>
        /// <param name="requestValues">Valores de la transacción a procesar</param>
        /// <returns>Cadena con los campos resultado de la transacción.</returns>
        public string opspajustecheckout(trnRequestValues requestValues)
        {
            // Checkout adjustment on an earlier transaction. The normalized amount is sent both as
            // the amount and as the total, and the tip is forced to zero.
            string strRespuesta = "";
            double amount = 0;
            Utilities = new Utility();
            trnMessageValues Messages = new trnMessageValues();
            funcionesPinpad.transacciones trn_type = funcionesPinpad.transacciones.noDefinida;
            myFuncs = new funcionesPinpad();
            trnMessageValues.camposTRN _camposTrn = trnMessageValues.camposTRN.TRN_SIGNED;
            try
            {
                Messages.clear();

                // Config variables
                Messages.HOST = requestValues.settinghost;
                Messages.PORT = requestValues.settingport;
                Messages.ter_id = requestValues.settingter_id;
                Messages.mer_id = requestValues.settingmer_id;
                Messages.terUSD_id = requestValues.settingterusd_id;
                Messages.merUSD_id = requestValues.settingmerusd_id;
                Messages.puertoCom = requestValues.settingpuertocom;
                Messages.TIMEOUT = requestValues.settingtimeout;
                Messages.WSFiltrosBM = requestValues.settingwsfiltrosbm;
                Messages.llave = requestValues.settingllave;

                talnero.GPAY conn = new talnero.GPAY();

                if (opsplogin(requestValues))   // Se realiza el login de aplicación
                {
                    // Clear cardData
                    cdata.clear();
                    //'Indicador de tipo de transacción a llevar a cabo
                    trn_type = funcionesPinpad.transacciones.adjustCheckout;
                    // Validación de privilegio de transacción
                    strRespuesta = myFuncs.validarPerfil(requestValues, trn_type, Messages);
                    if (!String.IsNullOrEmpty(strRespuesta))  // Si no se tienen los privilegios requeridos...
                        return strRespuesta;                  // retorna respuesta
                    //'Se guardan los datos recibidos en el objeto Messages
                    Messages.trn_cur_id1 = requestValues.trn_cur_id1;
                    Messages.trn_usr_id = requestValues.trn_usr_id;
                    Messages.trn_key = requestValues.trn_key;
                    Messages.trn_orig_id = requestValues.trn_orig_id;
                    // The tip is always "0.00" for this operation, whatever the request carries.
                    Messages.trn_tip_amount = "0.00";
                    Messages.trn_input_mode = "2";

                    // Solo envía una referencia por transacción pero puede ser la referencia1 de requestValues la que contiene la cadena de caracteres para enviar dentro de la
                    // una referencia a MultiPay
                    if (!string.IsNullOrEmpty(requestValues.referenciasTotales))
                        Messages.trn_referencia_1 = requestValues.referenciasTotales;

                    // One parse feeds both fields below, so trn_amount and trn_total_amount always
                    // match. For an input of "90.1" both become "90.10".
                    amount = System.Convert.ToDouble(requestValues.trn_amount);
                    Messages.trn_amount = amount.ToString("0.00");
                    // trn_total_amount is set only by this operation in the class.
                    Messages.trn_total_amount = amount.ToString("0.00");

                    if (requestValues.trn_cur_id1.Equals("840"))
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmerusd_id;
                        Messages.trn_internal_ter_id = requestValues.settingterusd_id;
                    }
                    else
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmer_id;
                        Messages.trn_internal_ter_id = requestValues.settingter_id;
                    }

                    requestValues.trn_referencia_trace = myFuncs.getNumeroSeguimiento();

                    Messages.trn_referencia_trace = (requestValues.trn_referencia_trace);

                    if (userMenu.value.Substring(0, 1).Equals("8"))
                        Messages.trn_internal_mer_id = requestValues.trn_mer_id;

                    strRespuesta = myFuncs.informacionTarjetaManual(requestValues, trn_type, Messages);
                    if (!String.IsNullOrEmpty(strRespuesta))
                        return strRespuesta;
                    myFuncs.setTrnType(trn_type, Messages);
                    myFuncs.setCtxConn(conn, Messages);

                    _camposTrn = clsDefineMensajes.defineTransaccion(trn_type);

                    if (!conn.isConnected())
                        conn.TCP_Open();
                    if (!myFuncs.pinpadReadCard(requestValues, trn_type, _camposTrn, Messages, conn, _errMessage, cdata))
                    {
                        myFuncs.setErrMsg(_errMessage);
                        if (conn.isConnected())
                            conn.TCP_Close();
                        if (_errMessage.iError != 0)
                        {
                            string[] errMessage = _errMessage.sError.Split(':');
                            strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, errMessage[0].ToString().Trim(), errMessage[1].ToString().Trim());
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Messages.trn_internal_respcode))
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, Messages.trn_internal_respcode, Messages.trn_msg_host);
                            else
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, "-2", _errMessage.sError);
                        }
                        throw new ArgumentException(_errMessage.sError, "Ajuste Checkout");
                    }
                    if (conn.isConnected())
                        conn.TCP_Close();
                    cdata.autorizada = true;
                    strRespuesta = myFuncs.imprimeTicket(cdata, Messages, trn_type);
                }
                else
                {
                    myFuncs.setErrMsg(_errMessage);
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                return strRespuesta;
            }
            catch (Exception e)
            {
                LogEvent("Operación Denegada", System.Diagnostics.EventLogEntryType.Information);
                myFuncs.manageException(e, _errMessage);
                if (string.IsNullOrEmpty(strRespuesta))
                {
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                LogEvent("Excepción: " + _errMessage.sError, System.Diagnostics.EventLogEntryType.Information);
                return strRespuesta;
            }
        }

        /// <summary>
        /// Operación de Reimpresión de Transacciones con PinPad.
        /// </summary>
        /// <param name="requestValues">Valores de la transacción a procesar</param>
        /// <returns>Cadena con los campos resultado de la transacción.</returns>
        public string opspreimp(trnRequestValues requestValues)
        {
            // Reprints the ticket of an earlier transaction. With no id given it uses the last
            // transaction id known to the helper, and it returns the ticket fields from
            // imprimeTicket.
            string strRespuesta = "";
            Utilities = new Utility();
            trnMessageValues Messages = new trnMessageValues();
            funcionesPinpad.transacciones trn_type = funcionesPinpad.transacciones.noDefinida;
            myFuncs = new funcionesPinpad();
            trnMessageValues.camposTRN _camposTrn = trnMessageValues.camposTRN.TRN_SIGNED;
            try
            {
                Messages.clear();

                // Config variables
                Messages.HOST = requestValues.settinghost;
                Messages.PORT = requestValues.settingport;
                Messages.ter_id = requestValues.settingter_id;
                Messages.mer_id = requestValues.settingmer_id;
                Messages.terUSD_id = requestValues.settingterusd_id;
                Messages.merUSD_id = requestValues.settingmerusd_id;
                Messages.puertoCom = requestValues.settingpuertocom;
                Messages.TIMEOUT = requestValues.settingtimeout;
                Messages.WSFiltrosBM = requestValues.settingwsfiltrosbm;
                Messages.llave = requestValues.settingllave;

                talnero.GPAY conn = new talnero.GPAY();

                if (opsplogin(requestValues))   // Se realiza el login de aplicación
                {
                    // Se Asigna Parámetro a variable Global
                    settings.cashback = "1";
                    // Clear error
                    _errMessage.iError = 0;
                    // Clear cardData
                    cdata.clear();
                    //'Indicador de tipo de transacción a llevar a cabo
                    trn_type = funcionesPinpad.transacciones.rePrint;
                    // Validación de privilegio de transacción
                    strRespuesta = myFuncs.validarPerfil(requestValues, trn_type, Messages);
                    // Profile validation still applies to a reprint. A user without the rePrint
                    // privilege gets validarPerfil's text and nothing is sent.
                    if (!String.IsNullOrEmpty(strRespuesta))  // Si no se tienen los privilegios requeridos...
                        return strRespuesta;                  // retorna respuesta
                    //'Se guardan los datos recibidos en el objeto Messages
                    if (requestValues.trn_orig_id.Equals(""))
                        Messages.fmi_key = myFuncs.getLastTrnID();
                    else
                        Messages.fmi_key = requestValues.trn_orig_id;
                    // Input mode "2" and the fixed table name "Transactions" go along with
                    // fmi_key, which names the transaction to reprint. fmi_key is either the
                    // caller's trn_orig_id or getLastTrnID's result when that id is exactly "".
                    Messages.trn_input_mode = "2";
                    Messages.trn_usr_id = requestValues.trn_usr_id;
                    Messages.trn_cur_id1 = requestValues.trn_cur_id1;
                    // fmi_table is set only for reprints.
                    Messages.fmi_table = "Transactions";

                    if (requestValues.trn_cur_id1.Equals("840"))
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmerusd_id;
                        Messages.trn_internal_ter_id = requestValues.settingterusd_id;
                    }
                    else
                    {
                        Messages.trn_internal_mer_id = requestValues.settingmer_id;
                        Messages.trn_internal_ter_id = requestValues.settingter_id;
                    }

                    myFuncs.setTrnType(trn_type, Messages);
                    myFuncs.setCtxConn(conn, Messages);

                    _camposTrn = clsDefineMensajes.defineTransaccion(trn_type);

                    if (!conn.isConnected())
                        conn.TCP_Open();
                    // The outcome is kept in a variable so that returnCadena can run before the
                    // result is checked.
                    bool bReimprimeTransaccion = myFuncs.pinpadReadCard(requestValues, trn_type, _camposTrn, Messages, conn, _errMessage, cdata);
                    // Runs whether or not the reprint succeeded. Its return value is not used
                    // here.
                    myFuncs.returnCadena();

                    // A failed reprint is denied in the same way as the card operations, with
                    // getCamposTransaccionDenegada and the same three-way choice of code and text.
                    if (!bReimprimeTransaccion)
                    {
                        myFuncs.setErrMsg(_errMessage);
                        if (conn.isConnected())
                            conn.TCP_Close();
                        if (_errMessage.iError != 0)
                        {
                            string[] errMessage = _errMessage.sError.Split(':');
                            strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, errMessage[0].ToString().Trim(), errMessage[1].ToString().Trim());
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Messages.trn_internal_respcode))
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, Messages.trn_internal_respcode, Messages.trn_msg_host);
                            else
                                strRespuesta = myFuncs.getCamposTransaccionDenegada(Messages, trn_type, "-2", _errMessage.sError);
                        }
                        throw new ArgumentException(_errMessage.sError, "Reimpresion");
                    }
                    if (conn.isConnected())
                        conn.TCP_Close();
                    cdata.autorizada = true;
                    strRespuesta = myFuncs.imprimeTicket(cdata, Messages, trn_type);
                }
                else
                {
                    myFuncs.setErrMsg(_errMessage);
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                return strRespuesta;
            }
            catch (Exception e)
            {
                LogEvent("Operación Denegada", System.Diagnostics.EventLogEntryType.Information);
                myFuncs.manageException(e, _errMessage);
                if (string.IsNullOrEmpty(strRespuesta))
                {
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                LogEvent("Excepción: " + _errMessage.sError, System.Diagnostics.EventLogEntryType.Information);
                return strRespuesta;
            }
        }

        /// <summary>
        /// Operación de búsqueda de una venta por referencia en el servidor Multipay.
        /// </summary>
        /// <param name="requestValues">Valores de la transacción a procesar</param>
        /// <returns>Cadena con los campos resultado de la transacción.</returns>
        public string opspreimp060(trnRequestValues requestValues)
        {
            string strRespuesta = "";
            string resp = "";
            Utilities = new Utility();
            trnMessageValues Messages = new trnMessageValues();
            funcionesPinpad.transacciones trn_type = funcionesPinpad.transacciones.noDefinida;
            myFuncs = new funcionesPinpad();
            // Holds the code from the lookup, or "184" when the connection or the exchange fails.
            string _trn_internal_respcode = "";
            try
            {
                Messages.clear();

                // Config variables
                Messages.HOST = requestValues.settinghost;
                Messages.PORT = requestValues.settingport;
                Messages.ter_id = requestValues.settingter_id;
                // A merchant id given in the request takes priority over the configured one for
                // the lookup. The USD merchant id is not changed by this choice.
                if (String.IsNullOrEmpty(requestValues.trn_mer_id))
                    Messages.mer_id = requestValues.settingmer_id;
                else
                    Messages.mer_id = requestValues.trn_mer_id;
                Messages.terUSD_id = requestValues.settingterusd_id;
                Messages.merUSD_id = requestValues.settingmerusd_id;
                Messages.puertoCom = requestValues.settingpuertocom;
                Messages.TIMEOUT = requestValues.settingtimeout;
                Messages.WSFiltrosBM = requestValues.settingwsfiltrosbm;
                Messages.llave = requestValues.settingllave;

                // Login and the profile check use the rePrint type. The lookup therefore needs the
                // same privilege as a reprint.
                if (opsplogin(requestValues))   // Se realiza el login de aplicación
                {
                    // Clear error
                    _errMessage.iError = 0;
                    // Clear cardData
                    cdata.clear();
                    //'Indicador de tipo de transacción a llevar a cabo
                    trn_type = funcionesPinpad.transacciones.rePrint;
                    // Validación de privilegio de transacción
                    strRespuesta = myFuncs.validarPerfil(requestValues, trn_type, Messages);
                    if (!String.IsNullOrEmpty(strRespuesta))  // Si no se tienen los privilegios requeridos...
                        return strRespuesta;                  // retorna respuesta

                    // A separate connection object is used for the lookup. Its host, port and
                    // timeout are set below rather than taken from the request.
                    talnero.GPAY connMultipay = new talnero.GPAY();
                    // Version report sent with the request. It joins terminalInfo.version, the
                    // Pinpad library version and the gateway library version, separated by commas.
                    string multipay_version = terminalInfo.version + "," + Pinpad.Pinpad.version() + "," + talnero.GPAY.version();

                    // Host and port are fixed, so the lookup always goes to a service on the same
                    // machine at port 30004. The timeout comes from the global settings and not
                    // from requestValues.
                    connMultipay.SetAttribute("HOST", "127.0.0.1");
                    connMultipay.SetAttribute("PORT", "30004");
                    connMultipay.SetAttribute("TIMEOUT", settings.timeout);
                    // A non-zero TCP_Open result means no connection. The call returns code 184
                    // with a connection-refused message, and the lookup request is never built.
                    if (connMultipay.TCP_Open() != 0)
                    {
                        System.Diagnostics.EventLog.WriteEntry(sSource, "No se pudo comunicar con el servidor Multipay");
                        log("No se pudo comunicar con el servidor Multipay");
                        _trn_internal_respcode = "184";
                        if (connMultipay.isConnected())
                            connMultipay.TCP_Close();
                        connMultipay.ClearFields();
                        // The failure reply uses trn_internal_respcode, while a completed lookup
                        // below answers with trn_resp_code. Callers must accept either key.
                        strRespuesta = "trn_internal_respcode=" + _trn_internal_respcode + "&trn_msg_host=Error: Conexión rechazada. Verifique que el nombre del Host y el puerto sean correctos y que postmaster este aceptando conexiones TCP/IP.";
                        return strRespuesta;
                    }

                    connMultipay.ClearFields();
                    // Only the first comma-separated part of trn_referencia_1 is sent. "A123,B456"
                    // looks up "A123". A null trn_referencia_1 throws here and ends in the catch
                    // block.
                    string[] referencia = requestValues.trn_referencia_1.Split(',');
                    if (String.IsNullOrEmpty(referencia[0]))
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=Referencia 1 incorrecta";
                    connMultipay.SetString("trn_referencia_1", referencia[0]);
                    // The merchant id follows the currency: "840" sends the USD merchant id, and
                    // any other code sends Messages.mer_id as chosen above.
                    if(requestValues.trn_cur_id1.Equals("840"))
                        connMultipay.SetString("trn_internal_mer_id", Messages.merUSD_id);
                    else
                        connMultipay.SetString("trn_internal_mer_id", Messages.mer_id);
                    // The operation name tells the service to search for a sale by its reference.
                    connMultipay.SetString("trn_tipo_operacion", "BuscarVentaPorReferencia");
                    connMultipay.SetString("trn_a_version", multipay_version);

                    // A non-zero Execute result is treated like a failed connection: the
                    // connection is closed and code 184 is returned.
                    if (connMultipay.Execute() != 0)
                    {
                        System.Diagnostics.EventLog.WriteEntry(sSource, "No se pudo comunicar con el servidor Multipay");
                        log("No se pudo comunicar con el servidor Multipay");
                        _trn_internal_respcode = "184";
                        if (connMultipay.isConnected())
                            connMultipay.TCP_Close();
                        connMultipay.ClearFields();
                        strRespuesta = "trn_internal_respcode=184&trn_msg_host=Error: Conexión rechazada. Verifique que el nombre del Host y el puerto sean correctos y que postmaster este aceptando conexiones TCP/IP.";
                        return strRespuesta;
                    }

                    // A missing response code or the code "211" is treated as no answer. The
                    // method then returns the bare text "Tiempo de respuesta agotado" and not a
                    // name=value string.
                    if (connMultipay.GetString("trn_internal_respcode") == null || (connMultipay.GetString("trn_internal_respcode").Equals("211")))
                    {
                        connMultipay.ClearFields();
                        Console.WriteLine("El servidor no responde");
                        resp = "Tiempo de respuesta agotado";
                        return resp;
                    }

                    // The code, the message and the original transaction id are read from the
                    // response before the connection is closed.
                    _trn_internal_respcode = connMultipay.GetString("trn_internal_respcode");
                    resp = connMultipay.GetString("trn_msg_host");
                    string trn_orig_id = connMultipay.GetString("trn_orig_id");

                    // Closed without an isConnected check, because Execute succeeded on an open
                    // connection just before.
                    connMultipay.TCP_Close();

                    // trn_orig_id is appended only when the service returns one. For example, code
                    // "00", message "OK" and id "77" give
                    // "trn_resp_code=00&trn_msg_host=OK&trn_orig_id=77".
                    if (String.IsNullOrEmpty(trn_orig_id))
                        strRespuesta = "trn_resp_code=" + _trn_internal_respcode + "&trn_msg_host=" + resp;
                    else
                        strRespuesta = "trn_resp_code=" + _trn_internal_respcode + "&trn_msg_host=" + resp + "&trn_orig_id=" + trn_orig_id;
                }
                else
                {
                    // A login failure is formatted from _errMessage in the same way as in the card
                    // operations.
                    myFuncs.setErrMsg(_errMessage);
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                return strRespuesta;
            }
            catch (Exception e)
            {
                LogEvent("Operación Denegada", System.Diagnostics.EventLogEntryType.Information);
                myFuncs.manageException(e, _errMessage);
                if (string.IsNullOrEmpty(strRespuesta))
                {
                    if (_errMessage.iError != 0)
                    {
                        string[] errMessage = _errMessage.sError.Split(':');
                        strRespuesta = "trn_internal_respcode=" + errMessage[0].ToString().Trim() + "&trn_msg_host=" + errMessage[1].ToString().Trim();
                    }
                    else
                    {
                        strRespuesta = "trn_internal_respcode=-2&trn_msg_host=" + _errMessage.sError;
                    }
                }
                LogEvent("Excepción: " + _errMessage.sError, System.Diagnostics.EventLogEntryType.Information);
                return strRespuesta;
            }
        }

        /// <summary>
        /// Operación de obtención de configuraciones actuales del POS
        /// </summary>
        /// <returns>Cadena con configuraciones.</returns>
        public string opspconf()
        {
            // Returns the terminal's current configuration as text, produced entirely by
            // Transinpinpad. It needs no login and no instance state.
            return Transinpinpad.opconfiguracion();
        }

        /// <summary>
        /// Operación para la actualización de configuraciones de la terminal.
        /// </summary>
        /// <param name="ip">IP de Host PuertoCOM.</param>
        /// <param name="puerto">Puerto de Host PuertoCOM.</param>
        /// <param name="timeout">Timeout de conexión en segundos.</param>
        /// <param name="llave">Servicio de Smart Chain.</param>
        /// <param name="negocio1">Id de Negocio 1.</param>
        /// <param name="terminal1">Id de Terminal 1.</param>
        /// <param name="negocio2">Id de Negocio 2.</param>
        /// <param name="terminal2">Id de Terminal 2.</param>
        /// <param name="puertocom">Puerto COM del PinPad.</param>
        public string opspupdateconf(string ip, string puerto, string timeout, string llave, string negocio1, string terminal1, string negocio2, string terminal2, string puertocom)
        {
            // Updates the terminal configuration from nine separate strings by passing them on
            // unchanged. This overload sends no wsfiltrosbm value.
            return Transinpinpad.opupdateconfiguracion(ip, puerto, timeout, llave, negocio1, terminal1, negocio2, terminal2, puertocom);
        }

        public string opspupdateconf(string ip, string puerto, string timeout, string llave, string negocio1, string terminal1, string negocio2, string terminal2, string puertocom, string wsfiltrosbm)
        {
            // Same update with a tenth value, wsfiltrosbm, passed on as well.
            return Transinpinpad.opupdateconfiguracion(ip, puerto, timeout, llave, negocio1, terminal1, negocio2, terminal2, puertocom, wsfiltrosbm);
        }

        /// <summary>
        /// Operación para la actualización de configuraciones de la terminal.
        /// </summary>
        /// <param name="requestValues">Variables de configuración del pinpad.</param>
        public string opspupdateconf(trnRequestValues requestValues)
        {
            // Updates the configuration from the values carried in a request object, with no login
            // or pinpad exchange.
            return Transinpinpad.opupdateconfiguracion(requestValues);
        }

        /// <summary>
        /// Forma COM sin parámetros: inicio de llaves con la configuración guardada.
        /// </summary>
        string ComSylaRix.opcpiniciallave()
        {
            // The COM caller passes no arguments, so an empty request is created and then filled
            // from stored settings before the key initialization runs.
            trnRequestValues requestValues = new trnRequestValues();
            // Without this step the request would carry no merchant or terminal ids, and login
            // would fail with the -2 profile error.
            opgetconfiguracion(requestValues);
            // Returns "" on success or an error string, exactly as the overload that takes
            // parameters does.
            return opcpiniciallave(requestValues);
        }

        /// <summary>
        /// Forma COM sin parámetros: vuelve a guardar la configuración guardada y la regresa.
        /// </summary>
        string ComSylaRix.opspupdateconf()
        {
            // Loads the stored configuration into a new request and writes it back through the
            // request-based update, returning whatever text that update produces.
            trnRequestValues requestValues = new trnRequestValues();
            opgetconfiguracion(requestValues);
            return opspupdateconf(requestValues);
        }
    }
}
