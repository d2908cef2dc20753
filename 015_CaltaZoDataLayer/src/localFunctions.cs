/*
 * Turns one pipe-delimited request line into a filled request-values object. It checks that object
 * against the fields each operation requires or forbids, then runs the matching operation and
 * wraps its reply as "|Respuesta=...|dcs_form=...|". The calls share instance state: operativas
 * sets operacion and socketCamposTrn from dcs_form, and both validar and ejecutaLlamada switch on
 * those fields, so operativas has to run after procesaDatos and before either of them. validar
 * also creates the static eventLog that ValidarCamposSocket writes to, and it refuses any run
 * whose current culture is not es-MX, which the later number parsing and "0.00" formatting rely on
 * for a '.' decimal separator. The ActualizaAppYDll path downloads two executables and a version
 * list over HTTP by polling a static flag set from the WebClient completion callback, compares the
 * lists, and starts Updater.exe when they differ.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Threading;
using CaltaZo.Operations;
using System.Security.Cryptography;
using System.Net;
using System.Linq;
using System.Collections.Generic;
using SylaRix;

namespace CaltaZo.Data.Layer
{
    /// <summary>
    /// Holds two kinds of state. Per-instance fields (uSettings, operacion, socketCamposTrn) tie
    /// one request's calls together. Static fields (eventLog, the update host, port and folder,
    /// filePath, completo) are shared and overwritten by every instance in the process.
    /// </summary>
    class localFunctions
    {
        private readonly CaltaZo.Operations.ILogger _logger;
        public localFunctions(CaltaZo.Operations.ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Recreated on every validar call, with the event source registered there.
        /// ValidarCamposSocket writes the formatted amount through it, so it stays null until
        /// validar has run at least once in the process.
        /// </summary>
        public static EventLog eventLog;

        /// <summary>
        /// Path segment placed between host:port and each file name when the update URLs are built.
        /// It starts and ends with '/', so plain string concatenation yields a well-formed path.
        /// </summary>
        private static string folder = "/update/talrinex/relaysinpantallas/";
        /// <summary>
        /// These are the starting update host and port. ActualizaAppYDll replaces both from the
        /// loaded settings before any download. Because they are static, the new values stay in
        /// effect for every later instance.
        /// </summary>
        private static string hostU = "127.0.0.1";
        private static string portU = "30002";
        /// <summary>
        /// Directory prefix for downloaded and generated update files, set by getConfiguracion and
        /// again in ActualizaAppYDll. File names are appended to it directly, so the configured
        /// value has to end with a directory separator.
        /// </summary>
        private static string filePath = "";
        /// <summary>
        /// Completion flag written by the Completed callback when a WebClient download ends and
        /// polled by downloadUpdate. downloadUpdate resets it to false before each download, so an
        /// earlier success cannot end the next wait early.
        /// </summary>
        private static bool completo = false;

        /// <summary>
        /// Per-instance settings object used for event logging, for loading configuration and for
        /// the files path. The operation calls in ejecutaLlamada go to a separate fresh instance
        /// instead.
        /// </summary>
        private Caltazo uSettings = new Caltazo();
        /// <summary>
        /// Operation chosen by operativas from dcs_form. validar and ejecutaLlamada switch on this
        /// field rather than re-reading dcs_form, so a request changed after operativas still runs
        /// as the operation chosen then.
        /// </summary>
        SylaRix.trnRequestValues.availableOperatives operacion;
        /// <summary>
        /// Flag set naming the fields an operation requires or allows. operativas leaves it
        /// unchanged for Inicializacion, ActualizaAppYDll and unknown names, so on a reused
        /// instance it can still hold the previous request's set.
        /// </summary>
        SylaRix.trnRequestValues.availableSocketCampos socketCamposTrn;

        /// <summary>
        /// Loads the stored configuration into requestValues through uSettings, then copies the
        /// files path into the static filePath shared by all instances.
        /// </summary>
        internal void getConfiguracion(SylaRix.trnRequestValues requestValues)
        {
            uSettings.opgetconfiguracion(requestValues);
            filePath = uSettings.filesPath();
        }
        /// <summary>
        /// Parses "|key=value|key=value|" text into requestValues after clearing it, so fields from
        /// an earlier request never carry over. Example:
        /// "X|dcs_form=Venta|trn_amount=10.5|trn_password=abc|" skips the first piece "X", sets
        /// dcs_form and trn_amount, stores abc under trn_pss, and ignores the empty piece after the
        /// last '|'.
        /// </summary>
        internal void procesaDatos(SylaRix.trnRequestValues requestValues, string data)
        {
            // '|' separates the pairs, so no value can contain '|'. A string that starts with '|'
            // produces an empty first piece.
            string[] campos = data.Split('|');
            int i = 0;
            requestValues.clear();
            foreach (string camp in campos)
            {
                // Index 0 is always skipped, whatever it holds, so the first pair must come after
                // the first '|'. Empty pieces from doubled or trailing '|' are ignored.
                if (i != 0 && camp != string.Empty)
                {
                    // Only eCamp[1] is used. A value that itself contains '=' loses everything
                    // after its second '='. A piece with no '=' makes eCamp[1] throw
                    // IndexOutOfRangeException, which this method does not catch.
                    string[] eCamp = camp.Split('=');
                    // The password key is matched case-sensitively and before lowercasing. It is
                    // stored under trn_pss, the name ValidarCamposSocket checks. A key such as
                    // TRN_PASSWORD takes the generic path instead.
                    if (eCamp[0] != "trn_password")
                    {
                        // Other keys are lowercased, so DCS_FORM and dcs_form set the same
                        // property. Keys the request object does not know are dropped silently,
                        // and a repeated key keeps its last value.
                        if (requestValues.hasProperty(eCamp[0].ToString().ToLower()))
                        {
                            requestValues[eCamp[0].ToString().ToLower()] = eCamp[1];
                        }
                    }
                    else
                    {
                        requestValues["trn_pss"] = eCamp[1];
                    }
                }
                ++i;
            }
        }

        /// <summary>
        /// Chooses the operation from dcs_form and records which fields it uses. Each case sets
        /// socketCamposTrn to the OR of the required or permitted flags. ValidarCamposSocket checks
        /// the listed fields one by one, and noAceptaCamposSocket rejects any field that is not
        /// listed. Every set assigned here includes TipoMoneda, Usuario and Password.
        /// </summary>
        internal void operativas(SylaRix.trnRequestValues requestValues)
        {
            // Enum.IsDefined with a string matches member names exactly and case-sensitively. So
            // "venta", or a numeric string such as "5", is not accepted here and falls to the else
            // branch.
            if (Enum.IsDefined(typeof(SylaRix.trnRequestValues.availableOperatives), requestValues.dcs_form))
            {
                // Parse cannot fail at this point, because IsDefined has just confirmed the exact
                // name.
                operacion = (SylaRix.trnRequestValues.availableOperatives)Enum.Parse(typeof(SylaRix.trnRequestValues.availableOperatives), requestValues.dcs_form);
            }
            else
            {
                // An unrecognised name becomes the enum's zero value, so the operation actually
                // handled afterwards depends on which member, if any, has that value.
                operacion = default(SylaRix.trnRequestValues.availableOperatives);
            }
            // The flag sets below are what ValidarCamposSocket and noAceptaCamposSocket later
            // read. Allowing a field for an operation means adding its flag to that operation's
            // set here.
            switch (operacion)
            {
                // Reverso has no amount, tracking number or references, so noAceptaCamposSocket
                // refuses a request that sends any of them.
                case SylaRix.trnRequestValues.availableOperatives.Reverso:
                    socketCamposTrn = (SylaRix.trnRequestValues.availableSocketCampos)(
                        SylaRix.trnRequestValues.availableSocketCampos.TipoMoneda |
                        SylaRix.trnRequestValues.availableSocketCampos.Usuario |
                        SylaRix.trnRequestValues.availableSocketCampos.Password);
                    break;

                // Reimpresion lists NumSeguimiento, but ValidarCamposSocket exempts this operation
                // from both tracking-number tests, so trn_orig_id is optional for it.
                case SylaRix.trnRequestValues.availableOperatives.Reimpresion:
                    socketCamposTrn = (SylaRix.trnRequestValues.availableSocketCampos)(
                        SylaRix.trnRequestValues.availableSocketCampos.TipoMoneda |
                        SylaRix.trnRequestValues.availableSocketCampos.NumSeguimiento |
                        SylaRix.trnRequestValues.availableSocketCampos.Usuario |
                        SylaRix.trnRequestValues.availableSocketCampos.Password);
                    break;

                // Reimp060 has Referencia instead of the tracking number, so this reprint is
                // requested by reference. ejecutaLlamada resolves that to a tracking number when
                // the first reply asks for it.
                case SylaRix.trnRequestValues.availableOperatives.Reimp060:
                    socketCamposTrn = (SylaRix.trnRequestValues.availableSocketCampos)(
                        SylaRix.trnRequestValues.availableSocketCampos.TipoMoneda |
                        SylaRix.trnRequestValues.availableSocketCampos.Referencia |
                        SylaRix.trnRequestValues.availableSocketCampos.Usuario |
                        SylaRix.trnRequestValues.availableSocketCampos.Password);
                    break;

                // No assignment: socketCamposTrn keeps whatever an earlier call stored. validar
                // does not read it for Inicializacion.
                case SylaRix.trnRequestValues.availableOperatives.Inicializacion:
                    break;

                // Venta has the widest set and is the only one with CashBack. Because it has both
                // CashBack and Propina, ValidarCamposSocket also refuses a sale whose tip and
                // cashback are both above zero.
                case SylaRix.trnRequestValues.availableOperatives.Venta:
                    socketCamposTrn = (SylaRix.trnRequestValues.availableSocketCampos)(
                        SylaRix.trnRequestValues.availableSocketCampos.Monto |
                        SylaRix.trnRequestValues.availableSocketCampos.TipoMoneda |
                        SylaRix.trnRequestValues.availableSocketCampos.CashBack |
                        SylaRix.trnRequestValues.availableSocketCampos.Propina |
                        SylaRix.trnRequestValues.availableSocketCampos.Cuotas |
                        SylaRix.trnRequestValues.availableSocketCampos.AbilitaMOTO |
                        SylaRix.trnRequestValues.availableSocketCampos.Referencia |
                        SylaRix.trnRequestValues.availableSocketCampos.Usuario |
                        SylaRix.trnRequestValues.availableSocketCampos.Password);
                    break;

                // NoShow and DAdelantado get identical sets: amount, instalments and manual entry,
                // but no tip, cashback or references.
                case SylaRix.trnRequestValues.availableOperatives.NoShow:
                    socketCamposTrn = (SylaRix.trnRequestValues.availableSocketCampos)(
                        SylaRix.trnRequestValues.availableSocketCampos.Monto |
                        SylaRix.trnRequestValues.availableSocketCampos.TipoMoneda |
                        SylaRix.trnRequestValues.availableSocketCampos.Cuotas |
                        SylaRix.trnRequestValues.availableSocketCampos.AbilitaMOTO |
                        SylaRix.trnRequestValues.availableSocketCampos.Usuario |
                        SylaRix.trnRequestValues.availableSocketCampos.Password);
                    break;

                case SylaRix.trnRequestValues.availableOperatives.DAdelantado:
                    socketCamposTrn = (SylaRix.trnRequestValues.availableSocketCampos)(
                        SylaRix.trnRequestValues.availableSocketCampos.Monto |
                        SylaRix.trnRequestValues.availableSocketCampos.TipoMoneda |
                        SylaRix.trnRequestValues.availableSocketCampos.Cuotas |
                        SylaRix.trnRequestValues.availableSocketCampos.AbilitaMOTO |
                        SylaRix.trnRequestValues.availableSocketCampos.Usuario |
                        SylaRix.trnRequestValues.availableSocketCampos.Password);
                    break;

                // Devolucion is the only operation that requires an authorization code; it also
                // requires a numeric tracking number.
                case SylaRix.trnRequestValues.availableOperatives.Devolucion:
                    socketCamposTrn = (SylaRix.trnRequestValues.availableSocketCampos)(
                        SylaRix.trnRequestValues.availableSocketCampos.Monto |
                        SylaRix.trnRequestValues.availableSocketCampos.TipoMoneda |
                        SylaRix.trnRequestValues.availableSocketCampos.NumSeguimiento |
                        SylaRix.trnRequestValues.availableSocketCampos.CodigoAutorizacion |
                        SylaRix.trnRequestValues.availableSocketCampos.AbilitaMOTO |
                        SylaRix.trnRequestValues.availableSocketCampos.Usuario |
                        SylaRix.trnRequestValues.availableSocketCampos.Password);
                    break;

                // Ajuste allows a tip and needs a tracking number. ValidarCamposSocket accepts a
                // tip of zero, so an adjustment can set the tip to 0.
                case SylaRix.trnRequestValues.availableOperatives.Ajuste:
                    socketCamposTrn = (SylaRix.trnRequestValues.availableSocketCampos)(
                        SylaRix.trnRequestValues.availableSocketCampos.Monto |
                        SylaRix.trnRequestValues.availableSocketCampos.TipoMoneda |
                        SylaRix.trnRequestValues.availableSocketCampos.Propina |
                        SylaRix.trnRequestValues.availableSocketCampos.NumSeguimiento |
                        SylaRix.trnRequestValues.availableSocketCampos.Usuario |
                        SylaRix.trnRequestValues.availableSocketCampos.Password);
                    break;

                // Cancelacion has no amount flag, so a trn_amount sent with it is refused by
                // noAceptaCamposSocket.
                case SylaRix.trnRequestValues.availableOperatives.Cancelacion:

                    socketCamposTrn = (SylaRix.trnRequestValues.availableSocketCampos)(
                        SylaRix.trnRequestValues.availableSocketCampos.TipoMoneda |
                        SylaRix.trnRequestValues.availableSocketCampos.NumSeguimiento |
                        SylaRix.trnRequestValues.availableSocketCampos.Usuario |
                        SylaRix.trnRequestValues.availableSocketCampos.Password);
                    break;

                // CheckIn is the only operation that accepts CargoExtra. It is one of three, with
                // Venta and Reimp060, that accept references.
                case SylaRix.trnRequestValues.availableOperatives.CheckIn:
                    socketCamposTrn = (SylaRix.trnRequestValues.availableSocketCampos)(
                        SylaRix.trnRequestValues.availableSocketCampos.Monto |
                        SylaRix.trnRequestValues.availableSocketCampos.TipoMoneda |
                        SylaRix.trnRequestValues.availableSocketCampos.Cuarto |
                        SylaRix.trnRequestValues.availableSocketCampos.CargoExtra |
                        SylaRix.trnRequestValues.availableSocketCampos.AbilitaMOTO |
                        SylaRix.trnRequestValues.availableSocketCampos.Referencia |
                        SylaRix.trnRequestValues.availableSocketCampos.Usuario |
                        SylaRix.trnRequestValues.availableSocketCampos.Password);
                    break;

                // CheckOut, SalidaExpress and Reautorizacion carry the same set: amount, currency
                // and room.
                case SylaRix.trnRequestValues.availableOperatives.CheckOut:
                    socketCamposTrn = (SylaRix.trnRequestValues.availableSocketCampos)(
                        SylaRix.trnRequestValues.availableSocketCampos.Monto |
                        SylaRix.trnRequestValues.availableSocketCampos.TipoMoneda |
                        SylaRix.trnRequestValues.availableSocketCampos.Cuarto |
                        SylaRix.trnRequestValues.availableSocketCampos.Usuario |
                        SylaRix.trnRequestValues.availableSocketCampos.Password);
                    break;

                // AjusteCheckOut is the check-out set plus a tracking number.
                case SylaRix.trnRequestValues.availableOperatives.AjusteCheckOut:
                    socketCamposTrn = (SylaRix.trnRequestValues.availableSocketCampos)(
                        SylaRix.trnRequestValues.availableSocketCampos.Monto |
                        SylaRix.trnRequestValues.availableSocketCampos.TipoMoneda |
                        SylaRix.trnRequestValues.availableSocketCampos.Cuarto |
                        SylaRix.trnRequestValues.availableSocketCampos.NumSeguimiento |
                        SylaRix.trnRequestValues.availableSocketCampos.Usuario |
                        SylaRix.trnRequestValues.availableSocketCampos.Password);
                    break;

                case SylaRix.trnRequestValues.availableOperatives.SalidaExpress:
                    socketCamposTrn = (SylaRix.trnRequestValues.availableSocketCampos)(
                        SylaRix.trnRequestValues.availableSocketCampos.Monto |
                        SylaRix.trnRequestValues.availableSocketCampos.TipoMoneda |
                        SylaRix.trnRequestValues.availableSocketCampos.Cuarto |
                        SylaRix.trnRequestValues.availableSocketCampos.Usuario |
                        SylaRix.trnRequestValues.availableSocketCampos.Password);
                    break;

                // CancelacionCheckIn needs the room but takes no amount.
                case SylaRix.trnRequestValues.availableOperatives.CancelacionCheckIn:
                    socketCamposTrn = (SylaRix.trnRequestValues.availableSocketCampos)(
                        SylaRix.trnRequestValues.availableSocketCampos.TipoMoneda |
                        SylaRix.trnRequestValues.availableSocketCampos.Cuarto |
                        SylaRix.trnRequestValues.availableSocketCampos.Usuario |
                        SylaRix.trnRequestValues.availableSocketCampos.Password);
                    break;

                // CambioDeCuarto is the only operation that requires trn_new_room as well as the
                // current room.
                case SylaRix.trnRequestValues.availableOperatives.CambioDeCuarto:
                    socketCamposTrn = (SylaRix.trnRequestValues.availableSocketCampos)(
                        SylaRix.trnRequestValues.availableSocketCampos.TipoMoneda |
                        SylaRix.trnRequestValues.availableSocketCampos.Cuarto |
                        SylaRix.trnRequestValues.availableSocketCampos.NuevoCuarto |
                        SylaRix.trnRequestValues.availableSocketCampos.Usuario |
                        SylaRix.trnRequestValues.availableSocketCampos.Password);
                    break;

                case SylaRix.trnRequestValues.availableOperatives.Reautorizacion:
                    socketCamposTrn = (SylaRix.trnRequestValues.availableSocketCampos)(
                        SylaRix.trnRequestValues.availableSocketCampos.Monto |
                        SylaRix.trnRequestValues.availableSocketCampos.TipoMoneda |
                        SylaRix.trnRequestValues.availableSocketCampos.Cuarto |
                        SylaRix.trnRequestValues.availableSocketCampos.Usuario |
                        SylaRix.trnRequestValues.availableSocketCampos.Password);
                    break;
                // Both configuration operations reset the set to the enum default, which has no
                // bits on. Unless a named flag is itself zero, ValidarCamposSocket then requires
                // nothing, and noAceptaCamposSocket refuses every field it checks that arrives
                // non-empty.
                case SylaRix.trnRequestValues.availableOperatives.Mostrar_Configuracion:
                    socketCamposTrn = default(SylaRix.trnRequestValues.availableSocketCampos);
                    break;
                case SylaRix.trnRequestValues.availableOperatives.Actualizar_Configuracion:
                    socketCamposTrn = default(SylaRix.trnRequestValues.availableSocketCampos);
                    break;
                // No assignment, as with Inicializacion; validar accepts ActualizaAppYDll without
                // field checks.
                case SylaRix.trnRequestValues.availableOperatives.ActualizaAppYDll:
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Checks the parsed request for the operation chosen by operativas. It returns the literal
        /// "Correcto" when the request passes, or a complete "|Respuesta=...|" error reply that can
        /// be sent back unchanged. Each checked path runs ValidarCamposSocket (required fields and
        /// formats) and then noAceptaCamposSocket (fields the operation does not allow), stopping
        /// at the first failure. Transaction paths then fill defaults and build referenciasTotales,
        /// which the operation calls receive through requestValues.
        /// </summary>
        internal string validar(SylaRix.trnRequestValues requestValues)
        {
            uSettings.LogEvent("Inicio de Validacion de datos", EventLogEntryType.Information);
            string valRet = string.Empty;
            string retValida = string.Empty, retValidaEspeciales = string.Empty;

            // A new EventLog is assigned to the static field on every call. ValidarCamposSocket
            // uses it later in the same request, so validar must run before ValidarCamposSocket is
            // called on its own.
            eventLog = new EventLog();
            // The source is registered in the Application log the first time and reused by later
            // calls.
            if (!EventLog.SourceExists("caltaZoService"))
            {
                EventLog.CreateEventSource("caltaZoService", "Application");
            }
            eventLog.Source = "caltaZoService";

            // Only ArgumentNullException is caught at this level. Each transaction case has its
            // own catch-all, so this handler only sees exceptions that escape those, such as ones
            // from the two configuration cases, which have no try block.
            try
            {
                CultureInfo currentCulture = CultureInfo.CurrentCulture;
                eventLog.WriteEntry("Current : " + currentCulture.Name, EventLogEntryType.Information);
                // The culture tested below is the one read after ClearCachedData has dropped
                // cached culture data, not the first value logged above.
                currentCulture.ClearCachedData();
                CultureInfo currentCultureClear = CultureInfo.CurrentCulture;
                eventLog.WriteEntry("CurrentClear : " + currentCultureClear.Name, EventLogEntryType.Information);
                if (!currentCultureClear.Name.Equals("es-MX"))
                {
                    Console.WriteLine("CurrentCulture is {0} : " + currentCultureClear.Name);
                    // This refusal names the culture it found and has no dcs_form part, unlike the
                    // per-field errors.
                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Configuracion regional " + currentCultureClear.Name + " no permitida por el aplicativo caltaZo|";
                }

                // Each case below runs the same two checks. It returns early with the error text
                // from the first one that fails, logging it through uSettings first.
                switch (operacion)
                {
                    // Reverso needs only the two checks; no defaults or references are filled in.
                    case SylaRix.trnRequestValues.availableOperatives.Reverso:
                        try
                        {
                            retValida = ValidarCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValida.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValida, EventLogEntryType.Information);
                                return retValida;
                            }
                            // noAceptaCamposSocket runs after ValidarCamposSocket has rewritten
                            // the money fields. It only tests for emptiness, so that rewriting
                            // does not change its outcome.
                            retValidaEspeciales = noAceptaCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValidaEspeciales.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValidaEspeciales, EventLogEntryType.Information);
                                return retValidaEspeciales;
                            }
                            valRet = "Correcto";
                        }
                        catch (Exception ex)
                        {
                            // Any exception in the case body ends here with the generic format
                            // error naming the operation. An example is a FormatException from a
                            // Convert call on a non-numeric field.
                            Console.WriteLine("Exception" + ex.ToString());
                            return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto " +
                                "|dcs_form=" + operacion.ToString() + "|";
                        }
                        break;

                    case SylaRix.trnRequestValues.availableOperatives.Reimpresion:
                        try
                        {
                            retValida = ValidarCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValida.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValida, EventLogEntryType.Information);
                                return retValida;
                            }
                            retValidaEspeciales = noAceptaCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValidaEspeciales.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValidaEspeciales, EventLogEntryType.Information);
                                return retValidaEspeciales;
                            }
                            valRet = "Correcto";
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception" + ex.ToString());
                            return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto " +
                                "|dcs_form=" + operacion.ToString() + "|";
                        }
                        break;

                    // Reimp060 passes its reference through the shared checks but builds no
                    // referenciasTotales, so ejecutaLlamada receives the request as parsed.
                    case SylaRix.trnRequestValues.availableOperatives.Reimp060:
                        try
                        {
                            retValida = ValidarCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValida.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValida, EventLogEntryType.Information);
                                return retValida;
                            }
                            retValidaEspeciales = noAceptaCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValidaEspeciales.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValidaEspeciales, EventLogEntryType.Information);
                                return retValidaEspeciales;
                            }
                            valRet = "Correcto";
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception" + ex.ToString());
                            return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto " +
                                "|dcs_form=" + operacion.ToString() + "|";
                        }
                        break;

                    // Inicializacion runs neither check, so extra fields in the request are not
                    // refused.
                    case SylaRix.trnRequestValues.availableOperatives.Inicializacion:
                        valRet = "Correcto";
                        break;

                    // Venta additionally fills cashback, tip and currency defaults and turns
                    // trn_referencia_1 into the normalised list in referenciasTotales.
                    case SylaRix.trnRequestValues.availableOperatives.Venta:
                        try
                        {
                            retValida = ValidarCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValida.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValida, EventLogEntryType.Information);
                                return retValida;
                            }
                            retValidaEspeciales = noAceptaCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValidaEspeciales.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValidaEspeciales, EventLogEntryType.Information);
                                return retValidaEspeciales;
                            }
                            // These defaults are written only after both checks.
                            // ValidarCamposSocket refuses a cashback of 0, so it would fail if the
                            // default were set first. From here on, both fields hold a value.
                            if (string.IsNullOrEmpty(requestValues.trn_cashback_amount))
                            {
                                requestValues.trn_cashback_amount = "0";
                            }
                            if (string.IsNullOrEmpty(requestValues.trn_tip_amount))
                            {
                                requestValues.trn_tip_amount = "0";
                            }
                            // An empty currency defaults to 484, one of the two codes
                            // ValidarCamposSocket accepts.
                            if (string.IsNullOrEmpty(requestValues.trn_cur_id1))
                            {
                                requestValues.trn_cur_id1 = "484";
                            }
                            // referenciasTotales is rebuilt from scratch on each validation, so a
                            // list from an earlier request cannot remain.
                            requestValues.referenciasTotales = string.Empty;
                            int validaReferencia = 0;
                            if (!string.IsNullOrEmpty(requestValues.trn_referencia_1))
                            {
                                // Only a comma-separated value enters the loop. A single reference
                                // with no comma skips it and leaves referenciasTotales empty.
                                if (requestValues.trn_referencia_1.IndexOf(',') != -1)
                                {
                                    // Example: "AB1, ,C-2" splits into three pieces and becomes
                                    // "AB1, ,C-2". The first piece is added as is, each later
                                    // piece is preceded by ',', and a blank piece is kept as one
                                    // space so its position survives.
                                    string[] aReferencia = requestValues.trn_referencia_1.Split(',');
                                    foreach (string cadaRef in aReferencia)
                                    {
                                        ++validaReferencia;
                                        // The comma goes before every piece except the first, so n
                                        // pieces give n-1 commas.
                                        if (validaReferencia > 1)
                                        {
                                            requestValues.referenciasTotales += ',';
                                        }
                                        // Whitespace-only pieces keep their slot as a single space
                                        // rather than being dropped, whatever their original
                                        // width.
                                        if (string.IsNullOrEmpty(cadaRef.Trim()))
                                        {
                                            requestValues.referenciasTotales += ' ';
                                        }
                                        else
                                        {
                                            // The 20-character limit and the character test apply
                                            // to the untrimmed piece, so surrounding spaces count
                                            // toward the limit, but the stored value is trimmed.
                                            // For example, "  A1" is checked as four characters
                                            // and stored as "A1".
                                            if (cadaRef.Length <= 20)
                                            {
                                                if (isAlfaNumerico(cadaRef))
                                                {
                                                    requestValues.referenciasTotales += cadaRef.Trim();
                                                }
                                                else
                                                {
                                                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencia no tiene el formato correcto" +
                                                        "|dcs_form=" + operacion.ToString() + "|";
                                                }
                                            }
                                            else
                                            {
                                                return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencia no tiene el formato correcto" +
                                                    "|dcs_form=" + operacion.ToString() + "|";
                                            }
                                        }
                                    }
                                    // The count is tested after the loop. So 11 or more pieces (10
                                    // or more commas) are refused only after every piece has
                                    // passed its own checks; a bad piece is reported first.
                                    if (validaReferencia > 10)
                                    {
                                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencias no tiene el formato correcto" +
                                            "|dcs_form=" + operacion.ToString() + "|";
                                    }
                                }
                                // Ten blank pieces produce exactly ten spaces joined by nine
                                // commas, which is what this compares against, and that case is
                                // treated as no references at all. Fewer blank pieces do not match
                                // and are kept as they are.
                                if (requestValues.referenciasTotales == " , , , , , , , , , ")
                                {
                                    requestValues.referenciasTotales = string.Empty;
                                }
                            }
                            else
                            {
                                requestValues.referenciasTotales = string.Empty;
                            }

                            valRet = "Correcto";
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception" + ex.ToString());
                            return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                                "|dcs_form=" + operacion.ToString() + "|";
                        }
                        break;
                    // The two case labels share one block, so NoShow and DAdelantado validate
                    // identically; only the call made in ejecutaLlamada differs.
                    case SylaRix.trnRequestValues.availableOperatives.NoShow:
                    case SylaRix.trnRequestValues.availableOperatives.DAdelantado:
                        try
                        {
                            retValida = ValidarCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValida.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValida, EventLogEntryType.Information);
                                return retValida;
                            }
                            retValidaEspeciales = noAceptaCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValidaEspeciales.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValidaEspeciales, EventLogEntryType.Information);
                                return retValidaEspeciales;
                            }
                            // Unlike Venta, no cashback or tip defaults are set here, since
                            // neither field is in this set.
                            if (string.IsNullOrEmpty(requestValues.trn_cur_id1))
                            {
                                requestValues.trn_cur_id1 = "484";
                            }
                            requestValues.referenciasTotales = string.Empty;
                            int validaReferencia = 0;
                            if (!string.IsNullOrEmpty(requestValues.trn_referencia_1))
                            {
                                if (requestValues.trn_referencia_1.IndexOf(',') != -1)
                                {
                                    string[] aReferencia = requestValues.trn_referencia_1.Split(',');
                                    foreach (string cadaRef in aReferencia)
                                    {
                                        ++validaReferencia;
                                        if (validaReferencia > 1)
                                        {
                                            requestValues.referenciasTotales += ',';
                                        }
                                        if (string.IsNullOrEmpty(cadaRef.Trim()))
                                        {
                                            requestValues.referenciasTotales += ' ';
                                        }
                                        else
                                        {
                                            if (cadaRef.Length <= 20)
                                            {
                                                if (isAlfaNumerico(cadaRef))
                                                {
                                                    requestValues.referenciasTotales += cadaRef.Trim();
                                                }
                                                else
                                                {
                                                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencia no tiene el formato correcto" +
                                                        "|dcs_form=" + operacion.ToString() + "|";
                                                }
                                            }
                                            else
                                            {
                                                return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencia no tiene el formato correcto" +
                                                    "|dcs_form=" + operacion.ToString() + "|";
                                            }
                                        }
                                    }
                                    if (validaReferencia > 10)
                                    {
                                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencias no tiene el formato correcto" +
                                            "|dcs_form=" + operacion.ToString() + "|";
                                    }
                                }
                                if (requestValues.referenciasTotales == " , , , , , , , , , ")
                                {
                                    requestValues.referenciasTotales = string.Empty;
                                }
                            }
                            else
                            {
                                requestValues.referenciasTotales = string.Empty;
                            }

                            valRet = "Correcto";
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception" + ex.ToString());
                            return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                                "|dcs_form=" + operacion.ToString() + "|";
                        }
                        break;
                    // Devolucion repeats the currency default and the reference steps. Its extra
                    // requirements, the tracking number and the authorization code, are enforced
                    // inside ValidarCamposSocket.
                    case SylaRix.trnRequestValues.availableOperatives.Devolucion:
                        try
                        {
                            retValida = ValidarCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValida.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValida, EventLogEntryType.Information);
                                return retValida;
                            }
                            retValidaEspeciales = noAceptaCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValidaEspeciales.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValidaEspeciales, EventLogEntryType.Information);
                                return retValidaEspeciales;
                            }
                            if (string.IsNullOrEmpty(requestValues.trn_cur_id1))
                            {
                                requestValues.trn_cur_id1 = "484";
                            }
                            requestValues.referenciasTotales = string.Empty;
                            int validaReferencia = 0;
                            if (!string.IsNullOrEmpty(requestValues.trn_referencia_1))
                            {
                                if (requestValues.trn_referencia_1.IndexOf(',') != -1)
                                {
                                    string[] aReferencia = requestValues.trn_referencia_1.Split(',');
                                    foreach (string cadaRef in aReferencia)
                                    {
                                        ++validaReferencia;
                                        if (validaReferencia > 1)
                                        {
                                            requestValues.referenciasTotales += ',';
                                        }
                                        if (string.IsNullOrEmpty(cadaRef.Trim()))
                                        {
                                            requestValues.referenciasTotales += ' ';
                                        }
                                        else
                                        {
                                            if (cadaRef.Length <= 20)
                                            {
                                                if (isAlfaNumerico(cadaRef))
                                                {
                                                    requestValues.referenciasTotales += cadaRef.Trim();
                                                }
                                                else
                                                {
                                                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencia no tiene el formato correcto" +
                                                        "|dcs_form=" + operacion.ToString() + "|";
                                                }
                                            }
                                            else
                                            {
                                                return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencia no tiene el formato correcto" +
                                                    "|dcs_form=" + operacion.ToString() + "|";
                                            }
                                        }
                                    }
                                    if (validaReferencia > 10)
                                    {
                                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencias no tiene el formato correcto" +
                                            "|dcs_form=" + operacion.ToString() + "|";
                                    }
                                }
                                if (requestValues.referenciasTotales == " , , , , , , , , , ")
                                {
                                    requestValues.referenciasTotales = string.Empty;
                                }
                            }
                            else
                            {
                                requestValues.referenciasTotales = string.Empty;
                            }

                            valRet = "Correcto";
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception" + ex.ToString());
                            return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                                "|dcs_form=" + operacion.ToString() + "|";
                        }
                        break;
                    // Ajuste does not default trn_tip_amount to 0 as Venta does, so a tip left out
                    // stays empty when opcpajuste receives it.
                    case SylaRix.trnRequestValues.availableOperatives.Ajuste:
                        try
                        {
                            retValida = ValidarCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValida.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValida, EventLogEntryType.Information);
                                return retValida;
                            }
                            retValidaEspeciales = noAceptaCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValidaEspeciales.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValidaEspeciales, EventLogEntryType.Information);
                                return retValidaEspeciales;
                            }
                            if (string.IsNullOrEmpty(requestValues.trn_cur_id1))
                            {
                                requestValues.trn_cur_id1 = "484";
                            }
                            requestValues.referenciasTotales = string.Empty;
                            int validaReferencia = 0;
                            if (!string.IsNullOrEmpty(requestValues.trn_referencia_1))
                            {
                                if (requestValues.trn_referencia_1.IndexOf(',') != -1)
                                {
                                    string[] aReferencia = requestValues.trn_referencia_1.Split(',');
                                    foreach (string cadaRef in aReferencia)
                                    {
                                        ++validaReferencia;
                                        if (validaReferencia > 1)
                                        {
                                            requestValues.referenciasTotales += ',';
                                        }
                                        if (string.IsNullOrEmpty(cadaRef.Trim()))
                                        {
                                            requestValues.referenciasTotales += ' ';
                                        }
                                        else
                                        {
                                            if (cadaRef.Length <= 20)
                                            {
                                                if (isAlfaNumerico(cadaRef))
                                                {
                                                    requestValues.referenciasTotales += cadaRef.Trim();
                                                }
                                                else
                                                {
                                                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencia no tiene el formato correcto" +
                                                        "|dcs_form=" + operacion.ToString() + "|";
                                                }
                                            }
                                            else
                                            {
                                                return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencia no tiene el formato correcto" +
                                                    "|dcs_form=" + operacion.ToString() + "|";
                                            }
                                        }
                                    }
                                    if (validaReferencia > 10)
                                    {
                                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencias no tiene el formato correcto" +
                                            "|dcs_form=" + operacion.ToString() + "|";
                                    }
                                }
                                if (requestValues.referenciasTotales == " , , , , , , , , , ")
                                {
                                    requestValues.referenciasTotales = string.Empty;
                                }
                            }
                            else
                            {
                                requestValues.referenciasTotales = string.Empty;
                            }

                            valRet = "Correcto";
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception" + ex.ToString());
                            return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                                "|dcs_form=" + operacion.ToString() + "|";
                        }
                        break;
                    // Cancelacion passes with only user, password and tracking number present,
                    // since currency is optional and is defaulted below.
                    case SylaRix.trnRequestValues.availableOperatives.Cancelacion:
                        try
                        {
                            retValida = ValidarCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValida.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValida, EventLogEntryType.Information);
                                return retValida;
                            }
                            retValidaEspeciales = noAceptaCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValidaEspeciales.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValidaEspeciales, EventLogEntryType.Information);
                                return retValidaEspeciales;
                            }
                            if (string.IsNullOrEmpty(requestValues.trn_cur_id1))
                            {
                                requestValues.trn_cur_id1 = "484";
                            }
                            requestValues.referenciasTotales = string.Empty;
                            int validaReferencia = 0;
                            if (!string.IsNullOrEmpty(requestValues.trn_referencia_1))
                            {
                                if (requestValues.trn_referencia_1.IndexOf(',') != -1)
                                {
                                    string[] aReferencia = requestValues.trn_referencia_1.Split(',');
                                    foreach (string cadaRef in aReferencia)
                                    {
                                        ++validaReferencia;
                                        if (validaReferencia > 1)
                                        {
                                            requestValues.referenciasTotales += ',';
                                        }
                                        if (string.IsNullOrEmpty(cadaRef.Trim()))
                                        {
                                            requestValues.referenciasTotales += ' ';
                                        }
                                        else
                                        {
                                            if (cadaRef.Length <= 20)
                                            {
                                                if (isAlfaNumerico(cadaRef))
                                                {
                                                    requestValues.referenciasTotales += cadaRef.Trim();
                                                }
                                                else
                                                {
                                                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencia no tiene el formato correcto" +
                                                        "|dcs_form=" + operacion.ToString() + "|";
                                                }
                                            }
                                            else
                                            {
                                                return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencia no tiene el formato correcto" +
                                                    "|dcs_form=" + operacion.ToString() + "|";
                                            }
                                        }
                                    }
                                    if (validaReferencia > 10)
                                    {
                                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencias no tiene el formato correcto" +
                                            "|dcs_form=" + operacion.ToString() + "|";
                                    }
                                }
                                if (requestValues.referenciasTotales == " , , , , , , , , , ")
                                {
                                    requestValues.referenciasTotales = string.Empty;
                                }
                            }
                            else
                            {
                                requestValues.referenciasTotales = string.Empty;
                            }

                            valRet = "Correcto";
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception" + ex.ToString());
                            return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                                "|dcs_form=" + operacion.ToString() + "|";
                        }
                        break;
                    // For CheckIn, a sent trn_delivery_amount has already been rewritten to two
                    // decimals by ValidarCamposSocket before this point.
                    case SylaRix.trnRequestValues.availableOperatives.CheckIn:
                        try
                        {
                            retValida = ValidarCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValida.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValida, EventLogEntryType.Information);
                                return retValida;
                            }
                            retValidaEspeciales = noAceptaCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValidaEspeciales.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValidaEspeciales, EventLogEntryType.Information);
                                return retValidaEspeciales;
                            }
                            if (string.IsNullOrEmpty(requestValues.trn_cur_id1))
                            {
                                requestValues.trn_cur_id1 = "484";
                            }
                            requestValues.referenciasTotales = string.Empty;
                            int validaReferencia = 0;
                            if (!string.IsNullOrEmpty(requestValues.trn_referencia_1))
                            {
                                if (requestValues.trn_referencia_1.IndexOf(',') != -1)
                                {
                                    string[] aReferencia = requestValues.trn_referencia_1.Split(',');
                                    foreach (string cadaRef in aReferencia)
                                    {
                                        ++validaReferencia;
                                        if (validaReferencia > 1)
                                        {
                                            requestValues.referenciasTotales += ',';
                                        }
                                        if (string.IsNullOrEmpty(cadaRef.Trim()))
                                        {
                                            requestValues.referenciasTotales += ' ';
                                        }
                                        else
                                        {
                                            if (cadaRef.Length <= 20)
                                            {
                                                if (isAlfaNumerico(cadaRef))
                                                {
                                                    requestValues.referenciasTotales += cadaRef.Trim();
                                                }
                                                else
                                                {
                                                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencia no tiene el formato correcto" +
                                                        "|dcs_form=" + operacion.ToString() + "|";
                                                }
                                            }
                                            else
                                            {
                                                return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencia no tiene el formato correcto" +
                                                    "|dcs_form=" + operacion.ToString() + "|";
                                            }
                                        }
                                    }
                                    if (validaReferencia > 10)
                                    {
                                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencias no tiene el formato correcto" +
                                            "|dcs_form=" + operacion.ToString() + "|";
                                    }
                                }
                                if (requestValues.referenciasTotales == " , , , , , , , , , ")
                                {
                                    requestValues.referenciasTotales = string.Empty;
                                }
                            }
                            else
                            {
                                requestValues.referenciasTotales = string.Empty;
                            }

                            valRet = "Correcto";
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception" + ex.ToString());
                            return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                                "|dcs_form=" + operacion.ToString() + "|";
                        }
                        break;
                    // CheckOut requires a non-empty trn_key and a positive amount; the rest
                    // follows the same pattern as the other transaction cases.
                    case SylaRix.trnRequestValues.availableOperatives.CheckOut:
                        try
                        {
                            retValida = ValidarCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValida.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValida, EventLogEntryType.Information);
                                return retValida;
                            }
                            retValidaEspeciales = noAceptaCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValidaEspeciales.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValidaEspeciales, EventLogEntryType.Information);
                                return retValidaEspeciales;
                            }
                            if (string.IsNullOrEmpty(requestValues.trn_cur_id1))
                            {
                                requestValues.trn_cur_id1 = "484";
                            }
                            requestValues.referenciasTotales = string.Empty;
                            int validaReferencia = 0;
                            if (!string.IsNullOrEmpty(requestValues.trn_referencia_1))
                            {
                                if (requestValues.trn_referencia_1.IndexOf(',') != -1)
                                {
                                    string[] aReferencia = requestValues.trn_referencia_1.Split(',');
                                    foreach (string cadaRef in aReferencia)
                                    {
                                        ++validaReferencia;
                                        if (validaReferencia > 1)
                                        {
                                            requestValues.referenciasTotales += ',';
                                        }
                                        if (string.IsNullOrEmpty(cadaRef.Trim()))
                                        {
                                            requestValues.referenciasTotales += ' ';
                                        }
                                        else
                                        {
                                            if (cadaRef.Length <= 20)
                                            {
                                                if (isAlfaNumerico(cadaRef))
                                                {
                                                    requestValues.referenciasTotales += cadaRef.Trim();
                                                }
                                                else
                                                {
                                                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencia no tiene el formato correcto" +
                                                        "|dcs_form=" + operacion.ToString() + "|";
                                                }
                                            }
                                            else
                                            {
                                                return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencia no tiene el formato correcto" +
                                                    "|dcs_form=" + operacion.ToString() + "|";
                                            }
                                        }
                                    }
                                    if (validaReferencia > 10)
                                    {
                                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencias no tiene el formato correcto" +
                                            "|dcs_form=" + operacion.ToString() + "|";
                                    }
                                }
                                if (requestValues.referenciasTotales == " , , , , , , , , , ")
                                {
                                    requestValues.referenciasTotales = string.Empty;
                                }
                            }
                            else
                            {
                                requestValues.referenciasTotales = string.Empty;
                            }

                            valRet = "Correcto";
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception" + ex.ToString());
                            return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                                "|dcs_form=" + operacion.ToString() + "|";
                        }
                        break;
                    case SylaRix.trnRequestValues.availableOperatives.AjusteCheckOut:
                        try
                        {
                            retValida = ValidarCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValida.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValida, EventLogEntryType.Information);
                                return retValida;
                            }
                            retValidaEspeciales = noAceptaCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValidaEspeciales.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValidaEspeciales, EventLogEntryType.Information);
                                return retValidaEspeciales;
                            }
                            if (string.IsNullOrEmpty(requestValues.trn_cur_id1))
                            {
                                requestValues.trn_cur_id1 = "484";
                            }
                            requestValues.referenciasTotales = string.Empty;
                            int validaReferencia = 0;
                            if (!string.IsNullOrEmpty(requestValues.trn_referencia_1))
                            {
                                if (requestValues.trn_referencia_1.IndexOf(',') != -1)
                                {
                                    string[] aReferencia = requestValues.trn_referencia_1.Split(',');
                                    foreach (string cadaRef in aReferencia)
                                    {
                                        ++validaReferencia;
                                        if (validaReferencia > 1)
                                        {
                                            requestValues.referenciasTotales += ',';
                                        }
                                        if (string.IsNullOrEmpty(cadaRef.Trim()))
                                        {
                                            requestValues.referenciasTotales += ' ';
                                        }
                                        else
                                        {
                                            if (cadaRef.Length <= 20)
                                            {
                                                if (isAlfaNumerico(cadaRef))
                                                {
                                                    requestValues.referenciasTotales += cadaRef.Trim();
                                                }
                                                else
                                                {
                                                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencia no tiene el formato correcto" +
                                                        "|dcs_form=" + operacion.ToString() + "|";
                                                }
                                            }
                                            else
                                            {
                                                return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencia no tiene el formato correcto" +
                                                    "|dcs_form=" + operacion.ToString() + "|";
                                            }
                                        }
                                    }
                                    if (validaReferencia > 10)
                                    {
                                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencias no tiene el formato correcto" +
                                            "|dcs_form=" + operacion.ToString() + "|";
                                    }
                                }
                                if (requestValues.referenciasTotales == " , , , , , , , , , ")
                                {
                                    requestValues.referenciasTotales = string.Empty;
                                }
                            }
                            else
                            {
                                requestValues.referenciasTotales = string.Empty;
                            }

                            valRet = "Correcto";
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception" + ex.ToString());
                            return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                                "|dcs_form=" + operacion.ToString() + "|";
                        }
                        break;
                    case SylaRix.trnRequestValues.availableOperatives.SalidaExpress:
                        try
                        {
                            retValida = ValidarCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValida.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValida, EventLogEntryType.Information);
                                return retValida;
                            }
                            retValidaEspeciales = noAceptaCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValidaEspeciales.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValidaEspeciales, EventLogEntryType.Information);
                                return retValidaEspeciales;
                            }
                            if (string.IsNullOrEmpty(requestValues.trn_cur_id1))
                            {
                                requestValues.trn_cur_id1 = "484";
                            }
                            requestValues.referenciasTotales = string.Empty;
                            int validaReferencia = 0;
                            if (!string.IsNullOrEmpty(requestValues.trn_referencia_1))
                            {
                                if (requestValues.trn_referencia_1.IndexOf(',') != -1)
                                {
                                    string[] aReferencia = requestValues.trn_referencia_1.Split(',');
                                    foreach (string cadaRef in aReferencia)
                                    {
                                        ++validaReferencia;
                                        if (validaReferencia > 1)
                                        {
                                            requestValues.referenciasTotales += ',';
                                        }
                                        if (string.IsNullOrEmpty(cadaRef.Trim()))
                                        {
                                            requestValues.referenciasTotales += ' ';
                                        }
                                        else
                                        {
                                            if (cadaRef.Length <= 20)
                                            {
                                                if (isAlfaNumerico(cadaRef))
                                                {
                                                    requestValues.referenciasTotales += cadaRef.Trim();
                                                }
                                                else
                                                {
                                                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencia no tiene el formato correcto" +
                                                        "|dcs_form=" + operacion.ToString() + "|";
                                                }
                                            }
                                            else
                                            {
                                                return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencia no tiene el formato correcto" +
                                                    "|dcs_form=" + operacion.ToString() + "|";
                                            }
                                        }
                                    }
                                    if (validaReferencia > 10)
                                    {
                                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencias no tiene el formato correcto" +
                                            "|dcs_form=" + operacion.ToString() + "|";
                                    }
                                }
                                if (requestValues.referenciasTotales == " , , , , , , , , , ")
                                {
                                    requestValues.referenciasTotales = string.Empty;
                                }
                            }
                            else
                            {
                                requestValues.referenciasTotales = string.Empty;
                            }

                            valRet = "Correcto";
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception" + ex.ToString());
                            return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                                "|dcs_form=" + operacion.ToString() + "|";
                        }
                        break;
                    case SylaRix.trnRequestValues.availableOperatives.CancelacionCheckIn:
                        try
                        {
                            retValida = ValidarCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValida.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValida, EventLogEntryType.Information);
                                return retValida;
                            }
                            retValidaEspeciales = noAceptaCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValidaEspeciales.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValidaEspeciales, EventLogEntryType.Information);
                                return retValidaEspeciales;
                            }
                            if (string.IsNullOrEmpty(requestValues.trn_cur_id1))
                            {
                                requestValues.trn_cur_id1 = "484";
                            }
                            requestValues.referenciasTotales = string.Empty;
                            int validaReferencia = 0;
                            if (!string.IsNullOrEmpty(requestValues.trn_referencia_1))
                            {
                                if (requestValues.trn_referencia_1.IndexOf(',') != -1)
                                {
                                    string[] aReferencia = requestValues.trn_referencia_1.Split(',');
                                    foreach (string cadaRef in aReferencia)
                                    {
                                        ++validaReferencia;
                                        if (validaReferencia > 1)
                                        {
                                            requestValues.referenciasTotales += ',';
                                        }
                                        if (string.IsNullOrEmpty(cadaRef.Trim()))
                                        {
                                            requestValues.referenciasTotales += ' ';
                                        }
                                        else
                                        {
                                            if (cadaRef.Length <= 20)
                                            {
                                                if (isAlfaNumerico(cadaRef))
                                                {
                                                    requestValues.referenciasTotales += cadaRef.Trim();
                                                }
                                                else
                                                {
                                                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencia no tiene el formato correcto" +
                                                        "|dcs_form=" + operacion.ToString() + "|";
                                                }
                                            }
                                            else
                                            {
                                                return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencia no tiene el formato correcto" +
                                                    "|dcs_form=" + operacion.ToString() + "|";
                                            }
                                        }
                                    }
                                    if (validaReferencia > 10)
                                    {
                                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencias no tiene el formato correcto" +
                                            "|dcs_form=" + operacion.ToString() + "|";
                                    }
                                }
                                if (requestValues.referenciasTotales == " , , , , , , , , , ")
                                {
                                    requestValues.referenciasTotales = string.Empty;
                                }
                            }
                            else
                            {
                                requestValues.referenciasTotales = string.Empty;
                            }

                            valRet = "Correcto";
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception" + ex.ToString());
                            return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                                "|dcs_form=" + operacion.ToString() + "|";
                        }
                        break;
                    // CambioDeCuarto needs both trn_key and trn_new_room to be non-empty; neither
                    // is checked for format.
                    case SylaRix.trnRequestValues.availableOperatives.CambioDeCuarto:
                        try
                        {
                            retValida = ValidarCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValida.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValida, EventLogEntryType.Information);
                                return retValida;
                            }
                            retValidaEspeciales = noAceptaCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValidaEspeciales.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValidaEspeciales, EventLogEntryType.Information);
                                return retValidaEspeciales;
                            }
                            if (string.IsNullOrEmpty(requestValues.trn_cur_id1))
                            {
                                requestValues.trn_cur_id1 = "484";
                            }
                            requestValues.referenciasTotales = string.Empty;
                            int validaReferencia = 0;
                            if (!string.IsNullOrEmpty(requestValues.trn_referencia_1))
                            {
                                if (requestValues.trn_referencia_1.IndexOf(',') != -1)
                                {
                                    string[] aReferencia = requestValues.trn_referencia_1.Split(',');
                                    foreach (string cadaRef in aReferencia)
                                    {
                                        ++validaReferencia;
                                        if (validaReferencia > 1)
                                        {
                                            requestValues.referenciasTotales += ',';
                                        }
                                        if (string.IsNullOrEmpty(cadaRef.Trim()))
                                        {
                                            requestValues.referenciasTotales += ' ';
                                        }
                                        else
                                        {
                                            if (cadaRef.Length <= 20)
                                            {
                                                if (isAlfaNumerico(cadaRef))
                                                {
                                                    requestValues.referenciasTotales += cadaRef.Trim();
                                                }
                                                else
                                                {
                                                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencia no tiene el formato correcto" +
                                                        "|dcs_form=" + operacion.ToString() + "|";
                                                }
                                            }
                                            else
                                            {
                                                return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencia no tiene el formato correcto" +
                                                    "|dcs_form=" + operacion.ToString() + "|";
                                            }
                                        }
                                    }
                                    if (validaReferencia > 10)
                                    {
                                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencias no tiene el formato correcto" +
                                            "|dcs_form=" + operacion.ToString() + "|";
                                    }
                                }
                                if (requestValues.referenciasTotales == " , , , , , , , , , ")
                                {
                                    requestValues.referenciasTotales = string.Empty;
                                }
                            }
                            else
                            {
                                requestValues.referenciasTotales = string.Empty;
                            }

                            valRet = "Correcto";
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception" + ex.ToString());
                            return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                                "|dcs_form=" + operacion.ToString() + "|";
                        }
                        break;
                    case SylaRix.trnRequestValues.availableOperatives.Reautorizacion:
                        try
                        {
                            retValida = ValidarCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValida.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValida, EventLogEntryType.Information);
                                return retValida;
                            }
                            retValidaEspeciales = noAceptaCamposSocket(socketCamposTrn, requestValues, operacion);
                            if (!retValidaEspeciales.Equals("Correcto"))
                            {
                                uSettings.LogEvent("Validación fallida: " + retValidaEspeciales, EventLogEntryType.Information);
                                return retValidaEspeciales;
                            }
                            if (string.IsNullOrEmpty(requestValues.trn_cur_id1))
                            {
                                requestValues.trn_cur_id1 = "484";
                            }
                            requestValues.referenciasTotales = string.Empty;
                            int validaReferencia = 0;
                            if (!string.IsNullOrEmpty(requestValues.trn_referencia_1))
                            {
                                if (requestValues.trn_referencia_1.IndexOf(',') != -1)
                                {
                                    string[] aReferencia = requestValues.trn_referencia_1.Split(',');
                                    foreach (string cadaRef in aReferencia)
                                    {
                                        ++validaReferencia;
                                        if (validaReferencia > 1)
                                        {
                                            requestValues.referenciasTotales += ',';
                                        }
                                        if (string.IsNullOrEmpty(cadaRef.Trim()))
                                        {
                                            requestValues.referenciasTotales += ' ';
                                        }
                                        else
                                        {
                                            if (cadaRef.Length <= 20)
                                            {
                                                if (isAlfaNumerico(cadaRef))
                                                {
                                                    requestValues.referenciasTotales += cadaRef.Trim();
                                                }
                                                else
                                                {
                                                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencia no tiene el formato correcto" +
                                                        "|dcs_form=" + operacion.ToString() + "|";
                                                }
                                            }
                                            else
                                            {
                                                return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencia no tiene el formato correcto" +
                                                    "|dcs_form=" + operacion.ToString() + "|";
                                            }
                                        }
                                    }
                                    if (validaReferencia > 10)
                                    {
                                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Referencias no tiene el formato correcto" +
                                            "|dcs_form=" + operacion.ToString() + "|";
                                    }
                                }
                                if (requestValues.referenciasTotales == " , , , , , , , , , ")
                                {
                                    requestValues.referenciasTotales = string.Empty;
                                }
                            }
                            else
                            {
                                requestValues.referenciasTotales = string.Empty;
                            }

                            valRet = "Correcto";
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception" + ex.ToString());
                            return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                                "|dcs_form=" + operacion.ToString() + "|";
                        }
                        break;
                    // The configuration cases have no try block. An exception thrown by either
                    // check here leaves validar unless it is an ArgumentNullException.
                    case SylaRix.trnRequestValues.availableOperatives.Mostrar_Configuracion:
                        retValida = ValidarCamposSocket(socketCamposTrn, requestValues, operacion);
                        if (!retValida.Equals("Correcto"))
                        {
                            uSettings.LogEvent("Validación fallida: " + retValida, EventLogEntryType.Information);
                            return retValida;
                        }
                        retValidaEspeciales = noAceptaCamposSocket(socketCamposTrn, requestValues, operacion);
                        if (!retValidaEspeciales.Equals("Correcto"))
                        {
                            uSettings.LogEvent("Validación fallida: " + retValidaEspeciales, EventLogEntryType.Information);
                            return retValidaEspeciales;
                        }
                        valRet = "Correcto";
                        break;
                    case SylaRix.trnRequestValues.availableOperatives.Actualizar_Configuracion:
                        retValida = ValidarCamposSocket(socketCamposTrn, requestValues, operacion);
                        if (!retValida.Equals("Correcto"))
                        {
                            uSettings.LogEvent("Validación fallida: " + retValida, EventLogEntryType.Information);
                            return retValida;
                        }
                        retValidaEspeciales = noAceptaCamposSocket(socketCamposTrn, requestValues, operacion);
                        if (!retValidaEspeciales.Equals("Correcto"))
                        {
                            uSettings.LogEvent("Validación fallida: " + retValidaEspeciales, EventLogEntryType.Information);
                            return retValidaEspeciales;
                        }
                        valRet = "Correcto";
                        break;
                    // ActualizaAppYDll is accepted without any field checks.
                    case SylaRix.trnRequestValues.availableOperatives.ActualizaAppYDll:
                        valRet = "Correcto";
                        break;
                    // An operation with no case here gets a full error reply that ends with
                    // dcs_status=ERROR instead of dcs_form.
                    default:
                        valRet = "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Operativa No Existe|dcs_status=ERROR|";
                        break;
                }

            }
            catch (ArgumentNullException exc)
            {
                // A null-argument failure outside the per-case handlers ends validation with the
                // whole exception text embedded in the reply.
                uSettings.LogEvent("Excepción al validar los datos", EventLogEntryType.Warning);
                return "|Respuesta=trn_internal_respcode=-2&trn_msg_host= " + exc + "|";
            }
            uSettings.LogEvent("Validación finalizada con resultado: " + valRet, EventLogEntryType.Information);
            return valRet;
        }

        /// <summary>
        /// Runs the operation chosen by operativas. Each transaction case stamps a type and subtype
        /// id onto the request, calls the matching method on the fresh instance uReverso, and logs
        /// before and after the call. The reply is then framed as
        /// "|Respuesta=&lt;reply&gt;|dcs_form=&lt;operation&gt;|". A case whose call throws returns
        /// its own framed error at once, skipping the final framing and the last two log entries.
        /// </summary>
        internal string ejecutaLlamada(SylaRix.trnRequestValues requestValues)
        {

            // A new instance per call, separate from uSettings, so state an operation method
            // leaves on it ends with this request.
            Caltazo uReverso = new Caltazo();
            string respuestaApp = string.Empty;

            switch (operacion)
            {
                case SylaRix.trnRequestValues.availableOperatives.Reverso:
                    // The ids are set before the call so the operation method receives them inside
                    // requestValues. Several cases share a pair (Inicializacion and Venta both use
                    // 60/0, Reimpresion and Reimp060 both use 2048/1), so the method called is
                    // what tells them apart.
                    requestValues.trn_trn_type_id = "1024";
                    requestValues.trn_subtype_id = "3";
                    try
                    {
                        uSettings.LogEvent("Inicio de operación: Reverso", EventLogEntryType.Information);
                        respuestaApp = uReverso.opsReverse(requestValues);
                        uSettings.LogEvent("Fin de operación: Reverso", EventLogEntryType.Information);
                    }
                    catch (Exception e)
                    {
                        // A failure inside the operation call returns a framed reply naming the
                        // operation, so the caller still gets the usual shape when the call
                        // throws.
                        Console.WriteLine("Exception" + e.ToString());
                        return "|Respuesta= La cadena de entrada no tiene el formato correcto " +
                            "|dcs_form=" + operacion.ToString() + "|";
                    }
                    break;

                case SylaRix.trnRequestValues.availableOperatives.Reimpresion:
                    requestValues.trn_trn_type_id = "2048";
                    requestValues.trn_subtype_id = "1";
                    try
                    {
                        uSettings.LogEvent("Inicio de operación: Reimpresion", EventLogEntryType.Information);
                        respuestaApp = uReverso.opspreimp(requestValues);
                        uSettings.LogEvent("Fin de operación: Reimpresion", EventLogEntryType.Information);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception" + e.ToString());
                        return "|Respuesta= La cadena de entrada no tiene el formato correcto " +
                            "|dcs_form=" + operacion.ToString() + "|";
                    }
                    break;

                case SylaRix.trnRequestValues.availableOperatives.Reimp060:
                    requestValues.trn_trn_type_id = "2048";
                    requestValues.trn_subtype_id = "1";
                    try
                    {
                        uSettings.LogEvent("Inicio de operación: Reimpresion", EventLogEntryType.Information);
                        respuestaApp = uReverso.opspreimp060(requestValues);

                        if (respuestaApp.Contains("trn_resp_code=-1")) //En este caso envia el trn_orig_id para recuperar
                        {
                            // The reply is read as '&'-separated key=value pairs, and the last
                            // trn_orig_id found wins. Example: "trn_resp_code=-1&trn_orig_id=123"
                            // yields 123. A bare "trn_orig_id" with no '=' would make eCampR[1]
                            // throw and end in the catch below.
                            string[] camposRetorno = respuestaApp.Split('&');
                            string trn_orig_id = "";
                            foreach (string cr in camposRetorno)
                            {
                                if (cr != string.Empty)
                                {
                                    string[] eCampR = cr.Split('=');
                                    if (eCampR[0].Equals("trn_orig_id"))
                                    {
                                        trn_orig_id = eCampR[1];
                                    }
                                }
                            }

                            // When a tracking number is found, it is written into the request and
                            // the reprint is sent again through opspreimp, whose reply replaces
                            // the first one. Without one, the reply says no sale with that
                            // reference exists.
                            if (!string.IsNullOrEmpty(trn_orig_id))
                            {
                                requestValues.trn_orig_id = trn_orig_id;
                                respuestaApp = uReverso.opspreimp(requestValues);
                            }
                            else
                            {
                                respuestaApp = "trn_internal_respcode=-2&trn_msg_host=Venta con la referencia ingresada no existe";
                            }
                        }
                        uSettings.LogEvent("Fin de operación: Reimpresion", EventLogEntryType.Information);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception" + e.ToString());
                        return "|Respuesta=La cadena de entrada no tiene el formato correcto " +
                            "|dcs_form=" + operacion.ToString() + "|";
                    }
                    break;

                // Inicializacion reaches opcpiniciallave without field checks from validar, so
                // whatever fields were parsed are passed along.
                case SylaRix.trnRequestValues.availableOperatives.Inicializacion:
                    requestValues.trn_trn_type_id = "60";
                    requestValues.trn_subtype_id = "0";
                    try
                    {
                        uSettings.LogEvent("Inicio de operación: Inicialización de llaves", EventLogEntryType.Information);
                        respuestaApp = uReverso.opcpiniciallave(requestValues);
                        uSettings.LogEvent("Fin de operación: Inicialización de llaves", EventLogEntryType.Information);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception" + e.ToString());
                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                            "|dcs_form=" + operacion.ToString() + "|";
                    }
                    break;
                case SylaRix.trnRequestValues.availableOperatives.Venta:
                    requestValues.trn_trn_type_id = "60";
                    requestValues.trn_subtype_id = "0";
                    try
                    {
                        uSettings.LogEvent("Inicio de operación: Venta", EventLogEntryType.Information);
                        respuestaApp = uReverso.opcpventa(requestValues);
                        uSettings.LogEvent("Fin de operación: Venta", EventLogEntryType.Information);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception" + e.ToString());
                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                            "|dcs_form=" + operacion.ToString() + "|";
                    }
                    break;

                // NoShow and DAdelantado share type 60 with Venta and differ from it and from each
                // other only by subtype, 1 and 2 against 0.
                case SylaRix.trnRequestValues.availableOperatives.NoShow:
                    requestValues.trn_trn_type_id = "60";
                    requestValues.trn_subtype_id = "1";
                    try
                    {
                        uSettings.LogEvent("Inicio de operación: No Show", EventLogEntryType.Information);
                        respuestaApp = uReverso.opcpnoshow(requestValues);
                        uSettings.LogEvent("Fin de operación: No Show", EventLogEntryType.Information);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception" + e.ToString());
                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                            "|dcs_form=" + operacion.ToString() + "|";
                    }
                    break;

                case SylaRix.trnRequestValues.availableOperatives.DAdelantado:
                    requestValues.trn_trn_type_id = "60";
                    requestValues.trn_subtype_id = "2";
                    try
                    {
                        uSettings.LogEvent("Inicio de operación: Depósito Adelantado", EventLogEntryType.Information);
                        respuestaApp = uReverso.opcpdepositoAdelantado(requestValues);
                        uSettings.LogEvent("Fin de operación: Depósito Adelantado", EventLogEntryType.Information);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception" + e.ToString());
                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                            "|dcs_form=" + operacion.ToString() + "|";
                    }
                    break;

                case SylaRix.trnRequestValues.availableOperatives.Devolucion:
                    requestValues.trn_trn_type_id = "40";
                    requestValues.trn_subtype_id = "0";
                    try
                    {
                        uSettings.LogEvent("Inicio de operación: Devolución", EventLogEntryType.Information);
                        respuestaApp = uReverso.opcpdevolucion(requestValues);
                        uSettings.LogEvent("Fin de operación: Devolución", EventLogEntryType.Information);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception" + e.ToString());
                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                            "|dcs_form=" + operacion.ToString() + "|";
                    }
                    break;

                // Ajuste, Cancelacion, AjusteCheckOut and CancelacionCheckIn all use type 120 and
                // are told apart by subtypes 1, 0, 3 and 2.
                case SylaRix.trnRequestValues.availableOperatives.Ajuste:
                    requestValues.trn_trn_type_id = "120";
                    requestValues.trn_subtype_id = "1";
                    try
                    {
                        uSettings.LogEvent("Inicio de operación: Ajuste", EventLogEntryType.Information);
                        respuestaApp = uReverso.opcpajuste(requestValues);
                        uSettings.LogEvent("Fin de operación: Ajuste", EventLogEntryType.Information);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception" + e.ToString());
                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                            "|dcs_form=" + operacion.ToString() + "|";
                    }
                    break;

                case SylaRix.trnRequestValues.availableOperatives.Cancelacion:
                    requestValues.trn_trn_type_id = "120";
                    requestValues.trn_subtype_id = "0";
                    try
                    {
                        uSettings.LogEvent("Inicio de operación: Cancelación", EventLogEntryType.Information);
                        respuestaApp = uReverso.opcpcancel(requestValues);
                        uSettings.LogEvent("Fin de operación: Cancelación", EventLogEntryType.Information);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception" + e.ToString());
                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                            "|dcs_form=" + operacion.ToString() + "|";
                    }
                    break;

                // CheckIn, CambioDeCuarto and Reautorizacion share type 28 with subtypes 3, 5 and
                // 4.
                case SylaRix.trnRequestValues.availableOperatives.CheckIn:
                    requestValues.trn_trn_type_id = "28";
                    requestValues.trn_subtype_id = "3";
                    try
                    {
                        uSettings.LogEvent("Inicio de operación: Check In", EventLogEntryType.Information);
                        respuestaApp = uReverso.opcpcheckin(requestValues);
                        uSettings.LogEvent("Fin de operación: Check In", EventLogEntryType.Information);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception" + e.ToString());
                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                            "|dcs_form=" + operacion.ToString() + "|";
                    }
                    break;

                // CheckOut and SalidaExpress share type 56 with subtypes 3 and 1.
                case SylaRix.trnRequestValues.availableOperatives.CheckOut:
                    requestValues.trn_trn_type_id = "56";
                    requestValues.trn_subtype_id = "3";
                    try
                    {
                        uSettings.LogEvent("Inicio de operación: Check Out", EventLogEntryType.Information);
                        respuestaApp = uReverso.opcpcheckout(requestValues);
                        uSettings.LogEvent("Fin de operación: Check Out", EventLogEntryType.Information);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception" + e.ToString());
                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                            "|dcs_form=" + operacion.ToString() + "|";
                    }
                    break;

                case SylaRix.trnRequestValues.availableOperatives.AjusteCheckOut:
                    requestValues.trn_trn_type_id = "120";
                    requestValues.trn_subtype_id = "3";
                    try
                    {
                        uSettings.LogEvent("Inicio de operación: Ajuste Check Out", EventLogEntryType.Information);
                        respuestaApp = uReverso.opspajustecheckout(requestValues);
                        uSettings.LogEvent("Fin de operación: Ajuste Check Out", EventLogEntryType.Information);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception" + e.ToString());
                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                            "|dcs_form=" + operacion.ToString() + "|";
                    }
                    break;

                case SylaRix.trnRequestValues.availableOperatives.SalidaExpress:
                    requestValues.trn_trn_type_id = "56";
                    requestValues.trn_subtype_id = "1";
                    try
                    {
                        uSettings.LogEvent("Inicio de operación: Salida Express", EventLogEntryType.Information);
                        respuestaApp = uReverso.opspsalidaexpress(requestValues);
                        uSettings.LogEvent("Fin de operación: Salida Express", EventLogEntryType.Information);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception" + e.ToString());
                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                            "|dcs_form=" + operacion.ToString() + "|";
                    }
                    break;

                case SylaRix.trnRequestValues.availableOperatives.CancelacionCheckIn:
                    requestValues.trn_trn_type_id = "120";
                    requestValues.trn_subtype_id = "2";
                    try
                    {
                        uSettings.LogEvent("Inicio de operación: Cancelación de Check In", EventLogEntryType.Information);
                        respuestaApp = uReverso.opspcancelcheckin(requestValues);
                        uSettings.LogEvent("Fin de operación: Cancelación de Check In", EventLogEntryType.Information);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception" + e.ToString());
                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                            "|dcs_form=" + operacion.ToString() + "|";
                    }
                    break;

                case SylaRix.trnRequestValues.availableOperatives.CambioDeCuarto:
                    requestValues.trn_trn_type_id = "28";
                    requestValues.trn_subtype_id = "5";
                    try
                    {
                        uSettings.LogEvent("Inicio de operación: Cambio de Cuarto", EventLogEntryType.Information);
                        respuestaApp = uReverso.opspcambioCuarto(requestValues);
                        uSettings.LogEvent("Fin de operación: Cambio de Cuarto", EventLogEntryType.Information);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception" + e.ToString());
                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                            "|dcs_form=" + operacion.ToString() + "|";
                    }
                    break;

                case SylaRix.trnRequestValues.availableOperatives.Reautorizacion:
                    requestValues.trn_trn_type_id = "28";
                    requestValues.trn_subtype_id = "4";
                    try
                    {
                        uSettings.LogEvent("Inicio de operación: Reautorización", EventLogEntryType.Information);
                        respuestaApp = uReverso.opspreautorizacion(requestValues);
                        uSettings.LogEvent("Fin de operación: Reautorización", EventLogEntryType.Information);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Exception" + e.ToString());
                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La cadena de entrada no tiene el formato correcto" +
                            "|dcs_form=" + operacion.ToString() + "|";
                    }
                    break;
                // Mostrar_Configuracion has no try block, so an exception from opspconf reaches
                // the caller instead of becoming a framed reply.
                case SylaRix.trnRequestValues.availableOperatives.Mostrar_Configuracion:
                    uSettings.LogEvent("Iniciando configuración para el punto de venta", EventLogEntryType.Information);
                    respuestaApp = uReverso.opspconf();
                    uSettings.LogEvent("Configuración finalizada para el punto de venta", EventLogEntryType.Information);
                    break;
                case SylaRix.trnRequestValues.availableOperatives.Actualizar_Configuracion:
                    // Incoming host, port, key, id and socket values are copied into their
                    // setting* counterparts as they are, so a field missing from the request is
                    // passed on empty. settinghost_update and settingport_update are the ones
                    // ActualizaAppYDll later reads for the update server.
                    requestValues.settinghost = requestValues.host;
                    requestValues.settingport = requestValues.port;
                    requestValues.settinghost_update = requestValues.host_update;
                    requestValues.settingport_update = requestValues.port_update;
                    requestValues.settingtimeout = requestValues.timeout;
                    requestValues.settingllave = requestValues.llave;
                    requestValues.settingmer_id = requestValues.mer_id;
                    requestValues.settingter_id = requestValues.ter_id;
                    requestValues.settingmerusd_id = requestValues.merusd_id;
                    requestValues.settingterusd_id = requestValues.terusd_id;
                    requestValues.settingpuertocom = requestValues.puertocom;
                    requestValues.settingcashback = requestValues.cashback;
                    requestValues.settingsocketip = requestValues.socketip;
                    requestValues.settingsocketport = requestValues.socketport;
                    requestValues.settinghttp_address = requestValues.http_address;
                    requestValues.settinghttp_port = requestValues.http_port;
                    uSettings.LogEvent("Iniciando actualización de configuración para el punto de venta", EventLogEntryType.Information);
                    respuestaApp = uReverso.opspupdateconf(requestValues);
                    // opgetconfiguracion runs after the update, as in getConfiguracion, reloading
                    // configuration values into requestValues.
                    uReverso.opgetconfiguracion(requestValues);
                    uSettings.LogEvent("Actualización de configuración finalizada para el punto de venta", EventLogEntryType.Information);
                    break;
                case SylaRix.trnRequestValues.availableOperatives.ActualizaAppYDll:
                    // The update runs in a fixed order: reload settings, point the static update
                    // host and port at the configured server, clear leftover files, download the
                    // tools, then compare version lists. Each step depends on the one before it.
                    try
                    {
                        uSettings.LogEvent("Iniciando actualización de la aplicación", EventLogEntryType.Information);
                        uReverso.opgetconfiguracion(requestValues);
                        hostU = requestValues.settinghost_update;
                        portU = requestValues.settingport_update;
                        // filePath is read again here rather than relying on getConfiguracion, and
                        // the same value is used for the download, the version check and the
                        // updater path.
                        filePath = uSettings.filesPath();
                        // clear works on the process's current directory and its direct
                        // subdirectories, not on filePath, so leftovers are removed from filePath
                        // only when the two are the same directory.
                        clear();
                        downloadUpdate(filePath);
                        // VerifyMD5 returns false when any server entry has no local match or when
                        // the downloaded list is empty; only then is the updater started.
                        if (!VerifyMD5(filePath))
                        {
                            // The downloaded list is deleted before Updater.exe starts, so it does
                            // not remain next to the regenerated local list.
                            if (File.Exists(filePath + "versionFileNew.v"))
                            {
                                File.Delete(filePath + "versionFileNew.v");
                            }
                            // Updater.exe is started from filePath through the shell and is not
                            // waited for, so this request replies while the updater may still be
                            // running.
                            var start = new ProcessStartInfo(filePath + @"Updater.exe");
                            start.UseShellExecute = true;
                            Process.Start(start);
                        }
                    }
                    catch (Exception exc)
                    {
                        // Any failure, including the "no diponible" exceptions from the download
                        // steps, becomes an error reply. On success respuestaApp stays empty, and
                        // the final reply is "|Respuesta=|dcs_form=ActualizaAppYDll|".
                        respuestaApp = "trn_internal_respcode=-2&trn_msg_host=" + exc.Message + "|dcs_status=ERROR|";
                    }
                    uSettings.LogEvent("Actualización finalizada de la aplicación", EventLogEntryType.Information);
                    break;
                default:
                    // After the final framing this becomes
                    // "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Operativa No
                    // Existe|dcs_status=ERROR||dcs_form=<operation name>|", with two '|' in a row
                    // where the inner and outer parts meet.
                    respuestaApp = "trn_internal_respcode=-2&trn_msg_host=Operativa No Existe|dcs_status=ERROR|";
                    break;
            }
            uSettings.LogEvent("Enviando respuesta al punto de venta", EventLogEntryType.Information);
            // Every reply that reaches this point gets the same frame. The dcs_form value is
            // operacion's name, not the text the client sent, so an unknown name shows the enum's
            // zero member.
            respuestaApp = "|Respuesta=" + respuestaApp + "|dcs_form=" + operacion.ToString() + "|";
            uSettings.LogEvent("TRN de respuesta: " + respuestaApp, EventLogEntryType.Information);
            return respuestaApp;
        }

        /// <summary>
        /// Tests each field whose flag is set, in a fixed order, and returns the first error reply
        /// or "Correcto". It also rewrites accepted money values in place: trn_amount through an
        /// es-MX currency format without symbol or grouping, and cashback, tip and extra charge as
        /// "0.00". Later checks and the operation calls therefore see two-decimal strings. Fields
        /// whose flag is absent are not looked at here; noAceptaCamposSocket handles those.
        /// </summary>
        public string ValidarCamposSocket(SylaRix.trnRequestValues.availableSocketCampos socketCamposTrn, SylaRix.trnRequestValues requestValues, SylaRix.trnRequestValues.availableOperatives operacion)
        {
            // User and password only need to be non-empty; their content is not checked.
            if (HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.Usuario))
            {
                if (string.IsNullOrEmpty(requestValues.trn_usr_id))
                {
                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Usuario no tiene el formato correcto" +
                        "|dcs_form=" + operacion.ToString() + "|";
                }
            }
            if (HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.Password))
            {
                if (string.IsNullOrEmpty(requestValues.trn_pss))
                {
                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Password no tiene el formato correcto" +
                        "|dcs_form=" + operacion.ToString() + "|";
                }
            }
            // Amount is the only money field that is mandatory when its flag is set; cashback, tip
            // and extra charge may be left empty.
            if (HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.Monto))
            {
                if (string.IsNullOrEmpty(requestValues.trn_amount))
                {
                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Monto no tiene el formato correcto" +
                        "|dcs_form=" + operacion.ToString() + "|";
                }
                // An amount passes only if it has just digits and dots, parses, is above zero and
                // formats to at most 11 characters. "0", "-5", "1,000" and "100000000" all fail.
                if (!isDouble(requestValues.trn_amount) || Convert.ToDouble(requestValues.trn_amount.Trim()) <= 0 || !islongitudDoble(requestValues.trn_amount.Trim()))
                {
                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Monto no tiene el formato correcto" +
                        "|dcs_form=" + operacion.ToString() + "|";
                }
                else
                {
                    try
                    {
                        // A new CultureInfo is built each time, so its NumberFormat can be changed
                        // without touching CurrentCulture. With the symbol and group separators
                        // blanked, "C2" gives a plain two-decimal string: "1234.5" becomes
                        // "1234.50" and "7" becomes "7.00".
                        NumberFormatInfo miArsFI = new CultureInfo("es-MX").NumberFormat;
                        miArsFI.CurrencyGroupSeparator = "";
                        miArsFI.CurrencySymbol = "";
                        miArsFI.NumberGroupSeparator = "";
                        var fTest = Convert.ToDouble(requestValues.trn_amount.Trim()).ToString("C2", miArsFI);
                        requestValues.trn_amount = fTest.ToString();
                        Console.WriteLine("Valor Monto final para TRN : " + requestValues.trn_amount);
                        eventLog.WriteEntry("Valor Monto final para TRN : " + requestValues.trn_amount, EventLogEntryType.Information);
                    }
                    catch (ArgumentNullException)
                    {
                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Configuracion es-MX no esta disponible" +
                        "|";
                    }
                }
            }
            if (HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.Cuotas))
            {
                // trn_qty_pay must consist of digits only. A missing value reaches Regex.IsMatch
                // as null, which throws ArgumentNullException, so the caller's catch answers with
                // its generic message instead of this one.
                if (!isNumeric(requestValues.trn_qty_pay))
                {
                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Meses no tiene el formato correcto" +
                        "|dcs_form=" + operacion.ToString() + "|";
                }
            }
            if (HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.CashBack))
            {
                // Cashback is optional, but when sent it must be above zero. The accepted value is
                // rewritten as "0.00", so "15" becomes "15.00".
                if (!string.IsNullOrEmpty(requestValues.trn_cashback_amount))
                {
                    if (!isDouble(requestValues.trn_cashback_amount) || Convert.ToDouble(requestValues.trn_cashback_amount.Trim()) <= 0 || !islongitudDoble(requestValues.trn_cashback_amount.Trim()))
                    {
                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Cashback no tiene el formato correcto" +
                            "|dcs_form=" + operacion.ToString() + "|";
                    }
                    requestValues.trn_cashback_amount = Convert.ToDouble(requestValues.trn_cashback_amount.Trim()).ToString("0.00");
                }
            }
            if (HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.Propina))
            {
                if (!string.IsNullOrEmpty(requestValues.trn_tip_amount))
                {
                    // A tip may be zero, unlike cashback and amount, and is rewritten to two
                    // decimals when accepted.
                    if (operacion == SylaRix.trnRequestValues.availableOperatives.Ajuste)
                    {
                        if (!isDouble(requestValues.trn_tip_amount) || Convert.ToDouble(requestValues.trn_tip_amount.Trim()) < 0 || !islongitudDoble(requestValues.trn_tip_amount.Trim()))
                        {
                            return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Propina no tiene el formato correcto" +
                                "|dcs_form=" + operacion.ToString() + "|";
                        }
                        requestValues.trn_tip_amount = Convert.ToDouble(requestValues.trn_tip_amount.Trim()).ToString("0.00");
                    }
                    else
                    {
                        if (!isDouble(requestValues.trn_tip_amount) || Convert.ToDouble(requestValues.trn_tip_amount.Trim()) < 0 || !islongitudDoble(requestValues.trn_tip_amount.Trim()))
                        {
                            return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Propina no tiene el formato correcto" +
                                "|dcs_form=" + operacion.ToString() + "|";
                        }
                        requestValues.trn_tip_amount = Convert.ToDouble(requestValues.trn_tip_amount.Trim()).ToString("0.00");
                    }
                }
            }
            if (HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.TipoMoneda))
            {
                // Currency is optional here. When given, it must be digits and exactly the string
                // "484" or "840", so "0484" is refused even though it is numeric. An empty value
                // passes, and validar fills in 484 afterwards.
                if (!string.IsNullOrEmpty(requestValues.trn_cur_id1))
                {
                    if (isNumeric(requestValues.trn_cur_id1))
                    {
                        if (requestValues.trn_cur_id1 != "484" && requestValues.trn_cur_id1 != "840")
                        {
                            return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Tipo de moneda no soportado" +
                                "|dcs_form=" + operacion.ToString() + "|";
                        }
                    }
                    else
                    {
                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Tipo de moneda no tiene el formato correcto" +
                            "|dcs_form=" + operacion.ToString() + "|";
                    }
                }
            }
            // This runs after both amounts were normalised; empty values fail isDouble and are
            // skipped. So it only fires when both a tip and a cashback above zero were sent: tip
            // "5" with cashback "10" is refused, while tip "0" with cashback "10" passes.
            if (HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.CashBack) && HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.Propina))
            {
                if (isDouble(requestValues.trn_tip_amount) && Convert.ToDouble(requestValues.trn_tip_amount) > 0)
                {
                    if (isDouble(requestValues.trn_cashback_amount) && Convert.ToDouble(requestValues.trn_cashback_amount) > 0)
                    {
                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Puede tener solo propina o cahsback" +
                            "|dcs_form=" + operacion.ToString() + "|";
                    }
                }
            }
            if (HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.NumSeguimiento))
            {
                // For Reimpresion neither the presence test nor the digits-only test applies, so
                // its tracking number is optional. Every other operation with this flag must send
                // a digits-only trn_orig_id.
                if (string.IsNullOrEmpty(requestValues.trn_orig_id) && operacion != SylaRix.trnRequestValues.availableOperatives.Reimpresion)
                {
                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Numero de seguimiento no tiene el formato correcto" +
                        "|dcs_form=" + operacion.ToString() + "|";
                }
                else
                {
                    if (!isNumeric(requestValues.trn_orig_id) && operacion != SylaRix.trnRequestValues.availableOperatives.Reimpresion)
                    {
                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Numero de seguimiento no tiene el formato correcto" +
                            "|dcs_form=" + operacion.ToString() + "|";
                    }
                }
            }
            if (HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.CodigoAutorizacion))
            {
                if (string.IsNullOrEmpty(requestValues.trn_auth_code))
                {
                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Codigo de autorizacion no tiene el formato correcto" +
                        "|dcs_form=" + operacion.ToString() + "|";
                }
                // The authorization code may hold ASCII letters, digits and spaces only; its
                // length is not limited.
                if (!isAlfaNumericAuth(requestValues.trn_auth_code))
                {
                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Codigo de autorizacion no tiene el formato correcto" +
                        "|dcs_form=" + operacion.ToString() + "|";
                }
            }
            if (HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.Cuarto))
            {
                // Room numbers only need to be non-empty; any characters are accepted.
                if (string.IsNullOrEmpty(requestValues.trn_key))
                {
                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Numero de cuarto no tiene el formato correcto" +
                        "|dcs_form=" + operacion.ToString() + "|";
                }
            }
            if (HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.NuevoCuarto))
            {
                if (string.IsNullOrEmpty(requestValues.trn_new_room))
                {
                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Nuevo Numero de cuarto no tiene el formato correcto" +
                        "|dcs_form=" + operacion.ToString() + "|";
                }
            }
            if (HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.CargoExtra))
            {
                // The extra charge is optional, must be above zero when sent, and is stored back
                // in "0.00" form.
                if (!string.IsNullOrEmpty(requestValues.trn_delivery_amount))
                {
                    if (!isDouble(requestValues.trn_delivery_amount) || Convert.ToDouble(requestValues.trn_delivery_amount.Trim()) <= 0 || !islongitudDoble(requestValues.trn_delivery_amount.Trim()))
                    {
                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Cashback no tiene el formato correcto" +
                            "|dcs_form=" + operacion.ToString() + "|";
                    }
                    requestValues.trn_delivery_amount = Convert.ToDouble(requestValues.trn_delivery_amount.Trim()).ToString("0.00");
                }
            }
            if (HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.AbilitaMOTO))
            {
                if (!string.IsNullOrEmpty(requestValues.trn_moto))
                {
                    // trn_moto is converted with Convert.ToInt16, so a non-numeric value throws
                    // FormatException and ends in the caller's catch. A value of 1 turns on the
                    // manual-entry checks below, 0 passes with none, and any other number is
                    // refused.
                    if (Convert.ToInt16(requestValues.trn_moto) == 1)
                    {
                        // With manual entry, the expiration must be present, exactly four
                        // characters long and not before the current month as bCardExpired
                        // computes it.
                        if (string.IsNullOrEmpty(requestValues.trn_exp_date))
                        {
                            return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La Fecha de expiracion no tiene el formato correcto" +
                                "|dcs_form=" + operacion.ToString() + "|";
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(requestValues.trn_exp_date) && requestValues.trn_exp_date.Length != 4)
                            {
                                return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La Fecha de expiracion no tiene el formato correcto" +
                                    "|dcs_form=" + operacion.ToString() + "|";
                            }
                            else
                            {
                                // This call is reached only after the four-character test, but
                                // bCardExpired uses Int32.Parse. Four non-digit characters
                                // therefore throw FormatException instead of producing this error.
                                if (bCardExpired(requestValues.trn_exp_date))
                                {
                                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=La tarjeta esta expirada, no es posible continuar con la transacion" +
                                "|dcs_form=" + operacion.ToString() + "|";
                                }
                            }
                        }
                        // The card number needs at least 14 characters; which characters they are
                        // is not checked.
                        if (string.IsNullOrEmpty(requestValues.trn_card_number))
                        {
                            return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=El Numero de tarjeta no tiene el formato correcto" +
                                "|dcs_form=" + operacion.ToString() + "|";
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(requestValues.trn_card_number) && requestValues.trn_card_number.Length < 14)
                            {
                                return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=El Numero de tarjeta no tiene el formato correcto" +
                                    "|dcs_form=" + operacion.ToString() + "|";
                            }
                        }
                        // flag_cvc must be a digits-only 0 or 1; when it is 1, trn_cvc must be
                        // digits only and 3 or 4 characters long. Because of the numeric
                        // conversion, "01" counts as 1, while a value such as "2" is refused.
                        if (string.IsNullOrEmpty(requestValues.flag_cvc))
                        {
                            return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Flag cvc 0 o 1, no tiene el formato correcto" +
                                "|dcs_form=" + operacion.ToString() + "|";
                        }
                        else
                        {
                            if (isNumeric(requestValues.flag_cvc))
                            {
                                if (Convert.ToInt16(requestValues.flag_cvc) == 1)
                                {
                                    if (string.IsNullOrEmpty(requestValues.trn_cvc))
                                    {
                                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Cvc no tiene el formato correcto" +
                                            "|dcs_form=" + operacion.ToString() + "|";
                                    }
                                    else
                                    {
                                        if (isNumeric(requestValues.trn_cvc))
                                        {
                                            if (requestValues.trn_cvc.Length != 3 && requestValues.trn_cvc.Length != 4)
                                            {
                                                return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Cvc no tiene el formato correcto" +
                                                    "|dcs_form=" + operacion.ToString() + "|";
                                            }
                                        }
                                        else
                                        {
                                            return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Cvc no tiene el formato correcto" +
                                                "|dcs_form=" + operacion.ToString() + "|";
                                        }
                                    }
                                }
                                else
                                {
                                    if (Convert.ToInt16(requestValues.flag_cvc) != 0)
                                    {
                                        return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Flag cvc 0 o 1, no tiene el formato correcto" +
                                             "|dcs_form=" + operacion.ToString() + "|";
                                    }
                                }
                            }
                            else
                            {
                                return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=Flag cvc 0 o 1, no tiene el formato correcto" +
                                     "|dcs_form=" + operacion.ToString() + "|";
                            }
                        }
                    }
                    else
                    {
                        if (Convert.ToInt16(requestValues.trn_moto) != 0)
                        {
                            return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=moto no tiene el formato correcto" +
                                "|dcs_form=" + operacion.ToString() + "|";
                        }
                    }
                }
            }
            return "Correcto";
        }

        /// <summary>
        /// Refuses fields the operation does not accept. For each flag missing from
        /// socketCamposTrn, a non-empty value in its field produces "&lt;label&gt; no soporta
        /// &lt;field&gt;". The readable label is chosen first; an operation without a case here,
        /// such as Reimp060, keeps the initial "Venta". Example: Reverso with trn_amount set
        /// returns a reply whose message is "Reverso no soporta monto".
        /// </summary>
        public string noAceptaCamposSocket(SylaRix.trnRequestValues.availableSocketCampos socketCamposTrn, SylaRix.trnRequestValues requestValues, SylaRix.trnRequestValues.availableOperatives operacion)
        {
            string mTrn = "Venta";
            switch (operacion)
            {
                case SylaRix.trnRequestValues.availableOperatives.Reverso:
                    mTrn = "Reverso";
                    break;
                case SylaRix.trnRequestValues.availableOperatives.Reimpresion:
                    mTrn = "Reimpresion";
                    break;
                case SylaRix.trnRequestValues.availableOperatives.Inicializacion:
                    mTrn = "Inicializacion";
                    break;
                case SylaRix.trnRequestValues.availableOperatives.Venta:
                    mTrn = "Venta";
                    break;
                case SylaRix.trnRequestValues.availableOperatives.NoShow:
                    mTrn = "No show";
                    break;
                case SylaRix.trnRequestValues.availableOperatives.DAdelantado:
                    mTrn = "Deposito adelantado";
                    break;
                case SylaRix.trnRequestValues.availableOperatives.Devolucion:
                    mTrn = "Devolucion";
                    break;
                case SylaRix.trnRequestValues.availableOperatives.Ajuste:
                    mTrn = "Ajuste";
                    break;
                case SylaRix.trnRequestValues.availableOperatives.Cancelacion:
                    mTrn = "Cancelacion";
                    break;
                case SylaRix.trnRequestValues.availableOperatives.CancelacionCheckIn:
                    mTrn = "Cancelacion de check in";
                    break;
                case SylaRix.trnRequestValues.availableOperatives.AjusteCheckOut:
                    mTrn = "Ajuste de check out";
                    break;
                case SylaRix.trnRequestValues.availableOperatives.CheckIn:
                    mTrn = "Check in";
                    break;
                case SylaRix.trnRequestValues.availableOperatives.CheckOut:
                    mTrn = "Check out";
                    break;
                case SylaRix.trnRequestValues.availableOperatives.SalidaExpress:
                    mTrn = "Salida express";
                    break;
                case SylaRix.trnRequestValues.availableOperatives.Reautorizacion:
                    mTrn = "Reautorizacion";
                    break;
                case SylaRix.trnRequestValues.availableOperatives.CambioDeCuarto:
                    mTrn = "Cambio de cuarto";
                    break;
                case SylaRix.trnRequestValues.availableOperatives.Mostrar_Configuracion:
                    mTrn = "Mostrar configuracion";
                    break;
                case SylaRix.trnRequestValues.availableOperatives.Actualizar_Configuracion:
                    mTrn = "Actualizar configuracion";
                    break;
                case SylaRix.trnRequestValues.availableOperatives.ActualizaAppYDll:
                    mTrn = "Actualizar aplicación";
                    break;
                default:
                    break;
            }
            // The checks run in this fixed order and stop at the first hit, so a request with
            // several disallowed fields reports only the first one in this list.
            if (!HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.Monto))
            {
                if (!string.IsNullOrEmpty(requestValues.trn_amount))
                {
                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=" + mTrn + " no soporta monto" +
                        "|dcs_form=" + operacion.ToString() + "|";
                }
            }
            // TipoMoneda is in every set assigned in operativas, so this test only applies when
            // socketCamposTrn holds the default, as for the configuration operations.
            if (!HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.TipoMoneda))
            {
                if (!string.IsNullOrEmpty(requestValues.trn_cur_id1))
                {
                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=" + mTrn + " no soporta tipo de moneda" +
                        "|dcs_form=" + operacion.ToString() + "|";
                }
            }
            if (!HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.Cuotas))
            {
                // Instalments are the one field tolerated without its flag, provided the value is
                // exactly "1"; " 1" or "01" are still refused.
                if (!string.IsNullOrEmpty(requestValues.trn_qty_pay) && requestValues.trn_qty_pay != "1")
                {
                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=" + mTrn + " no soporta cuotas" +
                        "|dcs_form=" + operacion.ToString() + "|";
                }
            }
            if (!HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.Propina))
            {
                if (!string.IsNullOrEmpty(requestValues.trn_tip_amount))
                {
                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=" + mTrn + " no soporta propina" +
                        "|dcs_form=" + operacion.ToString() + "|";
                }
            }
            if (!HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.CashBack))
            {
                if (!string.IsNullOrEmpty(requestValues.trn_cashback_amount))
                {
                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=" + mTrn + " no soporta cashback" +
                        "|dcs_form=" + operacion.ToString() + "|";
                }
            }
            // Reimp060 has no tracking-number flag, so a trn_orig_id sent with it is refused here,
            // even though ejecutaLlamada may set one itself after validation.
            if (!HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.NumSeguimiento))
            {
                if (!string.IsNullOrEmpty(requestValues.trn_orig_id))
                {
                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=" + mTrn + " no soporta numero de seguimiento" +
                        "|dcs_form=" + operacion.ToString() + "|";
                }
            }
            if (!HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.CodigoAutorizacion))
            {
                if (!string.IsNullOrEmpty(requestValues.trn_auth_code))
                {
                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=" + mTrn + " no soporta codigo de autentificacion" +
                        "|dcs_form=" + operacion.ToString() + "|";
                }
            }
            if (!HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.Cuarto))
            {
                if (!string.IsNullOrEmpty(requestValues.trn_key))
                {
                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=" + mTrn + " no soporta numero de cuarto" +
                        "|dcs_form=" + operacion.ToString() + "|";
                }
            }
            if (!HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.NuevoCuarto))
            {
                if (!string.IsNullOrEmpty(requestValues.trn_new_room))
                {
                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=" + mTrn + " no soporta nuevo numero de cuarto" +
                        "|dcs_form=" + operacion.ToString() + "|";
                }
            }
            if (!HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.CargoExtra))
            {
                if (!string.IsNullOrEmpty(requestValues.trn_delivery_amount))
                {
                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=" + mTrn + " no soporta cargo extra" +
                        "|dcs_form=" + operacion.ToString() + "|";
                }
            }
            // trn_moto counts as present even when it is "0", so an operation without AbilitaMOTO
            // refuses a request that explicitly turns manual entry off.
            if (!HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.AbilitaMOTO))
            {
                if (!string.IsNullOrEmpty(requestValues.trn_moto))
                {
                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=" + mTrn + " no soporta forma manual" +
                        "|dcs_form=" + operacion.ToString() + "|";
                }
            }
            if (!HasFlag(socketCamposTrn, SylaRix.trnRequestValues.availableSocketCampos.Referencia))
            {
                if (!string.IsNullOrEmpty(requestValues.trn_referencia_1))
                {
                    return "|Respuesta=trn_internal_respcode=-2&trn_msg_host=" + mTrn + " no soporta referencias" +
                        "|dcs_form=" + operacion.ToString() + "|";
                }
            }
            return "Correcto";
        }

        /// <summary>
        /// Accepts only strings made of digits and dots that Double.TryParse also accepts under the
        /// current culture. "12.5" and ".5" pass; "1.2.3" fails the parse; "-1", "1e3", "1,000" and
        /// " 1" fail the character test. Null and empty return false.
        /// </summary>
        public bool isDouble(string strTextEntry)
        {
            Regex objNotDoublePattern = new Regex("[^0-9.]");
            if (!String.IsNullOrEmpty(strTextEntry))
            {
                if (!objNotDoublePattern.IsMatch(strTextEntry) && strTextEntry != "")
                {
                    double result;
                    if (Double.TryParse(strTextEntry, out result)) { return true; }
                    else return false;
                }
                else { return false; }
            }
            else { return false; }
        }

        /// <summary>
        /// True only for a non-empty string of ASCII digits of any length, such as "0012". An empty
        /// string gives false, and null throws ArgumentNullException from Regex.IsMatch.
        /// </summary>
        public bool isNumeric(string strTextEntry)
        {
            Regex objNotIntPattern = new Regex("[^0-9]");
            return !objNotIntPattern.IsMatch(strTextEntry) && strTextEntry != "";
        }

        public bool islongitudDoble(string strTextEntry)
        {
            if (Convert.ToDouble(strTextEntry.Trim()).ToString("0.00").Length <= 11)

            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Checks one character at a time. ASCII letters, digits, '.', '/', '+', '-' and space are
        /// allowed, and the first other character returns false. An empty string returns true, and
        /// accented letters such as 'ñ' are refused.
        /// </summary>
        public bool isAlfaNumerico(string strTextEntry)
        {
            bool caracterValido = false;
            for (int i = 0; i < strTextEntry.Length; i++)
            {
                caracterValido = false;
                Regex objNotIntPattern = new Regex("[^a-zA-Z0-9./+-]");

                if (!objNotIntPattern.IsMatch(strTextEntry.Substring(i, 1)))
                {
                    caracterValido = true;
                }
                if (strTextEntry.Substring(i, 1) == " ") { caracterValido = true; }
                if (caracterValido == false)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the same per-character test with a narrower set: only ASCII letters, digits and
        /// space. "AB12" passes, "AB-12" does not, and an empty string returns true.
        /// </summary>
        public bool isAlfaNumericAuth(string strTextEntry)
        {
            bool caracterValido = false;
            for (int i = 0; i < strTextEntry.Length; i++)
            {
                caracterValido = false;
                Regex objNotIntPattern = new Regex("[^a-zA-Z0-9]");

                if (!objNotIntPattern.IsMatch(strTextEntry.Substring(i, 1)))
                {
                    caracterValido = true;
                }
                if (strTextEntry.Substring(i, 1) == " ") { caracterValido = true; }
                if (caracterValido == false)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the current two-digit year followed by the two-digit month, reads it as an
        /// integer and compares it with the card value, so the card value must be written year
        /// first (YYMM). Expired means strictly greater: a card value equal to the current YYMM is
        /// still valid, and leading zeros don't matter because both sides are parsed as integers. A
        /// non-numeric value throws FormatException from Int32.Parse.
        /// </summary>
        public bool bCardExpired(string sExpDate)
        {
            int iCardExpiration = 0;
            bool bCardExpired = false;
            iCardExpiration = Int32.Parse(sExpDate);
            if (Int32.Parse(String.Format("{0:yy}", DateTime.Now) + String.Format("{0:MM}", DateTime.Now)) > iCardExpiration)
            {
                bCardExpired = true;
            }
            return bCardExpired;
        }

        /// <summary>
        /// True when every bit of value is also set in variable, so testing a combined value needs
        /// all of its flags. Both arguments must be of the same enum type, or Enum.HasFlag throws
        /// ArgumentException.
        /// </summary>
        public bool HasFlag(Enum variable, Enum value)
        {
            return variable.HasFlag(value);
        }

        /// <summary>
        /// Raised by WebClient when an async download ends. A null Error sets completo, which ends
        /// downloadUpdate's polling loop; an error leaves it false, so the wait runs to its time
        /// limit.
        /// </summary>
        private static void Completed(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                completo = true;
            }
            else
            {
                completo = false;
            }
        }
        private static void DownloadProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            string test = (e.BytesReceived / 1000).ToString() + "/" + (e.TotalBytesToReceive / 1000).ToString() + " KB " + e.ProgressPercentage.ToString() + "%";
        }

        /// <summary>
        /// Downloads Updater.exe and then CreateFileVersions.exe from the update server into
        /// filesPathDownload. Each arrives first as a .tmp file that replaces the old copy only
        /// after the download finished and proved non-empty. Each wait allows 101 polls of 100 ms,
        /// about ten seconds. A timeout or an empty file deletes the .tmp and throws, leaving the
        /// old executable in place; on success the method returns true and it never returns false.
        /// </summary>
        private static bool downloadUpdate(string filesPathDownload)
        {
            WebClient downloadFile = new WebClient();
            completo = false;
            // The URL is plain concatenation of host, port, folder and file name, so hostU and
            // portU must already hold the values ActualizaAppYDll loaded.
            var uri = new Uri("http://" + hostU + ":" + portU + folder + "Updater.exe");
            downloadFile.DownloadFileAsync(uri, filesPathDownload + "Updater.exe.tmp");
            // The handlers stay attached to this WebClient, so the same Completed callback also
            // signals the second download below.
            downloadFile.DownloadFileCompleted += new AsyncCompletedEventHandler(Completed);
            downloadFile.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressCallback);
            // int.Parse("100") is 100 and the bound is inclusive, giving at most 101 sleeps.
            for (int i = 0; i <= int.Parse("100"); i++)
            {
                System.Threading.Thread.Sleep(100);
                if (completo == true) { break; }
            }
            if (completo != true)
            {
                downloadFile.CancelAsync();
                if (File.Exists(filesPathDownload + "Updater.exe.tmp"))
                {
                    File.Delete(filesPathDownload + "Updater.exe.tmp");
                }
                throw new Exception("Servidor de actualizaciones no diponible");
            }
            else
            {
                var test = MD5.Create();
                // Only the file length is inspected; a zero-byte download is treated the same as
                // an unreachable server.
                FileStream stream = File.OpenRead(filesPathDownload + "Updater.exe.tmp");
                if (stream.Length == 0)
                {
                    stream.Close();
                    if (File.Exists(filesPathDownload + "Updater.exe.tmp"))
                    {
                        File.Delete(filesPathDownload + "Updater.exe.tmp");
                    }
                    throw new Exception("Servidor de actualizaciones no diponible");
                }
                else
                {
                    stream.Close();
                }
            }
            // File.Delete does nothing when the file is missing, and File.Move throws if the
            // destination exists, so the old copy is removed first; between the two calls no
            // Updater.exe exists.
            File.Delete(filesPathDownload + "Updater.exe");
            File.Move(filesPathDownload + "Updater.exe.tmp", filesPathDownload + "Updater.exe");

            // completo is reset before the second download so the first success cannot end this
            // wait.
            completo = false;
            uri = new Uri("http://" + hostU + ":" + portU + folder + "CreateFileVersions.exe");
            downloadFile.DownloadFileAsync(uri, filesPathDownload + "CreateFileVersions.exe.tmp");
            for (int i = 0; i <= int.Parse("100"); i++)
            {
                System.Threading.Thread.Sleep(100);
                if (completo == true) { break; }
            }
            if (completo != true)
            {
                downloadFile.CancelAsync();
                if (File.Exists(filesPathDownload + "CreateFileVersions.exe.tmp"))
                {
                    File.Delete(filesPathDownload + "CreateFileVersions.exe.tmp");
                }
                throw new Exception("Servidor de actualizaciones no diponible");
            }
            else
            {
                var test = MD5.Create();
                FileStream stream = File.OpenRead(filesPathDownload + "CreateFileVersions.exe.tmp");
                if (stream.Length == 0)
                {
                    stream.Close();
                    if (File.Exists(filesPathDownload + "CreateFileVersions.exe.tmp"))
                    {
                        File.Delete(filesPathDownload + "CreateFileVersions.exe.tmp");
                    }
                    throw new Exception("Servidor de actualizaciones no diponible");
                }
                else
                {
                    stream.Close();
                }
            }
            File.Delete(filesPathDownload + "CreateFileVersions.exe");
            File.Move(filesPathDownload + "CreateFileVersions.exe.tmp", filesPathDownload + "CreateFileVersions.exe");

            return true;
        }

        /// <summary>
        /// Regenerates the local version list by running CreateFileVersions.exe in filesPathMd5,
        /// then downloads the server's list as versionFileNew.v. It returns true only when every
        /// compared server entry is matched locally. The caller treats false as "update needed",
        /// and an empty server list also returns false.
        /// </summary>
        private static bool VerifyMD5(string filesPathMd5)
        {
            // Both lists are deleted first, so a stale file cannot be read if the tool or the
            // download fails to produce a new one.
            if (File.Exists(filesPathMd5 + "versionFileNew.v"))
            {
                File.Delete(filesPathMd5 + "versionFileNew.v");
            }
            if (File.Exists(filesPathMd5 + "versionFile.v"))
            {
                File.Delete(filesPathMd5 + "versionFile.v");
            }

            // The tool is started by name with the working directory set to filesPathMd5, and this
            // method waits for it to exit. versionFile.v, deleted above, must be recreated by it,
            // or ReadAllText below throws FileNotFoundException.
            var start = new ProcessStartInfo(@"CreateFileVersions.exe");
            start.WorkingDirectory = filesPathMd5;
            start.UseShellExecute = true;
            start.WindowStyle = ProcessWindowStyle.Hidden;
            Process.Start(start).WaitForExit();

            var downloadFile = new WebClient();
            var uri = new Uri("http://" + hostU + ":" + portU + folder + "versionFile.v");
            downloadFile.DownloadFileAsync(uri, filesPathMd5 + "versionFileNew.v");
            // This wait checks IsBusy rather than completo, with 51 polls of 100 ms, about five
            // seconds, half the time allowed for each executable.
            for (int i = 0; i <= int.Parse("50"); i++)
            {
                System.Threading.Thread.Sleep(100);
                if (!downloadFile.IsBusy) { break; }
            }
            if (downloadFile.IsBusy)
            {
                downloadFile.CancelAsync();
                if (File.Exists(filesPathMd5 + "versionFileNew.v"))
                {
                    File.Delete(filesPathMd5 + "versionFileNew.v");
                }
                throw new Exception("Servidor de actualizaciones no diponible");
            }
            else
            {
                FileStream stream = File.OpenRead(filesPathMd5 + "versionFileNew.v");
                if (stream.Length == 0)
                {
                    stream.Close();
                    if (File.Exists(filesPathMd5 + "versionFileNew.v"))
                    {
                        File.Delete(filesPathMd5 + "versionFileNew.v");
                    }
                    // An empty server list returns false without any comparison, which the caller
                    // handles as a mismatch, so it starts Updater.exe.
                    return false;
                }
                else
                {
                    stream.Close();
                }
            }

            string[] versionfile = new string[] { };
            string versionfilebuff = "";

            versionfilebuff = File.ReadAllText(filesPathMd5 + "versionFile.v");

            string[] versionfileGit = new string[] { };

            string versionfileGitbuff = "";
            versionfileGitbuff = File.ReadAllText(filesPathMd5 + "versionFileNew.v");

            // Both lists are ':'-separated entries whose fields are '?'-separated. The loop bounds
            // below leave the first and last entry of each list out of the comparison.
            versionfile = versionfilebuff.Split(':');
            versionfileGit = versionfileGitbuff.Split(':');
            bool bIgual = true;

            List<string> newList = new List<string>();

            // Local entries containing ".backup" are dropped before comparing, so backup copies
            // never count as matches.
            for (int iAux = 0; iAux < versionfile.Length; iAux++)
            {
                if (!versionfile[iAux].Contains(".backup"))
                {
                    newList.Add(versionfile[iAux]);
                }
            }

            versionfile = newList.ToArray();

            bool bencontrado = false;

            // Example: a server list "h:App.dll?x1?a?b?c:t" has one compared entry,
            // App.dll?x1?a?b?c. It matches when some local entry between the first and last has
            // fields 0 and 1 equal to App.dll and x1. Extra local entries never cause a mismatch.
            for (int i = 1; i < (versionfileGit.Length - 1); i++)
            {
                List<string> arraygit = versionfileGit[i].Split('?').ToList();
                bencontrado = false;

                for (int j = 1; j < (versionfile.Length - 1); j++)
                {
                    List<string> arrayversion = versionfile[j].Split('?').ToList();

                    // Entries count as matched without comparison when their first field names a
                    // config file, the updater, or a .pdb or .tlb file, or when their fifth field
                    // is StunnelFile. Because this test sits inside the inner loop, it only
                    // applies when the local list has at least three entries. When ElementAt(4) is
                    // reached, the server entry must have five fields or it throws.
                    if (arraygit.ElementAt(0).Contains("AppConfigEncryp.xml") || arraygit.ElementAt(0).Contains("AppConfig.xml") ||
                        arraygit.ElementAt(0).Contains("Updater") || arraygit.ElementAt(0).Contains(".pdb") || arraygit.ElementAt(0).Contains(".tlb") ||
                        arraygit.ElementAt(4).Equals("StunnelFile"))
                    {
                        bencontrado = true;
                        break;
                    }
                    else
                    {
                        // A match needs fields 0 and 1 to be equal as exact, case-sensitive
                        // strings; the remaining fields are ignored.
                        if (arraygit.ElementAt(1).Equals(arrayversion.ElementAt(1)) && arraygit.ElementAt(0).Equals(arrayversion.ElementAt(0)))
                        {
                            bencontrado = true;
                            break;
                        }
                    }
                }

                // A single unmatched server entry is enough to return false, and the outer loop
                // stops there.
                if (bencontrado == false)
                {
                    bIgual = false;
                    break;
                }
            }

            return bIgual;
        }

        /// <summary>
        /// Deletes files ending in .backup, .tmp or .delete from the process's current directory
        /// and from each direct subdirectory, but not deeper. Extensions are compared
        /// case-sensitively, so ".TMP" files stay. A file that cannot be deleted throws and stops
        /// the cleanup.
        /// </summary>
        private static void clear()
        {
            var directory = new DirectoryInfo(Directory.GetCurrentDirectory());
            foreach (var file in directory.GetFiles())
                if (file.Extension.Equals(".backup") || file.Extension.Equals(".tmp") || file.Extension.Equals(".delete"))
                {
                    file.Delete();
                }
            foreach (var subDirectory in directory.GetDirectories())
                foreach (var file in subDirectory.GetFiles())
                    if (file.Extension.Equals(".backup") || file.Extension.Equals(".tmp") || file.Extension.Equals(".delete"))
                    {
                        file.Delete();
                    }
        }
    }
}
