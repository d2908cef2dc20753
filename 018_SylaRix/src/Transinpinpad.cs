/*
 * Reads and writes the terminal's stored configuration and reports it as "KEY=value&KEY=value"
 * text. Each method fills or builds a trnRequestValues object and hands it to settings.getConfig
 * or settings.saveConfig. It then concatenates fields of that same object into the reply, so
 * update replies echo what was passed to saveConfig without calling getConfig again. The
 * opupdateconfiguracion overloads differ only in how much they take: nine, ten or twelve strings,
 * or a whole trnRequestValues. evento registers the Windows event source used for logging.
 */
using System;
using System.Diagnostics;
using talnero;
using genFunctions;

namespace SylaRix
{
    /// <summary>
    /// Clase que recibe las peticiones de las aplicaciones en PHP que realicen el uso de esta DLL
    /// </summary>
    class Transinpinpad
    {
        /// <summary>
        /// This is the source and log pair evento registers. The source name matches the one
        /// OperacionesTRN writes its entries under.
        /// </summary>
        public static string sSource = "caltaZoService";
        public static string sLog = "Application";
        public static string sessid = "";
        public static string merid = "";
        public static string terid = "";
        public static string respcode = "";
        static GPAY ctx = new GPAY();
        class respuestaRecibida
        {

            public static bool flag;
        }

        ~Transinpinpad()
        {
        }

        /// <summary>
        /// Metodo que registra en los eventos de windows
        /// </summary>

        public void evento()
        {
            // The source is created only when missing, because CreateEventSource throws for a
            // source that already exists. It registers sSource under the Application log named by
            // sLog.
            if (!EventLog.SourceExists(sSource))
            {
                EventLog.CreateEventSource(sSource, sLog);
            }
        }

        /// <summary>
        /// Metodo que retorna los valores de configuracion como respuesta
        /// </summary>
        /// <returns>String con las variables de configuracion</returns>
        public static string opconfiguracion()
        {
            // getConfig fills the new object. The reply lists 19 pairs in fixed order, from IP and
            // PUERTO through SETTINGPRINTCOPY. Values go in unencoded, and the key settingPinpad
            // keeps its mixed case, so callers matching keys exactly must use these spellings.
            trnRequestValues requestValues = new trnRequestValues();
            settings.getConfig(requestValues);

            return "IP=" + requestValues.settinghost + "&PUERTO=" + requestValues.settingport + "&IP_UPDATE=" + requestValues.settinghost_update + "&PUERTO_UPDATE=" + requestValues.settingport_update
                + "&TIMEOUT=" + requestValues.settingtimeout + "&LLAVE=" + requestValues.settingllave + "&NEGOCIO1=" + requestValues.settingmer_id + "&TERMINAL1=" + requestValues.settingter_id + "&NEGOCIO2=" + requestValues.settingmerusd_id + "&TERMINAL2=" + requestValues.settingterusd_id + "&PUERTOCOM=" + requestValues.settingpuertocom + "&CASHBACK=" + requestValues.settingcashback + "&SOCKETIP=" +
                requestValues.settingsocketip + "&SOCKETPORT=" + requestValues.settingsocketport + 
                "&HTTP_ADDRESS=" + requestValues.settinghttp_address + "&HTTP_PORT=" + requestValues.settinghttp_port + "&SETTINGIPPINPAD=" + requestValues.settingippinpad + "&settingPinpad=" + requestValues.settingpinpad + "&SETTINGPRINTCOPY=" + requestValues.settingprintcopy; 

        }
        public static void opgetconfiguracion()
        {
            trnRequestValues requestValues = new trnRequestValues();
            settings.getConfig(requestValues);

            string cadenaConfig = "IP=" + requestValues.settinghost + "&PUERTO=" + requestValues.settingport + "&TIMEOUT=" + requestValues.settingtimeout + "&LLAVE=" + requestValues.settingllave + "&NEGOCIO1=" + requestValues.settingmer_id + "&TERMINAL1=" + requestValues.settingter_id + "&NEGOCIO2=" + requestValues.settingmerusd_id + "&TERMINAL2=" + requestValues.settingterusd_id + "&PUERTOCOM=" + requestValues.settingpuertocom + "&CASHBACK=" + requestValues.settingcashback + "&SOCKETIP=" +
                requestValues.settingsocketip + "&SOCKETPORT=" + requestValues.settingsocketport;

        }
        #region Metodos para actualizar configuración y llenar el string trnRequestValues.
        /// <summary>
        /// Metodo que actualiza los valores de configuracion como respuesta
        /// </summary>
        /// <returns>String con las variables de configuracion</returns>
        public static string opupdateconfiguracion(string ip, string puerto, string timeout, string llave, string negocio1, string terminal1, string negocio2, string terminal2, string puertocom)
        {
            // Parameters map onto differently named fields. negocio1 and terminal1 become
            // settingmer_id and settingter_id, and negocio2 and terminal2 become settingmerusd_id
            // and settingterusd_id. Only these nine fields are assigned before saveConfig; every
            // other field keeps whatever a new trnRequestValues starts with.
            trnRequestValues requestValues = new trnRequestValues();
            requestValues.settinghost = ip; requestValues.settingport = puerto; requestValues.settingtimeout = timeout; requestValues.settingllave = llave;
            requestValues.settingter_id = terminal1; requestValues.settingmer_id = negocio1; requestValues.settingpuertocom = puertocom;
            requestValues.settingterusd_id = terminal2; requestValues.settingmerusd_id = negocio2;
            settings.saveConfig(requestValues);
            // The reply echoes the same nine settings in a fixed order. For example, timeout "30"
            // and llave "K1" appear as "...&TIMEOUT=30&LLAVE=K1&..." between PUERTO and NEGOCIO1.
            return "IP=" + requestValues.settinghost + "&PUERTO=" + requestValues.settingport + "&TIMEOUT=" + requestValues.settingtimeout + "&LLAVE=" + requestValues.settingllave + "&NEGOCIO1=" + requestValues.settingmer_id + "&TERMINAL1=" + requestValues.settingter_id + "&NEGOCIO2=" + requestValues.settingmerusd_id + "&TERMINAL2=" + requestValues.settingterusd_id + "&PUERTOCOM=" + requestValues.settingpuertocom;

        }

        /// <summary>
        /// Metodo que actualiza los valores de configuracion como respuesta
        /// </summary>
        /// <returns>String con las variables de configuracion</returns>
        public static string opupdateconfiguracion(string ip, string puerto, string timeout, string llave, string negocio1, string terminal1, string negocio2, string terminal2, string puertocom, string wsfiltrosbm)
        {
             // Uses the same mapping as the nine-argument overload plus wsfiltrosbm. That value is
             // stored in settingwsfiltrosbm and echoed as a tenth pair under the lowercase key
             // wsfiltrosbm, unlike the other upper-case keys.
             trnRequestValues requestValues = new trnRequestValues();
            requestValues.settinghost = ip; requestValues.settingport = puerto; requestValues.settingtimeout = timeout; requestValues.settingllave = llave;
            requestValues.settingter_id = terminal1; requestValues.settingmer_id = negocio1; requestValues.settingpuertocom = puertocom;
            requestValues.settingterusd_id = terminal2; requestValues.settingmerusd_id = negocio2; requestValues.settingwsfiltrosbm = wsfiltrosbm;
            settings.saveConfig(requestValues);
            return "IP=" + requestValues.settinghost + "&PUERTO=" + requestValues.settingport + "&TIMEOUT=" + requestValues.settingtimeout + "&LLAVE=" + requestValues.settingllave + "&NEGOCIO1=" + requestValues.settingmer_id + "&TERMINAL1=" + requestValues.settingter_id + "&NEGOCIO2=" + requestValues.settingmerusd_id + "&TERMINAL2=" + requestValues.settingterusd_id + "&PUERTOCOM=" + requestValues.settingpuertocom + "&wsfiltrosbm=" + requestValues.settingwsfiltrosbm;

        }

		/// <summary>
        /// Metodo que actualiza los valores de configuracion como respuesta
        /// </summary>
        /// <returns>String con las variables de configuracion</returns>
        public static string opupdateconfiguracion(trnRequestValues requestValues)
        {
            // The caller's object is saved exactly as given, so every field it carries reaches
            // saveConfig, not only a fixed subset. The reply adds the contactless setting under
            // the key CONTATACTLESS, spelled that way, between CASHBACK and SOCKETIP, for 20 pairs
            // in all.
            settings.saveConfig(requestValues);
            return  "IP="+ requestValues.settinghost +
                    "&PUERTO="+ requestValues.settingport + 
                    "&IP_UPDATE=" + requestValues.settinghost_update +
                    "&PUERTO_UPDATE="+ requestValues.settingport_update +
                    "&TIMEOUT="+ requestValues.settingtimeout +
                    "&LLAVE=" + requestValues.settingllave +
                    "&NEGOCIO1="+ requestValues.settingmer_id +
                    "&TERMINAL1=" + requestValues.settingter_id +
                    "&NEGOCIO2="+ requestValues.settingmerusd_id +
                    "&TERMINAL2="+ requestValues.settingterusd_id +
                    "&PUERTOCOM="+ requestValues.settingpuertocom +
                    "&CASHBACK="+ requestValues.settingcashback +
                    "&CONTATACTLESS="+ requestValues.settingcontactless +
                    "&SOCKETIP="+ requestValues.settingsocketip +
                    "&SOCKETPORT="+ requestValues.settingsocketport +
                    "&HTTP_ADDRESS=" + requestValues.settinghttp_address +
                    "&HTTP_PORT=" + requestValues.settinghttp_port +
                    "&SETTINGIPPINPAD=" + requestValues.settingippinpad +
                    "&settingPinpad=" + requestValues.settingpinpad +
                    "&SETTINGPRINTCOPY=" + requestValues.settingprintcopy;
        }

        /// <summary>
        /// Metodo que actualiza los valores de configuracion como respuesta
        /// </summary>
        /// <returns>String con las variables de configuracion</returns>
        public static string opupdateconfiguracion(string ip, string puerto, string timeout, string llave, string negocio1, string terminal1, string negocio2, string terminal2, string puertocom, string cashback, string socketip, string socketport)
        {
            // Adds cashback, socketip and socketport to the nine-argument mapping. The echo ends
            // at SOCKETPORT and leaves out the update, HTTP and pinpad keys that opconfiguracion
            // reports.
            trnRequestValues requestValues = new trnRequestValues();
            requestValues.settinghost = ip; requestValues.settingport = puerto; requestValues.settingtimeout = timeout;
            requestValues.settingllave = llave;
            requestValues.settingter_id = terminal1; requestValues.settingmer_id = negocio1; requestValues.settingpuertocom = puertocom;
            requestValues.settingterusd_id = terminal2; requestValues.settingmerusd_id = negocio2;
            requestValues.settingcashback = cashback; requestValues.settingsocketip = socketip; requestValues.settingsocketport = socketport;
            settings.saveConfig(requestValues);
            return "IP=" + requestValues.settinghost + "&PUERTO=" + requestValues.settingport + "&TIMEOUT=" + requestValues.settingtimeout + "&LLAVE=" + requestValues.settingllave +
                "&NEGOCIO1=" + requestValues.settingmer_id + "&TERMINAL1=" + requestValues.settingter_id + "&NEGOCIO2=" + requestValues.settingmerusd_id + 
                "&TERMINAL2=" + requestValues.settingterusd_id + "&PUERTOCOM=" + requestValues.settingpuertocom + "&CASHBACK=" + requestValues.settingcashback + 
                "&SOCKETIP=" + requestValues.settingsocketip + "&SOCKETPORT=" + requestValues.settingsocketport;

        }

        #endregion
    }
}
