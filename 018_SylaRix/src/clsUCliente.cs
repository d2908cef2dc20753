/*
 * Reads and writes the program settings, kept as XML under a ConfigApp root in AppConfig.xml and
 * stored encrypted as AppConfigEncryp.xml. Each access follows one cycle: DecryptFile writes the
 * plain file, XmlDocument loads it and may save it, then EncryptFile rewrites the encrypted copy
 * and deletes the plain one. DecryptFile therefore has to run before any Load, and EncryptFile
 * after the last Save. The AES key for both directions is read on every call from the unencrypted
 * ConfigCVL.xml through getXMLValueCVL. Most settings are thin properties over getXMLValue and
 * setXMLValue, while saveConfig and getConfig move many fields at once and fill defaults.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;

using Pinpad;
using PinpadCommonData;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Xml;
using System.Windows.Forms;
using IcmPcl;

namespace SylaRix
{
    /// <summary>
    /// saaffil and sdafil are shared static strings, and filesPath repeats the lookup that
    /// settings.filesPath performs.
    /// </summary>
    public class afiliaciones
    {
            public static string saafil;
            public static string sdafil;
            public static string filesPath
            {
                get
                {
                    string filesPath = string.Empty;
            
                    // Application.StartupPath is the first choice. The CodeBase folder is used
                    // only when that directory does not exist.
                    filesPath = Application.StartupPath;
                    if (!Directory.Exists(filesPath))
                    {
                        filesPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                    }
                    filesPath = filesPath.Replace("file:\\", "");
                    return filesPath;
                }
            }
    }

    internal class settings
    {
        /// <summary>
        /// This log is shared by EncryptFile and DecryptFile. EncryptFile replaces it on every
        /// call.
        /// </summary>
        public static System.Diagnostics.EventLog eventLog;

        /// <summary>
        /// ipMulti, hostU and hostStunnelU all read the updateMulti node, so a write through
        /// ipMulti or hostU is seen by all three. saveConfig writes a different node,
        /// updateHostConex.
        /// </summary>
        internal static string ipMulti
        {
            get { return getXMLValue("updateMulti"); }
            set { setXMLValue("updateMulti", value); }
        }

        internal static string updateApp
        {
            get { return getXMLValue("update"); }
            set { setXMLValue("update", value); }
        }

        /// <summary>
        /// portMulti, portU and portStunnelU likewise share the updatePort node.
        /// </summary>
        internal static string portMulti
        {
            get { return getXMLValue("updatePort"); }
            set { setXMLValue("updatePort", value); }
        }

        internal static string printerName
        {
            get { return getXMLValue("impresora"); }
            set { setXMLValue("impresora", value); }
        }
        /// <summary>
        /// The copias node is separate from settingprintcopy. Only settingprintcopy is handled by
        /// saveConfig and getConfig.
        /// </summary>
        internal static string copies
        {
            get { return getXMLValue("copias"); }
            set { setXMLValue("copias", value); }
        }

        internal static string ticket
        {
            get { return getXMLValue("ticket"); }
            set { setXMLValue("ticket", value); }
        }

        internal static string UrlCierreTurno
        {
            get { return getXMLValue("UrlCierreTurno"); }
            set { setXMLValue("UrlCierreTurno", value); }
        }
        public static string hostU
        {
            get { return getXMLValue("updateMulti"); }
            set { setXMLValue("updateMulti", value); }
        }

        internal static string portU
        {
            get { return getXMLValue("updatePort"); }
            set { setXMLValue("updatePort", value); }
        }
        /// <summary>
        /// These four properties read HOST, PORT, updateMulti and updatePort, but their setters
        /// discard the value. Writes have to go through host, port, hostU or portU.
        /// </summary>
        internal static string hostStunnel
        {
            get { return getXMLValue("HOST"); }
            set { }
        }

        internal static string portStunnel
        {
            get { return getXMLValue("PORT"); }
            set { }
        }

        internal static string hostStunnelU
        {
            get { return getXMLValue("updateMulti"); }
            set { }
        }

        internal static string portStunnelU
        {
            get { return getXMLValue("updatePort"); }
            set { }
        }
        public static string offsetY
        {
            get { return getXMLValue("offsetY"); }
            set { setXMLValue("offsetY", value); }
        }

        public static string textPrinter
        {
            get { return getXMLValue("textPrinter"); }
            set { setXMLValue("textPrinter", value); }
        }

        public static string printType
        {
            get { return getXMLValue("printType"); }
            set { setXMLValue("printType", value); }
        }

        internal static string multiVersion
        {
            get { return getXMLValue("multiVersion"); }
            set { setXMLValue("multiVersion", value); }
        }
        internal static string BINABANAterID
        {
            get { return getXMLValue("terBINABANA_id"); }
            set { setXMLValue("terBINABANA_id", value); }
        }
        internal static string BINABANAmerID
        {
            get { return getXMLValue("merBINABANA_id"); }
            set { setXMLValue("merBINABANA_id", value); }
        }
        internal static string offset
        {
            get { return getXMLValue("offset"); }
            set { setXMLValue("offset", value); }
        }
        /// <summary>
        /// vx520, reportURL and inicializado have no setter. Like every getter built on
        /// getXMLValue, reading a missing node adds it empty to the file and returns an empty
        /// string.
        /// </summary>
        public static string vx520
        {
            get { return getXMLValue("vx520"); }
        }
        internal static string moto
        {
            get { return getXMLValue("moto"); }
            set { setXMLValue("moto", value); }
        }
        public static string reportURL
        {
            get { return getXMLValue("reportURL"); }
        }
        /// <summary>
        /// The text is parsed as a signed decimal int packed as ARGB. For example, "-16777216" is
        /// 0xFF000000, which is opaque black. Text that is not numeric makes int.Parse throw.
        /// </summary>
        public static System.Drawing.Color getColor(string ARGB)
        {
            return System.Drawing.Color.FromArgb(int.Parse(ARGB));
        }

        //función que incrementa en una unidad el contador de operaciones con tarjeta.
        public void incrementaContadorCyph(bool reset)
        {

            // This is an instance method, unlike most members, because it calls the instance
            // helpers formatString and digitVerificator.
            string nOper = "";
            System.Xml.XmlDocument xmlAppCnfg = new System.Xml.XmlDocument();
            long lnOper = 0;
            string filesPath = settings.filesPath;

            DecryptFile(filesPath + "\\AppConfigEncryp.xml", filesPath + "\\AppConfig.xml");

            xmlAppCnfg.Load(filesPath + "\\AppConfig.xml");
            // The ConfigApp/conCifradosF node must exist. If it is missing, reading InnerText
            // throws before EncryptFile runs, so the plain AppConfig.xml stays on disk.
            System.Xml.XmlNode xmlConCif = xmlAppCnfg.SelectSingleNode("ConfigApp/conCifradosF");

            nOper = xmlConCif.InnerText;

            // An empty or "0" counter is left untouched; the file is re-encrypted before the
            // method returns.
            if (nOper.Equals("") || nOper.Equals("0"))
            {
                EncryptFile(filesPath + "\\AppConfig.xml", filesPath + "\\AppConfigEncryp.xml");
                return;
            }
            // A counter of "7" becomes 8 and is stored as "08". With reset it is stored as "00",
            // which no longer equals "0", so the next call resumes at "01". A value that is not
            // numeric throws here before re-encryption.
            lnOper = Int64.Parse(nOper);
            lnOper = lnOper + 1;
            if (reset)
            {
                lnOper = 0;
            }
            // Format "00" pads to at least two digits, and values of 100 or more are written in
            // full.
            xmlConCif.InnerText = lnOper.ToString("00"); ;
            xmlAppCnfg.Save(filesPath + "\\AppConfig.xml");
            // This works on the value read before the increment. For example, "7" is padded to
            // "00007", and its check digit 9 makes "000079".
            nOper = formatString(nOper, "0", 5, true);
            nOper = nOper + digitVerificator(nOper);

            EncryptFile(filesPath + "\\AppConfig.xml", filesPath + "\\AppConfigEncryp.xml");

        }

        public static bool rechazo
        {
            get
            {
                // Only the exact text "1" is true. "0", an empty string or any other text is
                // false, and a missing node is created empty.
                if (getXMLValue("rechazo") != "1")
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            set
            {
                // The setter always stores either "1" or "0".
                if (value)
                {
                    setXMLValue("rechazo", "1");
                }
                else
                {
                    setXMLValue("rechazo", "0");
                }
            }
        }

        internal static string settingprintcopy
        {
            get { return getXMLValue("settingprintcopy"); }
            set { setXMLValue("settingprintcopy", value); }
        }
        internal static string settingippinpad
        {
            get { return getXMLValue("settingippinpad"); }
            set { setXMLValue("settingippinpad", value); }
        }
        internal static string settingpinpad
        {
            get { return getXMLValue("settingpinpad"); }
            set { setXMLValue("settingpinpad", value); }
        }
        /// <summary>
        /// host and port write HOST and PORT, the same nodes that saveConfig fills from settinghost
        /// and settingport.
        /// </summary>
        internal static string host
        {
            get { return getXMLValue("HOST"); }
            set { setXMLValue("HOST", value); }
        }
        internal static string port
        {
            get { return getXMLValue("PORT"); }
            set { setXMLValue("PORT", value); }
        }
        internal static string authFile
        {
            get { return getXMLValue("authFile"); }
            set { setXMLValue("authFile", value); }
        }
        /// <summary>
        /// saveConfig and getConfig fill in "40000" when this node is empty, but this getter
        /// returns the raw node text, which may be empty.
        /// </summary>
        internal static string timeout
        {
            get { return getXMLValue("TIMEOUT"); }
            set { setXMLValue("TIMEOUT", value); }
        }
        internal static string terID
        {
            get { return getXMLValue("ter_id"); }
            set { setXMLValue("ter_id", value); }
        }
        internal static string merID
        {
            get { return getXMLValue("mer_id"); }
            set { setXMLValue("mer_id", value); }
        }
        internal static string WSFiltrosBM
        {
            get { return getXMLValue("WSFiltrosBM"); }
            set { setXMLValue("WSFiltrosBM", value); }
        }
        internal static string USDterID
        {
            get { return getXMLValue("terUSD_id"); }
            set { setXMLValue("terUSD_id", value); }
        }
        internal static string USDmerID
        {
            get { return getXMLValue("merUSD_id"); }
            set { setXMLValue("merUSD_id", value); }
        }
        /// <summary>
        /// saveConfig and getConfig fill in "0" when cashback or contactless is empty, but these
        /// getters return whatever the node holds.
        /// </summary>
        internal static string cashback
        {
            get { return getXMLValue("cashback"); }
            set { setXMLValue("cashback", value); }
        }
        public static string contactless
        {
            get { return getXMLValue("contactless"); }
            set { setXMLValue("contactless", value); }
        }
        internal static string inicializado
        {
            get
            {
                return getXMLValue("inicializado");
            }
        }
        public static bool referencias
        {
            get
            {
                bool tReferencias = false;
                System.Xml.XmlDocument xmlAppCnfg = new System.Xml.XmlDocument();
                // This uses Application.StartupPath directly, so the CodeBase fallback of
                // filesPath does not apply here.
                string filesPath = Application.StartupPath;
                DecryptFile(filesPath + "\\AppConfigEncryp.xml", filesPath + "\\AppConfig.xml");

                xmlAppCnfg.Load(filesPath + "\\AppConfig.xml");
                // The Referencia/activas node is not created on demand, so a missing node throws
                // before re-encryption. Only "1" counts as active.
                if (xmlAppCnfg.SelectSingleNode("ConfigApp/Referencia/activas").InnerText == "1")
                {
                    tReferencias = true;
                }

                EncryptFile(filesPath + "\\AppConfig.xml", filesPath + "\\AppConfigEncryp.xml");
                return tReferencias;
            }
        }
        /// <summary>
        /// Same logic as afiliaciones.filesPath. Every config helper here builds its paths from it,
        /// except referencias and the save inside getAppConfigCampo.
        /// </summary>
        internal static string filesPath
        {
            get
            {
                string filesPath = string.Empty;

                filesPath = Application.StartupPath;
                if (!Directory.Exists(filesPath))
                {
                    filesPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                }
                filesPath = filesPath.Replace("file:\\", "");
                return filesPath;
            }
        }
        /// <summary>
        /// The folder of the assembly's Location, used by getAppConfigCampo when it saves. It need
        /// not match filesPath, which starts from Application.StartupPath.
        /// </summary>
        internal static string appPath
        {
            get
            {
                return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            }
        }

        public static string llave
        {
            get
            {
                return getXMLValue("llave");
            }
            set
            {
                setXMLValue("llave", value);
            }
        }

        public static bool capX
        {
            get
            {
                // The getter returns true without reading the file, and the setter stores "1"
                // whatever value is assigned.
                return true;
            }
            set
            {
                setXMLValue("capX", "1");
            }
        }

        internal static string puertoCom
        {
            get
            {
                return getXMLValue("puertoCom");
            }
            set
            {
                setXMLValue("puertoCom", value);
            }
        }

        public static Random rnd = new Random();

        /// <summary>
        /// Adds format once for each position missing from the original length. For example,
        /// ("12","0",5,true) gives "00012" and with false gives "12000". A longer format string is
        /// still added iPosiciones minus length times, and input already that long comes back
        /// unchanged.
        /// </summary>
        public string formatString(string myString, string format, int iPosiciones, bool ini)
        {
            int length = myString.Length;
            for (int i = length; i < iPosiciones; i++)
            {
                if (ini == true)
                {
                    myString = format + myString;
                }
                else
                {
                    myString = myString + format;
                }
            }
            return myString;
        }

        public string digitVerificator(string sRT)
        {
            string sValue = "";
            int i = 0;
            int len = 0;
            long salida = 0;
            // This is a weighted check digit over exactly five decimal digits with weights
            // 3,7,1,3,7. Each product is reduced mod 10 and the sum mod 10 is the result. For
            // "00012" the products are 0+0+0+3+4 = 7, so the result is "7".
            string[] factor = { "3", "7", "1", "3", "7" };

            len = sRT.Length;

            if (len != 5)
            {
                // Any length other than five returns an empty string, and a character that is not
                // a digit makes long.Parse throw.
                return "";
            }
            for (i = 0; i < len; i++)
            {
                // sRT is consumed from the left one character per pass, so weight i applies to the
                // i-th digit.
                sValue = sRT.Substring(0, 1);

                if (sRT.Length > 1)
                {
                    sRT = sRT.Substring(1);
                }
                salida = salida + ((long.Parse(sValue) * (long.Parse(factor[i]))) % 10);
            }
            return ((salida % 10).ToString());
        }

        /// <summary>
        /// Makes two passes over one decrypted document. First each request field, or its default
        /// when null or empty, is written into ConfigApp. Then the stored values are read back into
        /// requestValues, so the caller sees what was saved. Save and EncryptFile run only at the
        /// end, so an exception in between leaves the plain AppConfig.xml on disk.
        /// </summary>
        public static void saveConfig(trnRequestValues requestValues)
        {
            string filesPath = settings.filesPath;
            DecryptFile(filesPath + "\\AppConfigEncryp.xml", filesPath + "\\AppConfig.xml");
            System.Xml.XmlDocument requestXML = new System.Xml.XmlDocument();
            requestXML.Load(filesPath + "\\AppConfig.xml");

            if (string.IsNullOrEmpty(requestValues.settinghttp_address))
            {
                requestXML = setConfiguracionOffline(requestXML, "http_address", "localhost");
            }
            else
            {
                requestXML = setConfiguracionOffline(requestXML, "http_address", requestValues.settinghttp_address);
            }
            if (string.IsNullOrEmpty(requestValues.settinghttp_port))
            {
                requestXML = setConfiguracionOffline(requestXML, "http_port", "8081");
            }
            else
            {
                requestXML = setConfiguracionOffline(requestXML, "http_port", requestValues.settinghttp_port);
            }
            if (string.IsNullOrEmpty(requestValues.settingippinpad))
            {
                requestXML = setConfiguracionOffline(requestXML, "settingippinpad", "127.0.0.1");
            }
            else
            {
                requestXML = setConfiguracionOffline(requestXML, "settingippinpad", requestValues.settingippinpad);
            }
            if (string.IsNullOrEmpty(requestValues.settingpinpad))
            {
                requestXML = setConfiguracionOffline(requestXML, "settingpinpad", "Serial");
            }
            else
            {
                requestXML = setConfiguracionOffline(requestXML, "settingpinpad", requestValues.settingpinpad);
            }
            if (string.IsNullOrEmpty(requestValues.settingprintcopy))
            {
                requestXML = setConfiguracionOffline(requestXML, "settingprintcopy", "2");
            }
            else
            {
                requestXML = setConfiguracionOffline(requestXML, "settingprintcopy", requestValues.settingprintcopy);
            }
            if (string.IsNullOrEmpty(requestValues.settinghost))
            {
                requestXML = setConfiguracionOffline(requestXML, "HOST", "127.0.0.1");
            }
            else
            {
                requestXML = setConfiguracionOffline(requestXML, "HOST", requestValues.settinghost);
            }

            if (string.IsNullOrEmpty(requestValues.settingport))
            {
                requestXML = setConfiguracionOffline(requestXML, "PORT", "30001");
            }
            else
            {
                requestXML = setConfiguracionOffline(requestXML, "PORT", requestValues.settingport);
            }

            if (string.IsNullOrEmpty(requestValues.settinghost_update))
            {
                requestXML = setConfiguracionOffline(requestXML, "updateHostConex", "127.0.0.1");
            }
            else
            {
                requestXML = setConfiguracionOffline(requestXML, "updateHostConex", requestValues.settinghost_update);
            }

            if (string.IsNullOrEmpty(requestValues.settingport_update))
            {
                requestXML = setConfiguracionOffline(requestXML, "updatePortConex", "30002");
            }
            else
            {
                requestXML = setConfiguracionOffline(requestXML, "updatePortConex", requestValues.settingport_update);
            }

            if (string.IsNullOrEmpty(requestValues.settingter_id))
            {
                // Identifier fields get an empty string rather than a default, which still makes
                // sure their nodes exist for the read-back pass.
                requestXML = setConfiguracionOffline(requestXML, "ter_id", "");
            }
            else
            {
                requestXML = setConfiguracionOffline(requestXML, "ter_id", requestValues.settingter_id);
            }
            if (string.IsNullOrEmpty(requestValues.settingmer_id))
            {
                requestXML = setConfiguracionOffline(requestXML, "mer_id", "");
            }
            else
            {
                requestXML = setConfiguracionOffline(requestXML, "mer_id", requestValues.settingmer_id);
            }
            if (string.IsNullOrEmpty(requestValues.settingterusd_id))
            {
                requestXML = setConfiguracionOffline(requestXML, "terUSD_id", "");
            }
            else
            {
                requestXML = setConfiguracionOffline(requestXML, "terUSD_id", requestValues.settingterusd_id);
            }
            if (string.IsNullOrEmpty(requestValues.settingmerusd_id))
            {
                requestXML = setConfiguracionOffline(requestXML, "merUSD_id", "");
            }
            else
            {
                requestXML = setConfiguracionOffline(requestXML, "merUSD_id", requestValues.settingmerusd_id);
            }
            if (string.IsNullOrEmpty(requestValues.settingpuertocom))
            {
                requestXML = setConfiguracionOffline(requestXML, "puertoCom", "");
            }
            else
            {
                requestXML = setConfiguracionOffline(requestXML, "puertoCom", requestValues.settingpuertocom);
            }
            if (string.IsNullOrEmpty(requestValues.settingllave))
            {
                requestXML = setConfiguracionOffline(requestXML, "llave", "");
            }
            else
            {
                requestXML = setConfiguracionOffline(requestXML, "llave", requestValues.settingllave);
            }
            if (string.IsNullOrEmpty(requestValues.settingwsfiltrosbm))
            {
                requestXML = setConfiguracionOffline(requestXML, "WSFiltrosBM", "");
            }
            else
            {
                requestXML = setConfiguracionOffline(requestXML, "WSFiltrosBM", requestValues.settingwsfiltrosbm);
            }
            if (string.IsNullOrEmpty(requestValues.settingtimeout))
            {
                requestXML = setConfiguracionOffline(requestXML, "TIMEOUT", "40000");
            }
            else
            {
                requestXML = setConfiguracionOffline(requestXML, "TIMEOUT", requestValues.settingtimeout);
            }
            if (string.IsNullOrEmpty(requestValues.settingsocketip))
            {
                requestXML = setConfiguracionOffline(requestXML, "socketIp", "127.0.0.1");
            }
            else
            {
                requestXML = setConfiguracionOffline(requestXML, "socketIp", requestValues.settingsocketip);
            }
            if (string.IsNullOrEmpty(requestValues.settingsocketport))
            {
                requestXML = setConfiguracionOffline(requestXML, "socketPort", "11000");
            }
            else
            {
                requestXML = setConfiguracionOffline(requestXML, "socketPort", requestValues.settingsocketport);
            }
            if (string.IsNullOrEmpty(requestValues.settingcontactless))
            {
                requestXML = setConfiguracionOffline(requestXML, "contactless", "0");
            }
            else
            {
                requestXML = setConfiguracionOffline(requestXML, "contactless", requestValues.settingcontactless);
            }
            if (string.IsNullOrEmpty(requestValues.settingcashback))
            {
                requestXML = setConfiguracionOffline(requestXML, "cashback", "0");
            }
            else
            {
                requestXML = setConfiguracionOffline(requestXML, "cashback", requestValues.settingcashback);
            }

            #region HOST Stunnel
            // Second pass: the stored values are read back into requestValues, with the same
            // defaults applied again.
            requestValues.settinghost = getAppConfigCampo(requestXML, "HOST");
            if (string.IsNullOrEmpty(requestValues.settinghost))
            {
                requestValues.settinghost = "127.0.0.1";
            }
            #endregion

            #region PORT Stunnel
            requestValues.settingport = getAppConfigCampo(requestXML, "PORT");
            if (string.IsNullOrEmpty(requestValues.settingport))
            {
                requestValues.settingport = "30001";
            }
            #endregion

            #region updateHostConex Stunnel
            requestValues.settinghost_update = getAppConfigCampo(requestXML, "updateHostConex");
            if (string.IsNullOrEmpty(requestValues.settinghost_update))
            {
                requestValues.settinghost_update = "127.0.0.1";
            }
            #endregion

            #region updatePortConex Stunnel
            requestValues.settingport_update = getAppConfigCampo(requestXML, "updatePortConex");
            if (string.IsNullOrEmpty(requestValues.settingport_update))
            {
                requestValues.settingport_update = "30002";
            }
            #endregion

            #region ter_id
            requestValues.settingter_id = getAppConfigCampo(requestXML, "ter_id");
            #endregion

            #region mer_id
            requestValues.settingmer_id = getAppConfigCampo(requestXML, "mer_id");
            #endregion

            #region USDterID
            requestValues.settingterusd_id = getAppConfigCampo(requestXML, "terUSD_id");
            #endregion

            #region USDmerID
            requestValues.settingmerusd_id = getAppConfigCampo(requestXML, "merUSD_id");
            #endregion

            #region puertoCom
            requestValues.settingpuertocom = getAppConfigCampo(requestXML, "puertoCom");
            #endregion

            #region WSFiltrosBM
            requestValues.settingwsfiltrosbm = getAppConfigCampo(requestXML, "WSFiltrosBM");
            #endregion

            #region llave
            requestValues.settingllave = getAppConfigCampo(requestXML, "llave");
            #endregion

            #region settinghttp_address
            requestValues.settinghttp_address = getAppConfigCampo(requestXML, "http_address");
            if (string.IsNullOrEmpty(requestValues.settinghttp_address))
            {
                requestValues.settinghttp_address = "localhost";
            }
            #endregion

            #region settinghttp_port
            requestValues.settinghttp_port = getAppConfigCampo(requestXML, "http_port");
            if (string.IsNullOrEmpty(requestValues.settinghttp_port))
            {
                requestValues.settinghttp_port = "8081";
            }
            #endregion

            #region socketip
            requestValues.settingsocketip = getAppConfigCampo(requestXML, "socketIp");
            if (string.IsNullOrEmpty(requestValues.settingsocketip))
            {
                requestValues.settingsocketip = "127.0.0.1";
            }
            #endregion

            #region socketport
            requestValues.settingsocketport = getAppConfigCampo(requestXML, "socketPort");
            if (string.IsNullOrEmpty(requestValues.settingsocketport))
            {
                requestValues.settingsocketport = "11000";
            }
            #endregion

            #region timeout
            requestValues.settingtimeout = getAppConfigCampo(requestXML, "TIMEOUT");
            if (string.IsNullOrEmpty(requestValues.settingtimeout))
            {
                requestValues.settingtimeout = "40000";
            }
            #endregion

            #region  contactless
            requestValues.settingcontactless = getAppConfigCampo(requestXML, "contactless");
            if (string.IsNullOrEmpty(requestValues.settingcontactless))
            {
                requestValues.settingcontactless = "0";
            }
            #endregion

            #region  cashback
            requestValues.settingcashback = getAppConfigCampo(requestXML, "cashback");
            if (string.IsNullOrEmpty(requestValues.settingcashback))
            {
                requestValues.settingcashback = "0";
            }
            #endregion

            // The single Save to filesPath comes after both passes. EncryptFile then replaces the
            // encrypted copy and deletes the plain file.
            requestXML.Save(filesPath + "\\AppConfig.xml");
            EncryptFile(filesPath + "\\AppConfig.xml", filesPath + "\\AppConfigEncryp.xml");
        }

        public static void saveSocket()
        {
            string filesPath = settings.filesPath;
            DecryptFile(filesPath + "\\AppConfigEncryp.xml", filesPath + "\\AppConfig.xml");
            System.Xml.XmlDocument requestXML = new System.Xml.XmlDocument();
            requestXML.Load(filesPath + "\\AppConfig.xml");

            #region socketip
            requestXML = setConfiguracionOffline(requestXML, "socketIp", "127.0.0.1");
            #endregion

            #region socketport
            requestXML = setConfiguracionOffline(requestXML, "socketPort", "11000");
            #endregion

            requestXML.Save(filesPath + "\\AppConfig.xml");
            EncryptFile(filesPath + "\\AppConfig.xml", filesPath + "\\AppConfigEncryp.xml");
        }

        public static void getConfig(trnRequestValues requestValues)
        {
            // This is the read-only counterpart of saveConfig and also covers the pinpad and
            // print-copy fields. Defaults are applied to requestValues only, and nothing is saved
            // to filesPath, so the plain file is re-encrypted as it was decrypted.
            string filesPath = settings.filesPath;
            DecryptFile(filesPath + "\\AppConfigEncryp.xml", filesPath + "\\AppConfig.xml");
            System.Xml.XmlDocument requestXML = new System.Xml.XmlDocument();
            requestXML.Load(filesPath + "\\AppConfig.xml");

            #region HOST Stunnel
            requestValues.settinghost = getAppConfigCampo(requestXML, "HOST");
            if (string.IsNullOrEmpty(requestValues.settinghost))
            {
                requestValues.settinghost = "127.0.0.1";
            }
            #endregion

            #region PORT Stunnel
            requestValues.settingport = getAppConfigCampo(requestXML, "PORT");
            if (string.IsNullOrEmpty(requestValues.settingport))
            {
                requestValues.settingport = "30001";
            }
            #endregion

            #region updateHostConex Stunnel
            requestValues.settinghost_update = getAppConfigCampo(requestXML, "updateHostConex");
            if (string.IsNullOrEmpty(requestValues.settinghost_update))
            {
                requestValues.settinghost_update = "127.0.0.1";
            }
            #endregion

            #region updatePortConex Stunnel
            requestValues.settingport_update = getAppConfigCampo(requestXML, "updatePortConex");
            if (string.IsNullOrEmpty(requestValues.settingport_update))
            {
                requestValues.settingport_update = "30002";
            }
            #endregion

            #region http_address
            requestValues.settinghttp_address = getAppConfigCampo(requestXML, "http_address");
            if (string.IsNullOrEmpty(requestValues.settinghttp_address))
            {
                requestValues.settinghttp_address = "localhost";
            }
            #endregion

            #region http_port
            requestValues.settinghttp_port = getAppConfigCampo(requestXML, "http_port");
            if (string.IsNullOrEmpty(requestValues.settinghttp_port))
            {
                requestValues.settinghttp_port = "8081";
            }
            #endregion

            #region settingpinpadip
            requestValues.settingippinpad = getAppConfigCampo(requestXML, "settingippinpad");
            if (string.IsNullOrEmpty(requestValues.settingippinpad))
            {
                requestValues.settingippinpad = "127.0.0.1";
            }
            #endregion

            #region settingpinpad
            requestValues.settingpinpad = getAppConfigCampo(requestXML, "settingpinpad");
            if (string.IsNullOrEmpty(requestValues.settingpinpad))
            {
                requestValues.settingpinpad = "Serial";
            }
            #endregion

            #region settingpinpadprint
            requestValues.settingprintcopy = getAppConfigCampo(requestXML, "settingprintcopy");
            if (string.IsNullOrEmpty(requestValues.settingprintcopy))
            {
                requestValues.settingprintcopy = "2";
            }
            #endregion

            #region ter_id
            requestValues.settingter_id = getAppConfigCampo(requestXML, "ter_id");
            #endregion

            #region mer_id
            requestValues.settingmer_id = getAppConfigCampo(requestXML, "mer_id");
            #endregion

            #region USDterID
            requestValues.settingterusd_id = getAppConfigCampo(requestXML, "terUSD_id");
            #endregion

            #region USDmerID
            requestValues.settingmerusd_id = getAppConfigCampo(requestXML, "merUSD_id");
            #endregion

            #region puertoCom
            requestValues.settingpuertocom = getAppConfigCampo(requestXML, "puertoCom");
            #endregion

            #region WSFiltrosBM
            requestValues.settingwsfiltrosbm = getAppConfigCampo(requestXML, "WSFiltrosBM");
            #endregion

            #region llave
            requestValues.settingllave = getAppConfigCampo(requestXML, "llave");
            #endregion

            #region socketip
            requestValues.settingsocketip = getAppConfigCampo(requestXML, "socketIp");
            if (string.IsNullOrEmpty(requestValues.settingsocketip))
            {
                requestValues.settingsocketip = "127.0.0.1";
            }
            #endregion

            #region socketport
            requestValues.settingsocketport = getAppConfigCampo(requestXML, "socketPort");
            if (string.IsNullOrEmpty(requestValues.settingsocketport))
            {
                requestValues.settingsocketport = "11000";
            }
            #endregion

            #region timeout
            requestValues.settingtimeout = getAppConfigCampo(requestXML, "TIMEOUT");
            if (string.IsNullOrEmpty(requestValues.settingtimeout))
            {
                requestValues.settingtimeout = "40000";
            }
            #endregion

            #region  contactless
            requestValues.settingcontactless = getAppConfigCampo(requestXML, "contactless");
            if (string.IsNullOrEmpty(requestValues.settingcontactless))
            {
                requestValues.settingcontactless = "0";
            }
            #endregion

            #region  cashback
            requestValues.settingcashback = getAppConfigCampo(requestXML, "cashback");
            if (string.IsNullOrEmpty(requestValues.settingcashback))
            {
                requestValues.settingcashback = "0";
            }
            #endregion
            EncryptFile(filesPath + "\\AppConfig.xml", filesPath + "\\AppConfigEncryp.xml");
        }

        /// <summary>
        /// Changes the document in memory only and returns the same instance. A null valor leaves
        /// it untouched, while an empty string still creates or clears the node. New nodes go under
        /// the document element, which the ConfigApp/ lookup path takes to be the root.
        /// </summary>
        public static System.Xml.XmlDocument setConfiguracionOffline(System.Xml.XmlDocument requestXML, string campo, string valor)
        {
            if ((valor != null))
            {
                System.Xml.XmlNode xmlNode = requestXML.SelectSingleNode("ConfigApp/" + campo);
                if (xmlNode == null)
                {
                    XmlNode new_Node = requestXML.CreateNode(XmlNodeType.Element, campo, "");
                    new_Node.InnerText = valor;
                    requestXML.DocumentElement.AppendChild(new_Node);
                }
                else
                {
                    xmlNode.InnerText = valor;
                }
            }
            return requestXML;
        }

        /// <summary>
        /// Returns the node text. For a missing node it appends an empty element, so the result is
        /// an empty string.
        /// </summary>
        public static string getAppConfigCampo(System.Xml.XmlDocument requestXML, string campo)
        {
            string value = "";
            if ((requestXML.SelectSingleNode("ConfigApp/" + campo) != null))
            {
                value = requestXML.SelectSingleNode("ConfigApp/" + campo).InnerText;
            }
            else
            {
                System.Xml.XmlNode node = requestXML.SelectSingleNode("ConfigApp");
                System.Xml.XmlElement element1 = requestXML.CreateElement(campo);
                node.AppendChild(element1);
                // The new element is saved to AppConfig.xml under appPath and the document is
                // reloaded from that file, so the element persists there even when the caller
                // never saves.
                requestXML.Save(appPath + "\\AppConfig.xml");
                requestXML.Load(appPath + "\\AppConfig.xml");
                value = requestXML.SelectSingleNode("ConfigApp/" + campo).InnerText;
            }
            return value;
        }

        // Función que obtiene valores de AppConfig
        public static string getXMLValue(string campo)
        {
            // Each call runs a full decrypt, load and encrypt cycle, so every property read costs
            // two file-to-file crypto passes and two key lookups in ConfigCVL.xml.
            string valor = "";
            System.Xml.XmlDocument valueXML = new System.Xml.XmlDocument();
            string filesPath = settings.filesPath;
            DecryptFile(filesPath + "\\AppConfigEncryp.xml", filesPath + "\\AppConfig.xml");

            valueXML.Load(filesPath + "\\AppConfig.xml");

            if (valueXML.SelectSingleNode("ConfigApp/" + campo) != null)
            {
                valor = valueXML.SelectSingleNode("ConfigApp/" + campo).InnerText;
            }
            else
            {
                // A missing node is created empty and saved, so reading an unknown name also adds
                // it to the configuration and returns an empty string.
                System.Xml.XmlNode requestNode = valueXML.SelectSingleNode("ConfigApp");
                System.Xml.XmlElement newField = valueXML.CreateElement(campo);
                requestNode.AppendChild(newField);

                valueXML.Save(filesPath + "\\AppConfig.xml");
                valueXML.Load(filesPath + "\\AppConfig.xml");

                requestNode = valueXML.SelectSingleNode("ConfigApp/" + campo);
                valor = requestNode.InnerText;
            }

            EncryptFile(filesPath + "\\AppConfig.xml", filesPath + "\\AppConfigEncryp.xml");
            return valor;
        }

        // Función que guarda valores en AppConfig
        public static void setXMLValue(string campo, string valor)
        {
            string filesPath = settings.filesPath;
            DecryptFile(filesPath + "\\AppConfigEncryp.xml", filesPath + "\\AppConfig.xml");

            // A null valor skips the change but the file is still decrypted and re-encrypted. An
            // empty string is stored as an empty node.
            if ((valor != null))
            {
                System.Xml.XmlDocument xmlAppCnfg = new System.Xml.XmlDocument();
                xmlAppCnfg.Load(filesPath + "\\AppConfig.xml");

                System.Xml.XmlNode requestNode = xmlAppCnfg.SelectSingleNode("ConfigApp/" + campo);
                if (requestNode == null)
                {
                    XmlNode new_Node = xmlAppCnfg.CreateNode(XmlNodeType.Element, campo, "");
                    new_Node.InnerText = valor;
                    xmlAppCnfg.DocumentElement.AppendChild(new_Node);
                }
                else
                {
                    requestNode.InnerText = valor;
                }
                // The document is saved only when valor is not null.
                xmlAppCnfg.Save(filesPath + "\\AppConfig.xml");
            }

            EncryptFile(filesPath + "\\AppConfig.xml", filesPath + "\\AppConfigEncryp.xml");
        }

        /*Getter de la propiedad ConfigCVL*/
        public string getXMLValueCVL(string campo)
        {
            // Reads ConfigCVL.xml as plain XML under a properties root, with no encryption step.
            string valor = "";
            System.Xml.XmlDocument requestXML = new System.Xml.XmlDocument();
            string filesPath = settings.filesPath;
            try
            {
                requestXML.Load(filesPath + "\\ConfigCVL.xml");

                if ((requestXML.SelectSingleNode("properties/" + campo) != null))
                {
                    valor = requestXML.SelectSingleNode("properties/" + campo).InnerText;
                }
                else
                {
                    System.Xml.XmlNode requestNode = requestXML.SelectSingleNode("properties");
                    System.Xml.XmlElement newField = requestXML.CreateElement(campo);
                    requestNode.AppendChild(newField);

                    // The plain ConfigCVL.xml gains the empty element, so a missing key name stays
                    // present but empty afterwards.
                    requestXML.Save(filesPath + "\\ConfigCVL.xml");
                    requestXML.Load(filesPath + "\\ConfigCVL.xml");

                    requestNode = requestXML.SelectSingleNode("properties/" + campo);
                    valor = requestNode.InnerText;
                }
                return valor;
            }
            catch (Exception) { MessageBox.Show("Error al obtener dato del xml", "Error clsSettings"); }

            // After a caught exception, which shows a message box, the result is an empty string.
            // EncryptFile and DecryptFile then treat that as a missing key.
            return valor;
        }

        public static void EncryptFile(string inputFile, string outputFile)
        {
            // Encrypts inputFile into outputFile with AES one byte at a time, then deletes
            // inputFile. The finally block deletes inputFile even when encryption failed or no key
            // was found.
            FileStream outputFileStream = null;
            CryptoStream cryptoStream = null;
            FileStream inputFileStream = null;
            AesCryptoServiceProvider algorithm = null;
            // Creating an event source needs administrative rights when it does not yet exist;
            // a failure there is ignored so the encryption still runs.
            eventLog = new System.Diagnostics.EventLog();

            try
            {
                if (!EventLog.SourceExists("caltaZoService"))
                {

                    EventLog.CreateEventSource(
                        "caltaZoService", "Application");
                }
            }
            catch (Exception) { }
            eventLog.Source = "caltaZoService";

            try
            {
                settings mysetting = new settings();
                string encriptKey = mysetting.getXMLValueCVL("CVLENDES");
                if (!string.IsNullOrEmpty(encriptKey))
                {
                    // The key text becomes UTF-16 bytes, two per character, and the same array is
                    // passed below as both key and IV. A length that AES rejects makes
                    // CreateEncryptor throw, and the catch logs the failure.
                    byte[] key = new UnicodeEncoding().GetBytes(encriptKey);
                    // FileMode.Create truncates the existing encrypted file before any byte is
                    // written, so a failure part-way leaves a partial file.
                    outputFileStream = new FileStream(outputFile, FileMode.Create);
                    using (algorithm = new AesCryptoServiceProvider())
                    {
                        cryptoStream = new CryptoStream(outputFileStream, algorithm.CreateEncryptor(key, key), CryptoStreamMode.Write);

                        inputFileStream = new FileStream(inputFile, FileMode.Open);

                        int value;
                        while (true)
                        {
                            value = inputFileStream.ReadByte();

                            if (value == -1)
                                break;

                            // Copies one byte per pass until ReadByte returns -1 at the end of the
                            // input.
                            cryptoStream.WriteByte((byte)value);
                        }
                    }
                    if (inputFileStream != null)
                    {
                        inputFileStream.Close();
                    }
                    if (cryptoStream != null)
                    {
                        // Closing the CryptoStream writes the final padded block and closes
                        // outputFileStream. The plain file is deleted only after that.
                        cryptoStream.Close();
                    }
                    if (outputFileStream != null)
                    {
                        outputFileStream.Close();
                    }
                    if (algorithm != null)
                    {
                        algorithm.Clear();
                    }
                    if (File.Exists(inputFile))
                    {
                        File.Delete(inputFile);
                    }
                }
                else
                {
                    // With no key nothing is encrypted and the existing encrypted copy is
                    // untouched. The finally block below still deletes the plain input file.
                    eventLog.WriteEntry("Error de contraseña del archivo de configuracion", EventLogEntryType.Error);
                }
                return;
            }
            catch (IOException) { eventLog.WriteEntry("Encryption failed!", EventLogEntryType.Error); }
            catch (Exception) { eventLog.WriteEntry("Encryption failed!", EventLogEntryType.Error); }
            finally
            {
                // This finally chain runs on success and failure alike, and each step sits in its
                // own try so that one failing close does not skip the delete.
                try
                {
                    if (cryptoStream != null)
                    {
                        cryptoStream.Dispose();
                    }
                }
                catch (Exception) { eventLog.WriteEntry("Encryption failed!", EventLogEntryType.Error); }
                finally
                {
                    try
                    {
                        if (outputFileStream != null)
                        {
                            outputFileStream.Close();
                        }
                    }
                    catch (Exception) { eventLog.WriteEntry("Encryption failed!", EventLogEntryType.Error); }
                    finally
                    {
                        try
                        {
                            if (File.Exists(inputFile))
                            {
                                File.Delete(inputFile);
                            }
                        }
                        catch (IOException) { eventLog.WriteEntry("Encryption failed!", EventLogEntryType.Error); }
                    }
                }
            }
        }

        public static void DecryptFile(string inputFile, string outputFile)
        {

            // Mirrors EncryptFile: it decrypts inputFile into outputFile with the same key bytes
            // used as IV and leaves the encrypted input in place. With a wrong key the final block
            // fails to unpad, the catch logs it, and outputFile keeps only the bytes written
            // before that point.
            FileStream inputFileStream = null;
            CryptoStream cryptoreader = null;
            FileStream outputFileStream = null;
            AesCryptoServiceProvider algorithm = null;
            // Unlike EncryptFile, this creates the log only when it is still null.
            if (eventLog == null)
            {
                eventLog = new System.Diagnostics.EventLog();
                eventLog.Source = "caltaZoService";
            }

            try
            {
                settings mysetting = new settings();
                string encriptKey = mysetting.getXMLValueCVL("CVLENDES");
                if (!string.IsNullOrEmpty(encriptKey))
                {
                    byte[] key = new UnicodeEncoding().GetBytes(encriptKey);
                    inputFileStream = new FileStream(inputFile, FileMode.Open);
                    using (algorithm = new AesCryptoServiceProvider())
                    {
                        cryptoreader = new CryptoStream(inputFileStream, algorithm.CreateDecryptor(key, key), CryptoStreamMode.Read);
                        // FileMode.Create truncates any previous plain copy. With an empty key
                        // this line is never reached, so a caller's Load throws
                        // FileNotFoundException unless a plain AppConfig.xml is already there.
                        outputFileStream = new FileStream(outputFile, FileMode.Create);

                        int value;
                        while (true)
                        {
                            value = cryptoreader.ReadByte();
                            if (value == -1)
                            {
                                break;

                            }
                            outputFileStream.WriteByte((byte)value);
                        }
                    }
                }
                else
                {
                    // eventLog is created above when no encrypt has run yet.
                    eventLog.WriteEntry("Error de contraseña del archivo de configuracion", EventLogEntryType.Error);
                }
                // These closes run on the normal path. The finally block closes again, which does
                // nothing for streams already closed and covers the case where an exception
                // skipped these lines.
                if (outputFileStream != null)
                {
                    outputFileStream.Close();
                }
                if (cryptoreader != null)
                {
                    cryptoreader.Close();
                }
                if (inputFileStream != null)
                {
                    inputFileStream.Close();
                }
                if (algorithm != null)
                {
                    algorithm.Clear();
                }
                return;
            }
            catch (IOException) { eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error); }
            catch (Exception) { eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error); }
            finally
            {
                try
                {
                    if (outputFileStream != null)
                    {
                        outputFileStream.Close();
                    }
                }
                catch (Exception) { eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error); }
                finally
                {
                    try
                    {
                        if (cryptoreader != null)
                        {
                            cryptoreader.Close();
                        }
                    }
                    catch (Exception) { eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error); }
                    finally
                    {
                        try
                        {
                            if (inputFileStream != null)
                            {
                                inputFileStream.Close();
                            }
                        }
                        catch (Exception) { eventLog.WriteEntry("Desencryption failed!", EventLogEntryType.Error); }
                    }
                }
            }
        }
    }
}
