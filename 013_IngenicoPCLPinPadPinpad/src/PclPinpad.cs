/*
 * Drives a card terminal through one PclManager and one IcmCommandsManager, which every instance
 * of the class shares, and turns their string replies into short result codes and card data
 * fields. A card read (LeerTarjeta) chooses the CE or CC command family from the capX setting. It
 * stores the '!'-separated tags of the reply in static fields and sets the static input code.
 * Respuesta, sendCE4, sendCC4 and the get... methods then read those statics, so they must run
 * after a read. The other public methods each send one setup, update, version or print command and
 * map its reply, or the exception it raised, to a code string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Linq;
using PinpadCommonData;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using WindowsPclManager;
using IcmPcl;

namespace IngenicoPCLPinPad.Pinpad
{
    /// <summary>
    /// Most state lives in static fields, so every instance shares one connection, one capx mode
    /// and one set of card tags, and each one sees the tags of the latest read made by any
    /// instance.
    /// </summary>
    public class PclPinpad : IPinpad
    {
        /// <summary>
        /// Static tag stores, each holding a whole token as getToken returns it: the
        /// three-character tag, a five-digit length, a space, and then the value. The value
        /// therefore starts at offset 9. sendCC1 clears and refills Q8, Q9, the B tags, ES, EY, EZ
        /// and CZ. The CE1 path of LeerTarjeta refills only Q8, Q9 and the B tags, and gettramax
        /// empties some of them.
        /// </summary>
        protected static string Q8 = "";
        protected static string Q9 = "";
        protected static string B2 = "";
        protected static string B3 = "";
        protected static string B4 = "";
        protected static string ES = "";
        protected static string EY = "";
        protected static string EZ = "";
        /// <summary>
        /// TC is set only by sendCC4, from the 16 characters that follow a "CC400" reply whose
        /// three-character code is "001". Respuesta clears it before every CC4 call, and getTC
        /// returns it.
        /// </summary>
        protected static string TC = "";
        protected static string trans = "";
        protected static string CZ = "";

        // mensajes boucher
        private static string comp1 = "CUBRIRE INCODICIONALMENTE ";
        /// <summary>
        /// Impresion writes comp1 to comp7 under fixed headers such as "3526" and "3927", so comp5
        /// must stay 27 characters long and each of the others 26.
        /// </summary>
        private static string comp2 = "EL TOTAL DE ESTE PAGARE A ";
        private static string comp3 = "LA ORDEN DEL EMISOR SEGUN ";
        private static string comp4 = "CONTRATO DE DONDE DERIVA  ";
        private static string comp5 = "ESTA TARJETA Y DICHO PAGARE";
        private static string comp6 = "NEGOCIABLE UNICAMENTE CON ";
        private static string comp7 = "INSTITUCIONES BANCARIAS   ";
        /// <summary>
        /// Impresion writes the .Length of these fixed texts as their header with no zero padding,
        /// so each of them must stay between 10 and 99 characters to keep a two-digit header.
        /// ttotal is the exception: it gets its own "0" prefix as lgttotal.
        /// </summary>
        private static string ttotal = "TOTAL $";
        private static string tusuario = "USUARIO ";
        private static string tauto = "             ";
        private static string ttar = "                ";
        private static string tast = "************";
        private static string linea = "_________________________";
        /// <summary>
        /// LeerTarjeta, Inicializacion, ActContactless, ActualizacionBin, getBin and escribirMove
        /// rewrite capx from the capX setting. Respuesta only reads it, so it follows whichever of
        /// those ran last. "0" selects the CE commands and any other value the CC commands,
        /// including the initial empty string.
        /// </summary>
        public static string capx = "";
        /// <summary>
        /// input holds the code that getinput returned for the last successful read, and sendCE4
        /// and sendCC4 choose their result from it. Impresion has a parameter with the same name
        /// that hides this field inside that method.
        /// </summary>
        public static string input = "";
        private string _buff = string.Empty;
        /// <summary>
        /// The first constructor that finds manager null creates manager and icm once per process.
        /// Every later instance reuses them, and icm carries every command the class sends.
        /// </summary>
        private static PclManager manager;
        private static IcmCommandsManager icm;
        private bool conected;
        /// <summary>
        /// Each icm call writes its status text here as an out argument, and the next call
        /// overwrites it.
        /// </summary>
        private string statusMessage = "";

        /// <summary>
        /// Port name last taken from the puertoCom setting. The parameterless constructor activates
        /// a port only when the setting differs from this value.
        /// </summary>
        private static string currentPort = string.Empty;

        /// <summary>
        /// Reads puertoCom on every construction, but only the first construction in the process
        /// creates the manager, activates that port and builds icm. Once manager exists, later
        /// constructors do no port work, even when puertoCom has changed. A failed activation
        /// throws with the message below.
        /// </summary>
        public PclPinpad()
        {
            settings pp = new settings();
            String com = pp.Get("puertoCom");
            if (manager == null)
            {
                manager = new PclManager();
                if (!currentPort.Equals(com))
                {
                    if (!manager.ActivatePclPort(com))
                    {
                        throw new Exception("No fue posible activar el Pinpad. Asegurese de tener permisos de administrador.");
                    }
                    currentPort = com;
                }

                icm = new IcmCommandsManager(manager);
            }

        }
        /// <summary>
        /// Creates the shared manager and icm if they do not exist yet, without activating any
        /// port, then records the puertoCom setting in currentPort.
        /// </summary>
        public PclPinpad(String ipAddress)
        {
            if (manager == null)
            {
                manager = new PclManager();
                icm = new IcmCommandsManager(manager);
            }
            settings pp = new settings();
            if (!currentPort.Equals(pp.Get("puertoCom")))
            {
                currentPort = pp.Get("puertoCom");
            }
        }

        /// <summary>
        /// Returns true only when icm stops its TCP link and the manager then ends its own. The
        /// manager is not asked when the first step fails, and the result is false when icm was
        /// never created.
        /// </summary>
        public bool TerminarComunicacion()
        {
            bool res = false;
            if (icm != null)
            {
                if (icm.StopTcpCommunication())
                {
                    res = manager.EndTCPCommunication();
                }
            }

            return res;
        }

        /// <summary>
        /// Sends the ticket through icm.SendTicket, logs the command and the reply, and returns the
        /// success flag of that call.
        /// </summary>
        public bool EnviarTicket(String settingIpPinpad, string ticket)
        {
            string respuesta = "";
            String CodResp = "";
            string response="";
            bool resp = icm.SendTicket(settingIpPinpad, ticket, out response, out respuesta, out CodResp);
            Console.WriteLine("Command " + response);
            Console.WriteLine("Response " + respuesta);
            return resp;
        }

        /// <summary>
        /// Passes the ticket lines to icm.PrintTicket and returns its success flag after logging
        /// the command it built.
        /// </summary>
        public bool ImprimeTiket(String settingIpPinpad, String[] ticket)
        {
            string respuesta = "";
            string command;
            bool resp = icm.PrintTicket(settingIpPinpad, ticket, out command);
            Console.WriteLine("Command " + command);
            Console.WriteLine("Response " + respuesta);
            return resp;
        }

        /// <summary>
        /// Sends the second stage of a transaction. With capx "0" it returns the CE4 reply itself,
        /// or "" when CE4 reports failure. Otherwise it clears TC and returns the three-character
        /// code of sendCC4. capx is only read here, so a read or setup call must set it first;
        /// while it is still empty the CC4 path is taken. ReceiveTimeout reaches only the CC4 path.
        /// </summary>
        public string Respuesta(String settingIpPinpad, string resp, string B5, string B6, int ReceiveTimeout = 90000)
        {
            string response;
            if (capx.Equals("0"))
            {
                response = "";
                // The status message goes to statusMessage, so response holds the terminal reply.
                if (!icm.CE4(settingIpPinpad, resp, out response, out statusMessage, B5, B6))
                {
                    response = string.Empty;
                }
                Console.WriteLine(" respuesta " + response);
                return response;
            }
            else
            {
                string trash = "";
                // TC is cleared first, so getTC never returns the value of an earlier transaction
                // when this CC4 reply does not set it.
                TC = "";
                trash = sendCC4(settingIpPinpad, resp, B5, B6, ReceiveTimeout);
                Console.WriteLine(" respuesta " + trash);
                return trash;
            }
        }

        /// <summary>
        /// Rebuilds a '!'-separated string of the tags whose static copies pass a length test: B2
        /// over 150, B3 over 80, B4 over 20, ES over 60, EY over 170, EZ and CZ non-empty. Each
        /// token is taken again from respCE1, not from the static copy. For example, with only B2
        /// at 160 characters the result is "!" plus the B2 token found in respCE1; when no tag
        /// passes, the result is "". Any exception yields "".
        /// </summary>
        public string gettramax(string respCE1)
        {
            try
            {
                string lgB2 = "", lgB3 = "", lgB4 = "", lgES = "", lgEY = "", lgEZ = "", lgCZ = "", trama = "";
                if (B2.Length > 150)
                {
                    lgB2 = "!" + getToken(respCE1, " B2");
                }

                if (B3.Length > 80)
                {
                    lgB3 = "!" + getToken(respCE1, " B3");
                }

                if (B4.Length > 20)
                {
                    lgB4 = "!" + getToken(respCE1, " B4");
                }

                if (ES.Length > 60)
                {
                    lgES = "!" + getToken(respCE1, " ES");
                }

                if (EZ.Length > 0)
                {
                    lgEZ = "!" + getToken(respCE1, " EZ");
                }

                if (CZ.Length > 0)
                {
                    lgCZ = "!" + getToken(respCE1, " CZ");
                }


                if (EY.Length > 170)
                {
                    lgEY = "!" + getToken(respCE1, " EY");

                }
                // The order is always B2, B3, B4, ES, EY, EZ, CZ. Afterwards B2, B4, ES, EY and EZ
                // are emptied, while B3 and CZ keep their values, so getAppVersion, getFECOM and
                // getFII can still read them.
                trama = lgB2 + lgB3 + lgB4 + lgES + lgEY + lgEZ + lgCZ;
                B2 = "";
                B4 = "";
                ES = "";
                EY = "";
                EZ = "";
                lgB2 = "";
                lgB3 = "";
                lgB4 = "";
                lgES = "";
                lgEY = "";
                lgEZ = "";
                lgCZ = "";
                return trama;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Starts a card read, with monto and cash turned into 12 digits by completar. With capX
        /// "0" it uses icm.CE1 and returns "00" followed by '!'-prefixed tokens when the reply is
        /// longer than 200 characters, or the short reply itself otherwise. Any other capX runs
        /// sendCC1 and returns its reply unchanged. Both paths return "40" when manager is null.
        /// The static tags and input set here feed every getter and the later Respuesta call.
        /// </summary>
        public string LeerTarjeta(String settingIpPinpad, string monto, string cash, string Currency, string transaccion)
        {
            
            settings pp = new settings();
            string com = pp.Get("puertoCom");
            capx = pp.Get("capX");
            string response = "";
            string trama = "";
            Console.WriteLine("capx:" + capx);
            Dictionary<String, String> props;
            if (capx.Equals("0"))
            {
                response = "";
                if (manager != null)
                {
                    string l_Q8, l_Q9, l_B2, l_B3, l_B4;
                    // Q8, Q9 and the B tags are static fields. They are cleared here and refreshed
                    // from a successful CE1 reply.
                    Q8 = "";
                    Q9 = "";
                    B2 = "";
                    B3 = "";
                    B4 = "";
                    // When CE1 reports failure, response becomes empty. The tag parsing is then
                    // skipped and the short-reply branch below returns "".
                    if (!icm.CE1(settingIpPinpad, completar(monto), completar(cash), Currency, transaccion, out response, out statusMessage))
                    {
                        response = string.Empty;
                    }
                    // Tags are taken only from a reply containing "CE100". Otherwise they stay
                    // empty from the clearing above, and getinput returns "" because Q8 is empty.
                    if (response.IndexOf("CE100") != -1)
                    {
                        Q8 = getToken(response, " Q8");
                        Q9 = getToken(response, " Q9");
                        B2 = getToken(response, " B2");
                        B3 = getToken(response, " B3");
                        B4 = getToken(response, " B4");
                        input = getinput(response);
                    }
                    

                    // getinput reads the Q8 just parsed. Codes "7" and "5" put the B tags in
                    // front, giving "00!<B2>!<B3>!<B4>!<Q8>!<Q9>", where each part is a whole
                    // token. Codes "1" and "8" send CE6 and append its reply after Q8 and Q9.
                    // Every other code gives "00" plus the Q8 and Q9 tokens only. A tag that is
                    // empty adds neither '!' nor text.
                    if (response.Length > 200)
                    {
                        l_Q8 = "";
                        l_Q9 = "";
                        l_B2 = "";
                        l_B3 = "";
                        l_B4 = "";

                        if (Q8.Length > 0)
                            l_Q8 = "!" + Q8;

                        if (Q9.Length > 0)
                            l_Q9 = "!" + Q9;

                        if ((getinput(response).Equals("7")) || (getinput(response).Equals("5")))
                        {
                            if (B2.Length > 0)
                                l_B2 = "!" + B2;

                            if (B3.Length > 0)
                                l_B3 = "!" + B3;

                            if (B4.Length > 0)
                                l_B4 = "!" + B4;
                        }


                        if ((getinput(response).Equals("1")) || (getinput(response).Equals("8")))
                        {
                            trama = "";

                            // CE6 takes no address argument. When it fails, trama is empty and the
                            // result still carries the Q8 and Q9 tokens.
                            if (!icm.CE6(out trama, out statusMessage))
                            {
                                trama = string.Empty;
                            }

                            return "00" + l_Q8 + l_Q9 + trama;
                        }
                        else
                        {
                            return "00" + l_B2 + l_B3 + l_B4 + l_Q8 + l_Q9 + trama;
                        }
                    }
                    else
                    {
                        // Every reply of 200 characters or fewer comes back unchanged, whatever
                        // its value.
                        if (response.Equals("15"))
                        {
                            return response;
                        }
                        if (response.Equals("21"))
                        {
                            return response;
                        }
                        if (response.Equals("12"))
                        {
                            return response;
                        }

                        return response;
                    }
                }
                else
                {
                    response = "";
                    return "40";
                }
            }
            else
            {
                response = "";
                if (manager != null)
                {

                    // sendCC1 clears and refills every static tag and input itself. The two 30
                    // arguments are passed through to it.
                    response = sendCC1(settingIpPinpad, completar(monto), completar(cash), Currency, 30, 30, transaccion);

                    if (response.Length > 200)
                    {

                        trama = "";
                        if (Q8.Length > 0)
                            trama = "!" + Q8;

                        if (Q9.Length > 0)
                            trama = trama + "!" + Q9;

                        if ((getinput(response).Equals("7")) || (getinput(response).Equals("5")))
                        {
                            if (B2.Length > 0)
                                trama = trama + "!" + B2;

                            if (B3.Length > 0)
                                trama = trama + "!" + B3;

                            if (B4.Length > 0)
                                trama = trama + "!" + B4;
                        }

                        // Long replies are returned whole. Callers pull the fields through the
                        // getters, which read the statics that sendCC1 filled.
                        return response;
                    }
                    else
                    {
                        Console.WriteLine(response+"resp");
                        // Short replies come back as they are. They include the "41" and "97"
                        // codes that sendCC1 produces and the two characters it cuts from after
                        // "CC1".
                        if (response.Equals("15"))
                        {//time out
                            return response;
                        }
                        if (response.Equals("10"))
                        {//no hay tarj
                            return "10";
                        }
                        else
                        {
                            return response;
                        }
                    }

                }
                else
                {
                    // The "40" result here matches the one in the CE branch, so callers see the
                    // same code for a missing manager on either path.
                    Console.WriteLine(response + "resp vacio");
                    response = "";
                    return "40";
                }

            }

        }

        /// <summary>
        /// Loads key=value lines from a file next to the application. The folder is
        /// Application.StartupPath, or the folder of the executing assembly's CodeBase when that
        /// path does not exist, with the "file:\" prefix stripped. Carriage returns are removed
        /// first, so both CRLF and LF files split into the same lines.
        /// </summary>
        private Dictionary<String, String> GetProperties(String pathc)
        {
            String data = "";
            String path = Application.StartupPath;

            if (!Directory.Exists(path))
            {
                path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase);

            }
            path = path + "\\" + pathc;
            path = path.Replace("file:\\", "");

            try
            {
                using (StreamReader sr = new StreamReader(path))
                {
                    data = sr.ReadToEnd().Replace("\r", "");
                }
            }
            catch (UnauthorizedAccessException uae)
            {
                Console.WriteLine(uae.StackTrace);
            }

            Dictionary<String, String> map = new Dictionary<string, string>();

            // Each line is split on '=' and only the first two parts are kept, so "a=b=c" maps a
            // to b. Every line, including an empty one after a final newline, needs an '=' or
            // key_val[1] throws. A repeated key makes Dictionary.Add throw.
            foreach (String line in data.Split("\n".ToCharArray()))
            {

                String[] key_val = line.Split("=".ToCharArray());
                map.Add(key_val[0], key_val[1]);

            }
            return map;
        }

        /// <summary>
        /// Always returns true, with no call to the manager or icm.
        /// </summary>
        public bool ClosePort()
        {

            return true;
        }

        /// <summary>
        /// Turns a code into a one-character string through ASCII, so 2 gives the STX control
        /// character and 3 gives ETX. The int is cast to byte, so only its low 8 bits count, and
        /// values from 128 to 255 decode as '?' under the default replacement of ASCIIEncoding.
        /// </summary>
        public string comandoPinPad(int pin)
        {
            var ascii = new ASCIIEncoding();
            return ascii.GetString(new[] { (byte)pin });
        }


        /// <summary>
        /// Sends CA1 only when capX is "1"; every other setting returns "50" without contacting the
        /// terminal. A reply of 10 characters or more becomes "00!" plus the EW token, "!" and the
        /// ES token, and each token keeps its leading tag, as in "00! EW&lt;len&gt; &lt;value&gt;!
        /// ES&lt;len&gt; &lt;value&gt;". Shorter replies and timeouts give "50", and any other
        /// exception gives "20".
        /// </summary>
        public string Inicializacion(String settingIpPinpad)
        {
            string ETX = comandoPinPad(3);
            string STX = comandoPinPad(2);
            settings pp = new settings();
            string com = pp.Get("puertoCom");
            capx = pp.Get("capX");
            if (capx.Equals("1"))
            {
                try
                {

                    string lrc =  STX + "CA1" + ETX + "0";
                    String rta = "";
                    Console.WriteLine(lrc);
                    try
                    {
                        if (!icm.CA1(settingIpPinpad, out rta, out statusMessage))
                        {
                            rta = string.Empty;
                        }
                    }
                    catch (TimeoutException)
                    {
                        return "50";
                    }

                    // A failed CA1 leaves rta empty, which lands in the "50" branch just like a
                    // timeout.
                    if (rta.Length >= 10)
                    {
                        string ew="";
                        string es="";
                        // A missing tag makes getToken return "", so a long reply with neither tag
                        // still yields "00!!".
                        ew = getToken(rta, " EW");
                        es = getToken(rta, " ES");
                        return "00!" + ew + "!" + es;
                    }
                    else
                    {
                        return "50";
                    }

                }
                catch (Exception e)
                {
                    return "20";
                }
            }
            else
            {
                return "50";
            }
        }

        /// <summary>
        /// Sends CA2 with EX. A reply containing "CA2" yields the two characters after its first
        /// occurrence, so "...CA200..." gives "00". A reply without "CA2" is returned whole, and a
        /// failed call returns "". A timeout returns rst as it stands, and any other exception
        /// gives "97".
        /// </summary>
        public string Actualizacion(String settingIpPinpad, string EX)
        {

            string rst = "06";
            string ETX = comandoPinPad(3);
            string STX = comandoPinPad(2);
            try
            {
                try
                {
                    if (!icm.CA2(settingIpPinpad, EX, out rst, out statusMessage))
                    {
                        rst = string.Empty;
                    }
                    Console.WriteLine(rst);
                }
                catch (TimeoutException te)
                {
                    return rst;
                }
                if (rst.IndexOf("CA2") != -1)
                {

                    // Substring throws when fewer than two characters follow "CA2", and the outer
                    // catch turns that into "97".
                    int ix = rst.IndexOf("CA2");
                    int c3 = rst.IndexOf("CA200");
                    string hdrip = rst.Substring(ix + 3, 2);
                    rst = ""; //QUIERO SACAR LA INFORMACION DE LA MEMORIA 
                    return hdrip;
                }
            }
            catch (Exception e)
            {
                return "97";
            }
            return rst;

        }

        /// <summary>
        /// Always reports "1"; no command reaches the terminal.
        /// </summary>
        public string Conectado()
        {

            return "1";
        }

        /// <summary>
        /// Sends CA0 with the flag inverted. The reply is reduced to the two characters after
        /// "CA0", or to "buff" when "CA0" is absent, which includes the empty string of a failed
        /// call. A timeout returns rst as it stands, and other exceptions give "97".
        /// </summary>
        public string ActContactless(String settingIpPinpad, string Activar)
        {

            String rst = "06";
            string ETX = comandoPinPad(3);
            string STX = comandoPinPad(2);
            int tReceive = 0;

            // "1" is sent as "0", and every other value, including empty, is sent as "1".
            if (Activar.Equals("1"))
            {
                Activar = "0";
            }
            else
            {
                Activar = "1";
            }


            try
            {
                string respCA0;
                Dictionary<String, String> props = new Dictionary<string, string>();
                settings pp = new settings();
                capx = pp.Get("capX");
                respCA0 = STX + "CA0" + Activar + ETX + comandoPinPad(tReceive);
                try
                {

                    if (!icm.CA0(settingIpPinpad, Activar, out rst, out statusMessage))
                    {
                        rst = string.Empty;
                    }

                    if (rst.IndexOf("CA0") != -1)
                    {

                        int ix = rst.IndexOf("CA0");
                        int c3 = rst.IndexOf("CA000");
                        string hdrip = rst.Substring(ix + 3, 2);
                        rst = ""; //QUIERO SACAR LA INFORMACION DE LA MEMORIA 
                        return hdrip;
                    }
                    else
                    {
                        return "buff";
                    }
                }

                catch (TimeoutException te)
                {
                    return rst;
                }
            }
            catch (Exception e)
            {
                return "97";
            }

        }

        /// <summary>
        /// Sends CA5 only when ET is longer than 366 characters; shorter input returns "06" without
        /// contacting the terminal. The results are "99" for a reply containing "CA599" and "50" on
        /// a timeout or a reply equal to "50". A longer CA5 reply gives the two characters after
        /// "CA5", and a short one gives "60". Every other exception after the call also maps to
        /// "60".
        /// </summary>
        public string ActualizacionBin(string settingIpPinpad, string ET)
        {
            string rst = "06";
            if (ET.Length > 366)
            {
                string ETX = comandoPinPad(3);
                string STX = comandoPinPad(2);
                try
                {
                    Dictionary<String, String> props = new Dictionary<string, string>();

                    settings pp = new settings();
                    capx = pp.Get("capX");

                    try
                    {
                        if (!icm.CA5(settingIpPinpad, ET, out rst, out statusMessage))
                        {
                            rst = string.Empty;
                        }
                        Console.WriteLine(rst);
                        // This check runs before the general "CA5" handling, so a reply with
                        // "CA599" gives "99" however long it is.
                        if (rst.IndexOf("CA599") != -1)
                        {
                            rst = "";
                            return "99";
                        }
                    }
                    catch (TimeoutException)
                    {
                        return "50";
                    }

                    if (rst.Equals("50"))
                    { return "50"; }
                    // For example, "xxCA500..." of more than 8 characters gives "00", while a
                    // "CA5" reply of 8 characters or fewer gives "60" even when two characters
                    // follow the tag.
                    if (rst.IndexOf("CA5") != -1)
                    {
                        int ix = rst.IndexOf("CA5");
                        if (rst.Length > 8)
                        {
                            try
                            {
                                string hdrip = rst.Substring(ix + 3, 2);
                                rst = ""; //QUIERO SACAR LA INFORMACION DE LA MEMORIA 
                                return hdrip;
                            }
                            catch { return "60"; }
                        }
                        else
                        { rst = ""; return "60"; }
                    }
                    else
                    {
                        // Replies without "CA5" fall here, including the empty string of a failed
                        // call, and the code is read from characters 5 and 6. A reply under 7
                        // characters makes Substring throw, and the catch returns "60"; "" always
                        // does.
                        try
                        {
                            string hdrip = rst.Substring(5, 2);
                            rst = ""; //QUIERO SACAR LA INFORMACION DE LA MEMORIA 
                            return hdrip;
                        }
                        catch { return "60"; }
                    }
                }
                catch (Exception e)
                {
                    return "60";
                }
            }
            return rst;
        }

        /// <summary>
        /// Private CE1 sender that also keeps the static tags. It clears B2, B3, B4, Q8 and Q9,
        /// calls CE1, and on a "CE100" reply refills them, rewrites one character of Q9 and sets
        /// input. It returns the whole reply on success, "97" for a reply with "CE400", the two
        /// characters after "CE1" for any other CE1 reply, and "06" after sending CE4 with "2" when
        /// CE1 timed out. Only InvalidAsynchronousStateException is caught.
        /// </summary>
        private string sendCE1(string settingIpPinpad, string mon, string cash, string current, string transaccion)
        {
            string ETX = comandoPinPad(3);
            string STX = comandoPinPad(2);
            int tReceive = 0;
            DateTime first = DateTime.Now;
            int kk = 0;

            // The check value is the XOR of every frame character up to and including ETX. The
            // loop repeats while it comes out 0, reading the clock again each time, so it ends
            // only with a nonzero value. yyMMddHHmmss changes once per second, so a retry can loop
            // until the next second.
            do
            {
                tReceive = LRC(
                               "CE103001" +
                               first.ToString("yyMMddHHmmss") +
                               transaccion +
                               "0" +
                               mon +
                               cash +
                               "0" +
                               current +
                               "000000001" +
                               ETX
                               );
                if (tReceive == 0)
                {
                    first = DateTime.Now;
                }
            } while (tReceive == 0);

            try
            {
                string resp = "06";
                String url = string.Empty;
                // This frame, with comandoPinPad(tReceive) as its check character, is only written
                // to the console; icm.CE1 receives the raw fields.
                string respCE1 = STX + "CE103001" + first.ToString("yyMMddHHmmss") + transaccion + "0" + mon + cash + "0" + current + "000000001" + ETX + comandoPinPad(tReceive);
                B2 = "";
                B3 = "";
                B4 = "";
                Q8 = "";
                Q9 = "";
                Console.WriteLine(respCE1);
                if (!icm.CE1(settingIpPinpad, mon, cash, current, transaccion, out resp, out statusMessage))
                {
                    resp = string.Empty;
                }



                try
                {
                    if (!icm.CE1(settingIpPinpad, mon, cash, current, transaccion, out resp, out statusMessage))
                    {
                        resp = string.Empty;
                    }
                }
                catch (TimeoutException te)
                {
                    // kk = 5 records the timeout for the branch below. With resp emptied, no "CE1"
                    // is found and that branch returns "06".
                    kk = 5;
                    resp = "";
                }


                if (resp.IndexOf("CE400") != -1)
                {
                    resp = "";
                    return "97";
                }
                if (resp.IndexOf("CE1") != -1)
                {

                    int ix = resp.IndexOf("CE1");
                    if (resp.IndexOf("CE100") != -1)
                    {
                        Q8 = getToken(resp, " Q8");
                        Q9 = getToken(resp, " Q9");

                        // A 'D' at offset 94 of the Q9 token is replaced by '='. This step needs a
                        // Q9 of at least 95 characters.
                        if ((Q9.Substring(94, 1)).Equals("D"))
                        {
                            Q9 = Q9.Substring(0, 94) + "=" + Q9.Substring(95, Q9.Length - 95);
                        }

                        B2 = getToken(resp, " B2");
                        B3 = getToken(resp, " B3");
                        B4 = getToken(resp, " B4");
                        input = getinput(resp);
                        return resp;
                    }

                    // Any other CE1 reply returns the two characters right after the tag, so
                    // "...CE105..." gives "05".
                    String hdrip = resp.Substring(ix + 3, 2);
                    resp = ""; //QUIERO SACAR LA INFORMACION DE LA MEMORIA 
                    return hdrip;
                }
                else
                {
                    if (kk == 5)
                    {
                        resp = "";
                        sendCE4(settingIpPinpad, "2", "", "", 100);
                        return "06";
                    }
                    else
                    {
                        return resp;
                    }
                }

            }
            catch (System.ComponentModel.InvalidAsynchronousStateException ioe)
            {
                return "97";
            }

        }

        /// <summary>
        /// Sends CC0 and returns the reply from offset 8 on when it is longer than 18 characters,
        /// otherwise "". For example, a 30-character reply yields its last 22 characters. A timeout
        /// gives "90", and any other exception gives "10".
        /// </summary>
        public string getBin(String settingIpPinpad)
        {
            string ETX = comandoPinPad(3);
            string STX = comandoPinPad(2);
            DateTime first = DateTime.Now;
            Dictionary<String, String> props;
            settings pp = new settings();
            string com = pp.Get("puertoCom");
            capx = pp.Get("capX");
            string resp = "";
            try
            {
                if (!icm.CC0(settingIpPinpad, out resp, out statusMessage))
                {
                    resp = string.Empty;
                }
                // A failed call leaves resp empty, so it returns "" rather than an error code.
                if (resp.Length > 18)
                {
                    return resp.Substring(8, resp.Length - 8);
                }
                else
                {
                    return "";
                }
            }
            catch (TimeoutException te)
            {
                return "90";
            }
            catch
            {
                resp = "";
                return "10";
            }
        }


        /// <summary>
        /// CC1 sender behind LeerTarjeta. A failed call gives "41", and a reply containing "CC400"
        /// gives "97". A "CC100" reply fills the tags and input and is returned whole. Any other
        /// "CC1" reply returns the two characters after the tag, and a reply without "CC1" comes
        /// back unchanged. Any exception gives "97".
        /// </summary>
        private string sendCC1(string settingIpPinpad, string mon, string cash, string current, int timeout1, int timeout2, string transaccion)
        {
            string ETX = comandoPinPad(3);
            string STX = comandoPinPad(2);
            DateTime first = DateTime.Now;
            string resp = "06";
            string buffer = string.Empty;
            int kk = 0;
            resp = "";
            // All nine tags are emptied before the call, so a failed or short reply leaves no tags
            // from an earlier card for the getters or for sendCC4.
            ES = "";
            EY = "";
            EZ = "";
            CZ = "";
            B2 = "";
            B3 = "";
            B4 = "";
            Q8 = "";
            Q9 = "";

            try
            {
                buffer = "";

                if (!icm.CC1(settingIpPinpad, mon, cash, current, transaccion, out resp, out statusMessage))
                {
                    resp = string.Empty;
                    return "41";
                }

                if ((BitConverter.ToString(System.Text.Encoding.ASCII.GetBytes(resp)).Equals("06")) && (ES.Length == 0) && (EY.Length == 0) && (EZ.Length == 0))
                {
                    if (kk == 5)
                    {
                        resp = "";
                        return "15";//time Out
                    }
                }

                if (resp.IndexOf("CC400") != -1)
                {
                    resp = "";
                    return "97";
                }

                if (resp.IndexOf("CC1") != -1)
                {

                    int ix = resp.IndexOf("CC1");
                    // Every tag is taken from this one reply; a tag the reply lacks stays "".
                    if (resp.IndexOf("CC100") != -1)
                    {
                        Q8 = getToken(resp, " Q8");
                        Q9 = getToken(resp, " Q9");
                        B2 = getToken(resp, " B2");
                        B3 = getToken(resp, " B3");
                        B4 = getToken(resp, " B4");
                        ES = getToken(resp, " ES");
                        EY = getToken(resp, " EY");
                        EZ = getToken(resp, " EZ");
                        CZ = getToken(resp, " CZ");
                        input = getinput(resp);
                        if (transaccion.Equals("20"))
                        {
                            if (B2.Length > 0)
                            {
                                return resp;
                            }
                        }

                        return resp;
                    }
                    else
                    {
                        // For example, a reply "...CC105..." returns "05".
                        string hdrip = resp.Substring(ix + 3, 2);
                        resp = ""; //QUIERO SACAR LA INFORMACION DE LA MEMORIA 
                        return hdrip;
                    }
                }
                else
                {
                    if (kk == 5)
                    {
                        resp = "";
                        sendCE4(settingIpPinpad, "2", "", "", 100);
                        return "06";
                    }
                    else
                    {
                        buffer = "";
                        return resp;
                    }

                }
            }
            catch
            {
                buffer = "";
                return "97";
            }



        }

        /// <summary>
        /// Sends CE6 and returns four characters from the C0 token of its reply. A timeout sends
        /// CE4 with "2" and returns "17", and any other exception gives "20".
        /// </summary>
        private string sendCE6(string settingIpPinpad, int timeout)
        {
            try
            {
                string flagCVC;
                string resp = "";
                int kk = 0;

                resp = "";

                try
                {
                    if (!icm.CE6(out resp, out statusMessage))
                    {
                        resp = string.Empty;
                    }
                }
                catch (TimeoutException te)
                {
                    kk = 5;
                }

                // kk is set only by the timeout handler, so only a timeout takes this branch; a
                // failed CE6 goes on with an empty reply.
                if (kk == 5)
                {
                    resp = "";
                    sendCE4(settingIpPinpad, "2", "", "", 100);
                    return "17";
                }
                else
                {

                    flagCVC = "";
                    flagCVC = getToken(resp, " C0");

                    // The C0 token keeps its 9-character header, so offset 9 is where its value
                    // starts. A token longer than 14 characters returns the first four value
                    // characters, and a shorter or missing one returns three spaces.
                    if (flagCVC.Length > 14)
                    {
                        return flagCVC.Substring(9, 4);
                    }
                    else
                    {
                        return "   ";
                    }

                }
            }
            catch
            {
                return "20";
            }
        }

        /// <summary>
        /// Sends CA8 and returns 10 characters taken at the first "VFV" marker, or at "IGI" when
        /// "VFV" is absent. Replies too short for the cut throw and come back as "", which includes
        /// the empty reply of a failed call.
        /// </summary>
        public string getVersion(String settingIpPinpad)
        {
            try
            {

                Dictionary<String, String> props;
                settings pp = new settings();
                string com = pp.Get("puertoCom");

                int tReceive = 0;
                string STX = comandoPinPad(2);
                string ETX = comandoPinPad(3);


                string respVersion = string.Empty;
                string respCA8 = STX + "CA8" + ETX + comandoPinPad(tReceive);

                if (!icm.CA8(settingIpPinpad, out respVersion, out statusMessage))
                {
                    respVersion = string.Empty;
                }
                int r11 = 0;
                int r22 = 0;

                // r11 and r22 start at 0 and are searched only when one marker exists. With
                // neither marker present, r11 stays 0 and the first 10 characters are returned.
                // For example, "xxIGI1234567" has no "VFV", so r11 is -1 and the result is
                // "IGI1234567".
                if (!respVersion.IndexOf("VFV").Equals(-1) || !respVersion.IndexOf("IGI").Equals(-1))
                {
                    r11 = respVersion.IndexOf("VFV");
                    r22 = respVersion.IndexOf("IGI");
                }
                if (r11 != -1)
                {
                    return respVersion.Substring(r11, 10);
                }
                else
                {
                    return respVersion.Substring(r22, 10);
                }
            }
            catch (Exception te)
            {
                return string.Empty;

            }
        }

        public void updatePinpad(String path, String filename)
        {
        }

        /// <summary>
        /// Parses hex pairs, so "0A1F" gives {0x0A, 0x1F}. An odd length throws on the last pair,
        /// and a non-hex pair throws FormatException.
        /// </summary>
        public byte[] StringToByteArray(String hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// XOR of every byte, or 0 for an empty array. The result always fits in a byte, so
        /// Convert.ToByte cannot overflow here.
        /// </summary>
        private byte byteLRC(byte[] pack)
        {
            int LRC = 0;
            foreach (byte b in pack)
            {
                LRC = LRC ^ b;

            }
            return Convert.ToByte(LRC);
        }

        /// <summary>
        /// Sends CE4 only when Q8 is longer than 26 and Q9 longer than 238 characters; otherwise it
        /// returns "000" without contacting the terminal. The static Q8 and Q9 fill the two
        /// trailing CE4 arguments. The result is "30" for a timeout with resp "0" and "097" for any
        /// other exception, including a timeout with another resp.
        /// </summary>
        private string sendCE4(String settingIpPinpad, string resp, String B5, String B6, int timeout)
        {

            if ((Q8.Length > 26) && (Q9.Length > 238))
            {
                try
                {

                    string ETX = comandoPinPad(3);
                    string STX = comandoPinPad(2);
                    string tramaFin = "006";

                    // Only resp "0" has its own timeout handler, so a timeout with any other resp
                    // reaches the outer catch and returns "097".
                    if (resp == "0")
                    {
                        try
                        {
                            if (!icm.CE4(settingIpPinpad, resp, out tramaFin, out statusMessage, Q8, Q9))
                            {
                                tramaFin = string.Empty;
                            }

                        }
                        catch (TimeoutException te)
                        {
                            return "30";
                        }
                    }
                    else
                    {
                        if (!icm.CE4(settingIpPinpad, resp, out tramaFin, out statusMessage, Q8, Q9))
                        {
                            tramaFin = string.Empty;
                        }
                    }

                    // With resp "0", a reply containing "CE400" and input "7" returns the code
                    // after the tag. Otherwise input 1, 2, 3, 5 or 8 gives "001" and every other
                    // input gives "000", whether or not the reply contains "CE4".
                    if (resp.Equals("0"))
                    {
                        if (tramaFin.IndexOf("CE4") != -1)
                        {
                            int ix = tramaFin.IndexOf("CE4");
                            if ((tramaFin.IndexOf("CE400") != -1) && (input.Equals("7")))
                            {
                                // ix + 5 skips "CE400", so "CE400001..." gives "001".
                                string hdrip = tramaFin.Substring(ix + 5, 3);
                                tramaFin = ""; //QUIERO SACAR LA INFORMACION DE LA MEMORIA 
                                return hdrip;
                            }
                            if ((input.Equals("1")) || (input.Equals("2")) || (input.Equals("3")) || (input.Equals("5")) || (input.Equals("8")))
                            {
                                return "001";
                            }
                            return "000";
                        }
                        if ((input.Equals("1")) || (input.Equals("2")) || (input.Equals("3")) || (input.Equals("5")) || (input.Equals("8")))
                        {
                            return "001";
                        }
                    }
                    if ((input.Equals("1")) || (input.Equals("2")) || (input.Equals("3")) || (input.Equals("5")) || (input.Equals("8")))
                    {
                        if (resp.Equals("0"))
                        {
                            return "001";
                        }
                    }
                    // Every resp other than "0" ends here with "000", whatever the reply held.
                    return "000";
                }
                catch (Exception e)
                {
                    return "097";
                }
            }
            else { return "000"; }
        }

        /// <summary>
        /// Prints one line when capX is "1": the text is wrapped as "PRN@lsb " + texto + "\n" and
        /// sent with icm.Custom. Other capX values, timeouts and other exceptions give false.
        /// </summary>
        public bool escribirMove(String settingIpPinpad, string texto)
        {
            settings pp = new settings();
            capx = pp.Get("capX");
            if (capx.Equals("1"))
            {
                try
                {
                    string respMove;
                    respMove = "PRN@lsb " + texto + "\n";

                    string response = "";
                    Console.WriteLine(respMove);
                    try
                    {
                        if (!icm.Custom(settingIpPinpad, respMove, out response, out statusMessage))
                        {
                            response = string.Empty;
                        }
                        // true means only that no exception was raised; a false from Custom still
                        // returns true.
                        return true;
                    }
                    catch (TimeoutException te)
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
            }
            else
            { return false; }
        }

        /// <summary>
        /// CC4 sender behind Respuesta. It returns a three-character code, or "000" without sending
        /// anything when Q8 and Q9 are too short. A timeout or any exception inside the guarded
        /// block gives "030".
        /// </summary>
        private string sendCC4(String settingIpPinpad, string resp, String B5, String B6, int timeout)
        {
            string rpIgni = "! B600260 ";
            string rpIgni2 = "";
            // A non-empty B6 is rebuilt as "! B600260 " followed by everything after its first 10
            // characters, right-padded with '0' to 260. For example, a 30-character B6 yields its
            // last 20 characters plus 240 zeros. The rebuild runs outside the try, so a non-empty
            // B6 under 10 characters throws to the caller.
            if (!String.IsNullOrEmpty(B6))
            {
                rpIgni2 = B6.Substring(10, B6.Length - 10);
                rpIgni = rpIgni + rpIgni2.PadRight(260, '0');
                B6 = rpIgni;
            }

            // Q8 must be over 26 and Q9 over 238 characters, as a "CC100" read leaves them;
            // otherwise nothing is sent.
            if ((Q8.Length > 26) && (Q9.Length > 238))
            {
                try
                {

                    // resp "2" is sent as "1", and every other value passes unchanged, so "2" can
                    // never reach the resp "0" branch below.
                    if (resp.Equals("2"))
                        resp = "1";

                    string STX = comandoPinPad(2);
                    string ETX = comandoPinPad(3);
                    int lrc = 0;
                    string tramaFin = "006";
                    string respCC4 = "";
                    if ((B5.Length > 0) && (B6.Length > 0))
                    {
                        // This frame decides only the LRC, and that value is discarded; icm.CC4
                        // builds the same CC4 + resp + B5 + B6 request.
                        respCC4 = "CC4" + resp + B5 + B6 + ETX;
                    }
                    else
                    {
                        if ((B5.Length > 0) && (B6.Length == 0))
                        {
                            respCC4 = "CC4" + resp + B5 + ETX;
                        }
                        else
                        {
                            if ((B5.Length == 0) && (B6.Length > 0))
                            {
                                respCC4 = "CC4" + resp + B6 + ETX;
                            }
                            else
                            {
                                respCC4 = "CC4" + resp + ETX;
                            }
                        }

                    }
                    lrc = LRC(respCC4);
                    comandoPinPad(lrc);

                    try
                    {
                        // icm.CC4 receives B5, the rebuilt B6 and the caller's timeout.
                        if (!icm.CC4(settingIpPinpad, resp, out tramaFin, out statusMessage, B5, B6, timeout))
                        {
                            tramaFin = string.Empty;
                        }
                    }

                    catch (TimeoutException te)
                    {
                        return "030";
                    }

                    // The code mapping matches sendCE4. A "CC400" reply with input "7" returns the
                    // three characters after "CC400"; otherwise input 1, 2, 3, 5 or 8 gives "001"
                    // and every other input gives "000".
                    if (resp.Equals("0"))
                    {
                        if (tramaFin.IndexOf("CC4") != -1)
                        {
                            int ix = tramaFin.IndexOf("CC4");
                            if ((tramaFin.IndexOf("CC400") != -1) && (input.Equals("7")))
                            {
                                string hdrip = tramaFin.Substring(ix + 5, 3);
                                if (hdrip.Equals("001"))
                                {
                                    // For example, "CC400001" followed by 16 characters sets TC to
                                    // those 16. A reply that ends before them throws, and the
                                    // catch returns "030" without setting TC.
                                    TC = tramaFin.Substring(ix + 8, 16);
                                }
                                tramaFin = ""; //QUIERO SACAR LA INFORMACION DE LA MEMORIA 
                                return hdrip;
                            }

                            if ((input.Equals("1")) || (input.Equals("2")) || (input.Equals("3")) || (input.Equals("5")) || (input.Equals("8")))
                            {
                                return "001";
                            }
                            return "000";
                        }

                        if ((input.Equals("1")) || (input.Equals("2")) || (input.Equals("3")) || (input.Equals("5")) || (input.Equals("8")))
                        {
                            return "001";
                        }
                    }
                    if ((input.Equals("1")) || (input.Equals("2")) || (input.Equals("3")) || (input.Equals("5")) || (input.Equals("8")))
                    {
                        if (resp.Equals("0"))
                        {
                            return "001";
                        }
                    }
                    // Every resp other than "0" ends here with "000".
                    return "000";
                }
                catch
                {
                    return "030";
                }
            }
            else { return "000"; }
        }


        /// <summary>
        /// Finds the token tagged tok in a '!'-separated reply and returns it whole as tag, length,
        /// a space and value, or "" on any failure. For example, in "CC100! Q800012 ABCDEFGHIJKL"
        /// the search for " Q8" returns " Q800012 ABCDEFGHIJKL", since the segment is 21 characters
        /// and its length field says 12.
        /// </summary>
        public String getToken(string msg, string tok)
        {
            try
            {
                // Text before the first '!' is skipped, so the command header in the reply is
                // never taken for a tag.
                string[] ar = msg.Split(new char[] { '!' });
                for (int i = 1; i < ar.Length; i++)
                {
                    string tag = ar[i].Substring(0, 3);
                    string lgTag = ar[i].Substring(3, 5);
                    int i2 = Convert.ToInt32(lgTag);
                    // A segment shorter than 20 characters stops the whole search with "", so a
                    // short tag hides every tag after it. A length field that is not a number
                    // throws, and the catch returns "".
                    if (ar[i].Length >= 20)
                    {
                        string value;
                        // " CZ" always yields 29 value characters, whatever its length field says,
                        // and a shorter CZ segment throws and returns "".
                        if (tag.Equals(" CZ"))
                        {
                            value = ar[i].Substring(9, 29);
                        }
                        else
                        {
                            value = ar[i].Substring(9, i2);
                        }

                        if (tok == tag)
                        {
                            return tag + lgTag + " " + value;
                        }

                    }
                    else
                    {
                        return "";
                    }
                }
            }
            catch
            {
                return "";
            }
            return "";
        }

        /// <summary>
        /// Works on the static Q9 from the last read. It takes 43 characters at offset 75, reads
        /// their first three digits as a length n, then takes n characters after them and cuts at
        /// the first '=', 'D' or space. For example, "020" followed by "1234567890123456=251" gives
        /// "1234567890123456". An n above 40 or a short Q9 throws, and the result is "".
        /// </summary>
        public String getCardNumber(string respCE1)
        {
            try
            {
                string track_2 = "";
                string card_number = "";
                int byque = 0;
                int iny = 0;
                track_2 = Q9.Substring(75, 43);

                // The same three digits that start track_2 are parsed here, so
                // track_2.Substring(3, iny) skips them.
                iny = Convert.ToInt32(Q9.Substring(75, 3));
                track_2 = track_2.Substring(3, iny);
                if (track_2.IndexOfAny(new Char[] { '=', 'D', ' ' }) == -1)
                {
                    card_number = track_2;
                }
                else
                {
                    byque = track_2.IndexOfAny(new Char[] { '=', 'D', ' ' });
                    card_number = track_2.Substring(0, byque);
                }

                return card_number;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Only for input "7" or "5", taken from the static Q8. It returns 16 characters at offset
        /// 29 of B2 when B2 is longer than 150 characters, which are value characters 20 to 35
        /// after the 9-character header; a shorter B2 gives "21". Other input codes give a single
        /// space, and unexpected exceptions give "31".
        /// </summary>
        public String getArqc(string respCE1)
        {
            try
            {
                try
                {
                    if (((getinput(respCE1)).Equals("7")) || ((getinput(respCE1)).Equals("5")))
                    {
                        if (B2.Length > 150)
                        {
                            return B2.Substring(29, 16);
                        }
                        else
                        {
                            return "21";
                        }
                    }

                }
                catch (IndexOutOfRangeException ioe)
                {
                    return "";
                }
                return " ";
            }
            catch
            {
                return "31";
            }
        }

        /// <summary>
        /// Works like getArqc but only for input "7": it returns 10 characters at offset 19 of B2,
        /// which are value characters 10 to 19, or "21" when B2 is 150 characters or shorter.
        /// </summary>
        public String getTVR(string respCE1)
        {
            try
            {
                try
                {
                    if (((getinput(respCE1)).Equals("7")))
                    {
                        if (B2.Length > 150)
                        {
                            return B2.Substring(19, 10);
                        }
                        else
                        {
                            return "21";
                        }
                    }
                }
                catch (IndexOutOfRangeException ioe)
                {
                    return "";
                }
                return " ";

            }
            catch
            {
                return "31";
            }
        }

        /// <summary>
        /// Searches 110 characters of Q9, starting at offset 79, for '=', or 'D' when there is
        /// none, and returns the four characters after it. With neither present p goes from -1 to
        /// 0, and the first four characters of the window come back. A Q9 under 189 characters, or
        /// a separator in the last four places of the window, gives "28".
        /// </summary>
        public String getExpDate(string respCE1)
        {

            try
            {
                string trackee = "";
                trackee = Q9.Substring(79, 110);
                int p = trackee.IndexOf("=");
                if (p == -1)
                    p = trackee.IndexOf("D");

                // The pre-increment moves past the separator, so "=2512" yields "2512".
                return trackee.Substring(++p, 4);
            }
            catch
            {
                return "28";
            }
        }

        /// <summary>
        /// Returns 27 characters at offset 217 of Q9 when B2 and B3 are both set or EZ is set.
        /// Otherwise it returns 17 characters at offset 138 when Q9 holds '=' or 'D' at offset 93,
        /// and 27 at offset 217 in any other case. A Q9 too short for the chosen cut gives "27".
        /// </summary>
        public String getName(string respCE1)
        {
            try
            {

                try
                {

                    if ((B2.Length > 0 && B3.Length > 0) || (EZ.Length > 0))
                    {
                        return Q9.Substring(217, 27);
                    }
                    else
                    {
                        if (Q9.Substring(93, 1).Equals("=") || (Q9.Substring(93, 1).Equals("D")))
                        {
                            return Q9.Substring(138, 17);
                        }
                        else
                        {
                            return Q9.Substring(217, 27);
                        }
                    }
                }
                catch (IndexOutOfRangeException ioe)
                {
                    Console.WriteLine(ioe.Data);
                    return "";
                }
            }
            catch
            {
                return "27";
            }
        }

        /// <summary>
        /// For input "7" or "5" with B2 and B3 both set, it returns 14 characters at offset 57 of
        /// B3, and "" when either is empty. Other input codes give "26", and so does a B3 too short
        /// for the cut.
        /// </summary>
        public String getAID(string respCE1)
        {
            try
            {
                try
                {
                    if (((getinput(respCE1)).Equals("7")) || ((getinput(respCE1)).Equals("5")))
                    {
                        if (B2.Length > 0 && B3.Length > 0)
                        {
                            return B3.Substring(57, 14);
                        }
                        else
                        {
                            return "";
                        }
                    }
                }
                catch (IndexOutOfRangeException ioe)
                {
                    Console.WriteLine(ioe.Data);
                    return "";
                }
                return "26";
            }
            catch
            {
                return "26";
            }
        }

        /// <summary>
        /// These three getters take fixed slices of the value part of Q9, after its 9-character
        /// header. getAppLabel takes the first 16 characters, getPreNAME the next 16 and getTSI the
        /// next 4, and each returns "" when Q9 is shorter than its length check.
        /// </summary>
        public String getAppLabel()
        {
            if (Q9.Length >= 25)
            {
                return Q9.Substring(9, 16);
            }
            return "";
        }

        public String getPreNAME()
        {
            if (Q9.Length >= 41)
            {
                return Q9.Substring(25, 16);
            }
            return "";
        }

        public String getTSI()
        {
            if (Q9.Length >= 50)
            {
                return Q9.Substring(41, 4);
            }
            return "";
        }

        /// <summary>
        /// Returns characters 43 to 46 of the B3 token, or "" when the token is under 50
        /// characters.
        /// </summary>
        public String getAppVersion()
        {
            if (B3.Length >= 50)
            {
                return B3.Substring(43, 4);
            }
            return "";
        }

        /// <summary>
        /// Returns 8 characters at offset 13 of the CZ token, which are value characters 4 to 11,
        /// or "" when the token is under 22 characters.
        /// </summary>
        public String getFII()
        {
            if (CZ.Length >= 22)
            {
                return CZ.Substring(13, 8);
            }
            return "";
        }

        /// <summary>
        /// For input 1, 7 or 8 it returns 37 characters at offset 78 of Q9. Other codes give three
        /// spaces, and a Q9 too short for the cut gives "25".
        /// </summary>
        public String getTrackii(string respCE1)
        {
            try
            {
                if (((getinput(respCE1)).Equals("1")) || ((getinput(respCE1)).Equals("7")) || ((getinput(respCE1)).Equals("8")))
                {
                    return Q9.Substring(78, 37);
                }
                else
                {
                    return "   ";
                }
            }
            catch (ArgumentOutOfRangeException ioe)
            {
                return "25";
            }
        }

        /// <summary>
        /// When Q9 has '=' or 'D' at offset 93, it returns 28 characters from offset 137. Otherwise
        /// input 1 or 8 gives 28 characters from offset 139, and every other case 28 from offset
        /// 217. Any exception, including one from a short Q9, gives "26".
        /// </summary>
        public String getTracki(string respCE1)
        {
            try
            {
                if (Q9.Substring(93, 1).Equals("=") || (Q9.Substring(93, 1).Equals("D")))
                {
                    return Q9.Substring(137, 28);
                }
                else
                {
                    if (((getinput(respCE1)).Equals("1") || (getinput(respCE1).Equals("8"))))
                    {
                        if (Q9.Length > 0)
                        {
                            return Q9.Substring(139, 28);
                        }
                    }
                    return Q9.Substring(217, 28);
                }
            }
            catch
            {
                return "26";
            }
        }

        /// <summary>
        /// Maps the last three characters of the static Q8 to an input code: 071 and 072 give "5",
        /// 051 and 052 give "7", 901 and 902 give "1", 301 and 302 give "3", 801 and 802 give "8",
        /// 011 gives "2", and anything else gives "". The result depends only on Q8, so a Q8 of 26
        /// characters or fewer, as after the clearing at the start of a read, gives "". sendCE4,
        /// sendCC4, LeerTarjeta and the getters all branch on this code.
        /// </summary>
        public String getinput(string respCE1)
        {
            if (Q8.Length > 26)
            {
                try
                {
                    Console.WriteLine(Q8.Substring(Q8.Length));
                    if (Q8.Substring(Q8.Length - 3, 3).Equals("071"))
                    {
                        return "5"; //agregado este EMV - Compra
                    }
                    if (Q8.Substring(Q8.Length - 3, 3).Equals("072"))
                    {
                        return "5"; //agregado este EMV - Compra SIN CONTACTO
                    }
                    if (Q8.Substring(Q8.Length - 3, 3).Equals("052"))
                    {
                        return "7";
                    }
                    if (Q8.Substring(Q8.Length - 3, 3).Equals("051"))
                    {
                        return "7";
                    }
                    if (Q8.Substring(Q8.Length - 3, 3).Equals("902"))
                    {
                        return "1";
                    }
                    if (Q8.Substring(Q8.Length - 3, 3).Equals("901"))
                    {
                        return "1";
                    }
                    if (Q8.Substring(Q8.Length - 3, 3).Equals("302"))
                    {
                        return "3";
                    }
                    if (Q8.Substring(Q8.Length - 3, 3).Equals("301"))
                    {
                        return "3";
                    }
                    if (Q8.Substring(Q8.Length - 3, 3).Equals("802"))
                    {
                        return "8";
                    }
                    if (Q8.Substring(Q8.Length - 3, 3).Equals("801"))
                    {
                        return "8";
                    }
                    if (Q8.Substring(Q8.Length - 3, 3).Equals("011"))
                    {
                        return "2"; //agregado este EMV
                    }
                    if (Q8.Substring(Q8.Length - 3, 3).Equals("011"))
                    {
                        return "2"; //agregado este EMV
                    }
                    return "";
                }
                catch
                {
                    return "33";
                }
            }
            else { return ""; }
        }



        /// <summary>
        /// Returns three characters at offset 284 of the raw reply passed in when it is longer than
        /// 286 characters, otherwise three spaces, and "33" on any exception.
        /// </summary>
        public String getCVC(string respCE6)
        {
            try
            {
                if (respCE6.Length > 286)
                {
                    return respCE6.Substring(284, 3);
                }
                else
                {
                    return "   ";
                }
            }
            catch
            {
                return "33";
            }
        }

        /// <summary>
        /// Takes the C0 token of respCE6 without its leading space and returns the character seven
        /// places from its end, so a 20-character string gives index 13. A missing token makes
        /// Substring(1) throw, and a string under 7 characters throws ArgumentOutOfRangeException;
        /// both reach the outer catch and return "34".
        /// </summary>
        public String getFlagCVC(string respCE6)
        {
            try
            {
                string mas = "";
                mas = getToken(respCE6, " C0").Substring(1);

                int byquetal;
                try
                {
                    byquetal = mas.Length;
                    return mas.Substring(byquetal - 7, 1);
                }
                catch (IndexOutOfRangeException e)
                {
                    return "0";
                }
            }
            catch
            {
                return "34";
            }
        }

        /// <summary>
        /// Returns true when characters 49 and 50 of the B3 token in respCE1 are "03" and
        /// characters 51 and 52 are "02". A missing or too short token gives false.
        /// </summary>
        public bool getFE(string respCE1)
        {
            try
            {
                string tramaB3 = getToken(respCE1, " B3");
                if (tramaB3.Length > 0)
                {
                    if (tramaB3.Substring(49, 2).Equals("03") && tramaB3.Substring(51, 2).Equals("02"))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Runs the same test as getFE on the static B3 left by the last read.
        /// </summary>
        public bool getFECOM()
        {
            try
            {
                if (B3.Length > 0)
                {
                    if (B3.Substring(49, 2).Equals("03") && B3.Substring(51, 2).Equals("02"))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Returns the value sendCC4 stored, or "" when the latest Respuesta call did not set it.
        /// </summary>
        public String getTC()
        {
            return TC;

        }

        /// <summary>
        /// Turns an amount text into 12 digits without a decimal point. It counts the characters
        /// after the first '.', adds ".00" when there is no point and a single "0" when exactly one
        /// decimal follows, removes every '.', and left-pads the result with zeros to 12
        /// characters. For example, "12.5" becomes "12.50", then "1250", then "000000001250", and
        /// "7" becomes "000000000700".
        /// </summary>
        private string completar(string acomp)
        {
            string m = "";
            bool p = false;
            int g = 0;
            string o2 = "";
            for (int i1 = 0; i1 < acomp.Length; i1++)
            {
                string o = "" + acomp[i1];
                if (o.Equals("."))
                {
                    p = true;
                }
                if ((p) && (!o.Equals(".")))
                {
                    g++;
                }
            }
            // More than two decimals are kept, not rounded, so "1.234" gives "000000001234". A
            // point with nothing after it, as in "5.", gets no extra zeros and gives
            // "000000000005".
            if (!p)
            {
                acomp = acomp + ".00";
            }
            if (g == 1)
            {
                acomp = acomp + "0";
            }

            for (int i11 = 0; i11 < acomp.Length; i11++)
            {
                string o = "" + acomp[i11];
                if (!o.Equals("."))
                {
                    m = m + o;
                }
            }
            o2 = m;

            // Only shorter values are padded; a result of more than 12 digits is returned at full
            // length, not cut.
            if (m.Length < 12)
            {
                for (int i11 = m.Length; i11 < 12; i11++)
                {
                    o2 = "0" + o2;
                }
            }


            return o2;
        }

        //Funcion que calcula el LRC
        public int LRC(string pack)
        {
            // XOR of the character codes, so "AB" gives 0x41 ^ 0x42 = 3, and an empty string gives
            // 0. Convert.ToByte(char) throws OverflowException for any character above 255.
            int lrc = 0;
            string trama = pack;
            foreach (char byteBuffer in trama)
            {
                lrc = lrc ^ Convert.ToByte(byteBuffer);

            }
            return lrc;
        }

        /// <summary>
        /// Builds one voucher frame of "U0101" followed by numbered fields. Each field is a
        /// two-digit field number, a length and the text, and the frame ends with ETX before
        /// icm.Custom sends it. Which of 13 templates is used depends on auth_code, the input
        /// parameter (which hides the static field), leyendas, and whether propina and arqc are
        /// empty. Nothing is returned and every exception is swallowed, so the caller cannot tell
        /// whether the voucher printed.
        /// </summary>
        public void Impresion(String settingIpPinpad, String merleg1, String merleg2, String merleg3, String afil, String terex, String transaccion, String proname, String usuario, String card_number, String auth_code, String lote, String rrn, String recibo,
            String consumoe, String consumo, String propinae, String propina, String total, String plazos, String card_name, String terin, String trn_id, String msg_host, String arqc, String input, String msg, String leyendas)
        {
            string ETX = comandoPinPad(3);
            string STX = comandoPinPad(2);
            string lgmerleg1 = "", lgmerleg2 = "", lgmerleg3 = "", lgafil = "", lgterex = "", lgusuario = "", lgauth_code = "", lgpropina = "", lgtusuario = "", lgTerin = "", lglote = "", lgrrn = "", lgrecibo = "", lgconsumoe = "",
                lgconsumo = "", lgpropinae = "", lgtotal = "", lgcard_name = "", lgtipotrx = "", lgumsg = "", lgmsg = "", lgactrx = "", lgtrn_id = "", lgttotal = "";
            string RespVoucher = "";
            Dictionary<String, String> props;
            string respImp = STX + "U0101" + ETX + comandoPinPad(86);
            settings pp = new settings();
            string com = pp.Get("puertoCom");
            try
            {
                // A single timestamp serves fields 7 and 8. "dd-MM-yyyy" is 10 characters and
                // "HH:mm:ss" is 8, which matches the fixed headers "0710" and "0808".
                DateTime dNow = DateTime.Now;

                lgmerleg1 = "";
                lgmerleg2 = "";
                lgmerleg3 = "";
                lgafil = "";
                lgterex = "";
                lgusuario = "";
                lgauth_code = "";
                lgpropina = "";
                lgtusuario = "";
                lgTerin = "";
                lglote = "";
                lgrrn = "";
                lgrecibo = "";
                lgconsumoe = "";
                lgconsumo = "";
                lgpropinae = "";
                lgtotal = "";
                lgcard_name = "";
                lgtipotrx = "";

                // Length headers are two digits: "0" plus the length below 10, and the plain
                // length from 10 on, so 7 gives "07" and 23 gives "23". A field of 100 characters
                // or more would get a three-digit header.
                if (merleg1.Length >= 10)
                {
                    lgmerleg1 = "" + merleg1.Length;
                }
                else
                {
                    lgmerleg1 = "0" + merleg1.Length;
                }

                if (merleg2.Length >= 10)
                {
                    lgmerleg2 = "" + merleg2.Length;
                }
                else
                {
                    lgmerleg2 = "0" + merleg2.Length;
                }


                if (merleg3.Length >= 10)
                {
                    lgmerleg3 = "" + merleg3.Length;
                }
                else
                {
                    lgmerleg3 = "0" + merleg3.Length;
                }

                // afil gets 25 leading spaces, terex 20, and rrn and recibo 8 below. afil and
                // terex are therefore always long enough for a two-digit length, and lgafil and
                // lgterex skip the zero padding.
                afil = "                         " + afil;
                terex = "                    " + terex;

                lgafil = "" + afil.Length;
                lgterex = "" + terex.Length;
                if (usuario.Length >= 10)
                {
                    lgusuario = "" + usuario.Length;
                }
                else
                {
                    lgusuario = "0" + usuario.Length;
                }

                if (auth_code.Length >= 10)
                {
                    lgauth_code = "" + auth_code.Length;
                }
                else
                {
                    lgauth_code = "0" + auth_code.Length;
                }

                if (lote.Length >= 10)
                {
                    lglote = "" + lote.Length;
                }
                else
                {
                    lglote = "0" + lote.Length;
                }

                rrn = "        " + rrn;
                recibo = "        " + recibo;

                if (rrn.Length >= 10)
                {
                    lgrrn = "" + rrn.Length;
                }
                else
                {
                    lgrrn = "0" + rrn.Length;
                }
                if (recibo.Length >= 10)
                {
                    lgrecibo = "" + recibo.Length;
                }
                else
                {
                    lgrecibo = "0" + recibo.Length;
                }
                if (consumoe.Length >= 10)
                {
                    lgconsumoe = "" + consumoe.Length;
                }
                else
                {
                    lgconsumoe = "0" + consumoe.Length;
                }
                if (consumo.Length >= 10)
                {
                    lgconsumo = "" + consumo.Length;
                }
                else
                {
                    lgconsumo = "0" + consumo.Length;
                }

                if (propinae.Length >= 10)
                {
                    lgpropinae = "" + propinae.Length;
                }
                else
                {
                    lgpropinae = "0" + propinae.Length;
                }

                if (propina.Length >= 10)
                {
                    lgpropina = "" + propina.Length;
                }
                else
                {
                    lgpropina = "0" + propina.Length;
                }

                if (total.Length >= 10)
                {
                    lgtotal = "" + total.Length;
                }
                else
                {
                    lgtotal = "0" + total.Length;
                }

                if (card_name.Length >= 10)
                {
                    lgcard_name = "" + card_name.Length;
                }
                else
                {
                    lgcard_name = "0" + card_name.Length;
                }

                if (terin.Length >= 10)
                {
                    lgTerin = "" + terin.Length;
                }
                else
                {
                    lgTerin = "0" + terin.Length;
                }

                lgtipotrx = "";
                if (proname.Length >= 10)
                {
                    lgtipotrx = "" + proname.Length;
                }
                else
                {
                    lgtipotrx = "0" + proname.Length;
                }

                if (trn_id.Length >= 10)
                {
                    lgtrn_id = "" + trn_id.Length;
                }
                else
                {
                    lgtrn_id = "0" + trn_id.Length;
                }

                if (msg.Length >= 10)
                {
                    lgmsg = "" + msg.Length;
                }
                else
                {
                    lgmsg = "0" + msg.Length;
                }

                lgactrx = "";
                if (transaccion.Length >= 10)
                {
                    lgactrx = "" + transaccion.Length;
                }
                else
                {
                    lgactrx = "0" + transaccion.Length;
                }

                // An empty usuario makes field 12 a 7-space blank. A non-empty usuario puts the
                // label back in tusuario.
                if (usuario.Equals(""))
                {
                    lgtusuario = "07";
                    tusuario = "       ";
                }
                else
                { lgtusuario = "08"; tusuario = "USUARIO "; }

                // "TOTAL $" has 7 characters, so lgttotal is "07".
                lgttotal = "0" + ttotal.Length;

                Console.WriteLine("13" + lgusuario + usuario);
                // Only a non-empty auth_code with input 1, 3, 7 or 8 enters these templates, which
                // put '%' in field 15. Input "2" uses the block below with '#' instead. A
                // non-empty auth_code with any other input leaves RespVoucher empty, and Custom is
                // still called with it.
                if (auth_code.Length > 0)
                {
                    if ((input.Equals("1")) || (input.Equals("3")) || (input.Equals("7")) || (input.Equals("8")))
                    {
                        if (leyendas.Equals("1"))
                        {
                            // The four frames differ only in whether tip fields 23 to 26 and the
                            // ARQC field 43 carry data. A tip of exactly one character matches
                            // none of them, so RespVoucher stays empty.
                            if (propina.Length > 1 && arqc.Length > 0)
                            {
                                // Field 17 here declares a fixed length of 04 for card_number.
                                // Fields 23 to 26 carry consumoe, consumo, propinae and propina,
                                // fields 35 to 41 the comp legends, and field 43 the arqc with its
                                // own length.
                                RespVoucher =
                                   "U010101" + lgmerleg1 + merleg1 +
                                   "02" + lgmerleg2 + merleg2 +
                                   "03" + lgmerleg3 + merleg3 +
                                   "04" + lgafil + afil +
                                   "05" + lgterex + terex +
                                   "06" + lgmsg + msg +
                                   "07" + "10" + dNow.ToString("dd-MM-yyyy") + //Fecha
                                   "08" + "08" + dNow.ToString("HH:mm:ss") + //Hora
                                   "09" + lgactrx + transaccion +
                                   "10" + "08" + "APROBADA" +
                                   "11" + lgtipotrx + proname +
                                   "12" + lgtusuario + tusuario +
                                   "13" + lgusuario + usuario +
                                   "14" + ttar.Length + ttar +
                                   "1501" + "%" + "16" + tast.Length + tast +
                                   "17" + "0" + "4" + card_number +
                                   "18" + tauto.Length + tauto +
                                   "19" + lgauth_code + auth_code +
                                   "20" + lglote + lote +
                                   "21" + lgrrn + rrn +
                                   "22" + lgrecibo + recibo +
                                   "23" + lgconsumoe + consumoe +
                                   "24" + lgconsumo + consumo +
                                   "25" + lgpropinae + propinae +
                                   "26" + lgpropina + propina +
                                   "27" + lgttotal + ttotal +
                                   "28" + lgtotal + total +
                                   "29" + plazos.Length + plazos +
                                   "30" + linea.Length + linea +
                                   "31" + lgcard_name + card_name +
                                   "32" + lgTerin + terin +
                                   "33" + lglote + lote +
                                   "34" + lgtrn_id + trn_id +
                                   "3526" + comp1 +
                                   "3626" + comp2 +
                                   "3726" + comp3 +
                                   "3826" + comp4 +
                                   "3927" + comp5 +
                                   "4026" + comp6 +
                                   "4126" + comp7 +
                                   "42" + linea.Length + linea +
                                   "43" + arqc.Length + arqc + ETX;
                            }
                            if (propina.Length > 1 && arqc.Length == 0)
                            {

                                // Same layout, but field 17 writes "0" and then the length of
                                // card_number, and field 43 is a single space, written as "4301 ".
                                RespVoucher =
                                     "U010101" + lgmerleg1 + merleg1 +
                                     "02" + lgmerleg2 + merleg2 +
                                     "03" + lgmerleg3 + merleg3 +
                                     "04" + lgafil + afil +
                                     "05" + lgterex + terex +
                                     "06" + lgmsg + msg +
                                     "07" + "10" + dNow.ToString("dd-MM-yyyy") + //Fecha
                                     "08" + "08" + dNow.ToString("HH:mm:ss") + //Hora
                                     "09" + lgactrx + transaccion +
                                     "10" + "08" + "APROBADA" +
                                     "11" + lgtipotrx + proname +
                                     "12" + lgtusuario + tusuario +
                                     "13" + lgusuario + usuario +
                                     "14" + ttar.Length + ttar +
                                     "1501" + "%" + "16" + tast.Length + tast +
                                     "17" + "0" + card_number.Length + card_number +
                                     "18" + tauto.Length + tauto +
                                     "19" + lgauth_code + auth_code +
                                     "20" + lglote + lote +
                                     "21" + lgrrn + rrn +
                                     "22" + lgrecibo + recibo +
                                     "23" + lgconsumoe + consumoe +
                                     "24" + lgconsumo + consumo +
                                     "25" + lgpropinae + propinae +
                                     "26" + lgpropina + propina +
                                     "27" + lgttotal + ttotal +
                                     "28" + lgtotal + total +
                                     "29" + plazos.Length + plazos +
                                     "30" + linea.Length + linea +
                                     "31" + lgcard_name + card_name +
                                     "32" + lgTerin + terin +
                                     "33" + lglote + lote +
                                     "34" + lgtrn_id + trn_id +
                                     "3526" + comp1 +
                                     "3626" + comp2 +
                                     "3726" + comp3 +
                                     "3826" + comp4 +
                                     "3927" + comp5 +
                                     "4026" + comp6 +
                                     "4126" + comp7 +
                                     "42" + linea.Length + linea +
                                     "4301 " + ETX;
                            }
                            if (propina.Length == 0 && arqc.Length > 0)
                            {

                                // Without propina, fields 23 to 26 become single spaces ("2301
                                // 2401 2501 2601 ") and field 43 carries arqc.
                                RespVoucher =
                                    "U010101" + lgmerleg1 + merleg1 +
                                    "02" + lgmerleg2 + merleg2 +
                                    "03" + lgmerleg3 + merleg3 +
                                    "04" + lgafil + afil +
                                    "05" + lgterex + terex +
                                    "06" + lgmsg + msg +
                                    "07" + "10" + dNow.ToString("dd-MM-yyyy") + //Fecha
                                    "08" + "08" + dNow.ToString("HH:mm:ss") + //Hora
                                    "09" + lgactrx + transaccion +
                                    "10" + "08" + "APROBADA" +
                                    "11" + lgtipotrx + proname +
                                    "12" + lgtusuario + tusuario +
                                    "13" + lgusuario + usuario +
                                    "14" + ttar.Length + ttar +
                                    "1501" + "%" + "16" + tast.Length + tast +
                                    "17" + "0" + card_number.Length + card_number +
                                    "18" + tauto.Length + tauto +
                                    "19" + lgauth_code + auth_code +
                                    "20" + lglote + lote +
                                    "21" + lgrrn + rrn +
                                    "22" + lgrecibo + recibo +
                                    "2301 2401 2501 2601 27" + lgttotal + ttotal +
                                    "28" + lgtotal + total +
                                    "29" + plazos.Length + plazos +
                                    "30" + linea.Length + linea +
                                    "31" + lgcard_name + card_name +
                                    "32" + lgTerin + terin +
                                    "33" + lglote + lote +
                                    "34" + lgtrn_id + trn_id +
                                    "3526" + comp1 +
                                    "3626" + comp2 +
                                    "3726" + comp3 +
                                    "3826" + comp4 +
                                    "3927" + comp5 +
                                    "4026" + comp6 +
                                    "4126" + comp7 +
                                    "42" + linea.Length + linea +
                                    "43" + arqc.Length + arqc + ETX;
                            }

                            if (propina.Length == 0 && arqc.Length == 0)
                            {
                                // With neither propina nor arqc, fields 23 to 26 and field 43 are
                                // all single spaces.
                                RespVoucher =
                                  "U010101" + lgmerleg1 + merleg1 +
                                    "02" + lgmerleg2 + merleg2 +
                                    "03" + lgmerleg3 + merleg3 +
                                    "04" + lgafil + afil +
                                    "05" + lgterex + terex +
                                    "06" + lgmsg + msg +
                                    "07" + "10" + dNow.ToString("dd-MM-yyyy") + //Fecha
                                    "08" + "08" + dNow.ToString("HH:mm:ss") + //Hora
                                    "09" + lgactrx + transaccion +
                                    "10" + "08" + "APROBADA" +
                                    "11" + lgtipotrx + proname +
                                    "12" + lgtusuario + tusuario +
                                    "13" + lgusuario + usuario +
                                    "14" + ttar.Length + ttar +
                                    "1501" + "%" + "16" + tast.Length + tast +
                                    "17" + "0" + card_number.Length + card_number +
                                    "18" + tauto.Length + tauto +
                                    "19" + lgauth_code + auth_code +
                                    "20" + lglote + lote +
                                    "21" + lgrrn + rrn +
                                    "22" + lgrecibo + recibo +
                                    "2301 2401 2501 2601 27" + lgttotal + ttotal +
                                    "28" + lgtotal + total +
                                    "29" + plazos.Length + plazos +
                                    "30" + linea.Length + linea +
                                    "31" + lgcard_name + card_name +
                                    "32" + lgTerin + terin +
                                    "33" + lglote + lote +
                                    "34" + lgtrn_id + trn_id +
                                    "3526" + comp1 +
                                    "3626" + comp2 +
                                    "3726" + comp3 +
                                    "3826" + comp4 +
                                    "3927" + comp5 +
                                    "4026" + comp6 +
                                    "4126" + comp7 +
                                    "42" + linea.Length + linea +
                                    "4301 "
                                    + ETX;
                            }


                        }
                        else
                        {

                            string emptyc7, emptyc6, emptyc5, emptyc4, emptyc3, emptyc2, emptyc1;
                            emptyc7 = ""; emptyc6 = ""; emptyc5 = ""; emptyc4 = ""; emptyc3 = ""; emptyc2 = ""; emptyc1 = "";
                            // Blank local copies of the comp fields, so the static legend text stays
                            // in place for later vouchers.
                            string comp7 = emptyc7, comp6 = emptyc6, comp5 = emptyc5, comp4 = emptyc4, comp3 = emptyc3, comp2 = emptyc2, comp1 = emptyc1;
                            // In this block fields 36 to 42 are empty ("3600" to "4200"). When
                            // arqc is present, comp1 takes it and field 35 carries it with its
                            // length, and field 43 is empty.
                            if (propina.Length > 1 && arqc.Length > 0)
                            {
                                comp1 = arqc;
                                RespVoucher =
                                    "U010101" + lgmerleg1 + merleg1 +
                                    "02" + lgmerleg2 + merleg2 +
                                    "03" + lgmerleg3 + merleg3 +
                                    "04" + lgafil + afil +
                                    "05" + lgterex + terex +
                                    "06" + lgmsg + msg +
                                    "07" + "10" + dNow.ToString("dd-MM-yyyy") + //Fecha
                                    "08" + "08" + dNow.ToString("HH:mm:ss") + //Hora
                                    "09" + lgactrx + transaccion +
                                    "10" + "08" + "APROBADA" +
                                    "11" + lgtipotrx + proname +
                                    "12" + lgtusuario + tusuario +
                                    "13" + lgusuario + usuario +
                                    "14" + ttar.Length + ttar +
                                    "1501" + "%" + "16" + tast.Length + tast +
                                    "17" + "0" + "4" + card_number +
                                    "18" + tauto.Length + tauto +
                                    "19" + lgauth_code + auth_code +
                                    "20" + lglote + lote +
                                    "21" + lgrrn + rrn +
                                    "22" + lgrecibo + recibo +
                                    "23" + lgconsumoe + consumoe +
                                    "24" + lgconsumo + consumo +
                                    "25" + lgpropinae + propinae +
                                    "26" + lgpropina + propina +
                                    "27" + lgttotal + ttotal +
                                    "28" + lgtotal + total +
                                    "29" + plazos.Length + plazos +
                                    "30" + linea.Length + linea +
                                    "31" + lgcard_name + card_name +
                                    "32" + lgTerin + terin +
                                    "33" + lglote + lote +
                                    "34" + lgtrn_id + trn_id +
                                    "35" + arqc.Length + comp1 +
                                    "3600" + comp2 +
                                    "3700" + comp3 +
                                    "3800" + comp4 +
                                    "3900" + comp5 +
                                    "4000" + comp6 +
                                    "4100" + comp7 +
                                    "42004300" + ETX;
                            }
                            // With no arqc, field 35 is empty too and field 43 is a single space
                            // ("4301 ").
                            if (propina.Length > 1 && arqc.Length == 0)
                            {
                                RespVoucher =
                                    "U010101" + lgmerleg1 + merleg1 +
                                    "02" + lgmerleg2 + merleg2 +
                                    "03" + lgmerleg3 + merleg3 +
                                    "04" + lgafil + afil +
                                    "05" + lgterex + terex +
                                    "06" + lgmsg + msg +
                                    "07" + "10" + dNow.ToString("dd-MM-yyyy") + //Fecha
                                    "08" + "08" + dNow.ToString("HH:mm:ss") + //Hora
                                    "09" + lgactrx + transaccion +
                                    "10" + "08" + "APROBADA" +
                                    "11" + lgtipotrx + proname +
                                    "12" + lgtusuario + tusuario +
                                    "13" + lgusuario + usuario +
                                    "14" + ttar.Length + ttar +
                                    "1501" + "%" + "16" + tast.Length + tast +
                                    "17" + "0" + card_number.Length + card_number +
                                    "18" + tauto.Length + tauto +
                                    "19" + lgauth_code + auth_code +
                                    "20" + lglote + lote +
                                    "21" + lgrrn + rrn +
                                    "22" + lgrecibo + recibo +
                                    "23" + lgconsumoe + consumoe +
                                    "24" + lgconsumo + consumo +
                                    "25" + lgpropinae + propinae +
                                    "26" + lgpropina + propina +
                                    "27" + lgttotal + ttotal +
                                    "28" + lgtotal + total +
                                    "29" + plazos.Length + plazos +
                                    "30" + linea.Length + linea +
                                    "31" + lgcard_name + card_name +
                                    "32" + lgTerin + terin +
                                    "33" + lglote + lote +
                                    "34" + lgtrn_id + trn_id +
                                    "3500" + comp1 +
                                    "3600" + comp2 +
                                    "3700" + comp3 +
                                    "3800" + comp4 +
                                    "3900" + comp5 +
                                    "4000" + comp6 +
                                    "4100" + comp7 +
                                    "42004301 " + ETX;
                            }

                            if (propina.Length == 0 && arqc.Length > 0)
                            {
                                comp1 = arqc;
                                RespVoucher =
                                   "U010101" + lgmerleg1 + merleg1 +
                                     "02" + lgmerleg2 + merleg2 +
                                     "03" + lgmerleg3 + merleg3 +
                                     "04" + lgafil + afil +
                                     "05" + lgterex + terex +
                                     "06" + lgmsg + msg +
                                     "07" + "10" + dNow.ToString("dd-MM-yyyy") + //Fecha
                                     "08" + "08" + dNow.ToString("HH:mm:ss") + //Hora
                                     "09" + lgactrx + transaccion +
                                     "10" + "08" + "APROBADA" +
                                     "11" + lgtipotrx + proname +
                                     "12" + lgtusuario + tusuario +
                                     "13" + lgusuario + usuario +
                                     "14" + ttar.Length + ttar +
                                     "1501" + "%" + "16" + tast.Length + tast +
                                     "17" + "0" + card_number.Length + card_number +
                                     "18" + tauto.Length + tauto +
                                     "19" + lgauth_code + auth_code +
                                     "20" + lglote + lote +
                                     "21" + lgrrn + rrn +
                                     "22" + lgrecibo + recibo +
                                     "2301 2401 2501 2601 27" + lgttotal + ttotal +
                                     "28" + lgtotal + total +
                                     "29" + plazos.Length + plazos +
                                     "30" + linea.Length + linea +
                                     "31" + lgcard_name + card_name +
                                     "32" + lgTerin + terin +
                                     "33" + lglote + lote +
                                     "34" + lgtrn_id + trn_id +
                                     "35" + arqc.Length + comp1 +
                                     "3600" + comp2 +
                                     "3700" + comp3 +
                                     "3800" + comp4 +
                                     "3900" + comp5 +
                                     "4000" + comp6 +
                                     "4100" + comp7 +
                                     "42004300" + ETX;
                            }

                            if (propina.Length == 0 && arqc.Length == 0)
                            {

                                RespVoucher =
                                      "U010101" + lgmerleg1 + merleg1 +
                                     "02" + lgmerleg2 + merleg2 +
                                     "03" + lgmerleg3 + merleg3 +
                                     "04" + lgafil + afil +
                                     "05" + lgterex + terex +
                                     "06" + lgmsg + msg +
                                     "07" + "10" + dNow.ToString("dd-MM-yyyy") + //Fecha
                                     "08" + "08" + dNow.ToString("HH:mm:ss") + //Hora
                                     "09" + lgactrx + transaccion +
                                     "10" + "08" + "APROBADA" +
                                     "11" + lgtipotrx + proname +
                                     "12" + lgtusuario + tusuario +
                                     "13" + lgusuario + usuario +
                                     "14" + ttar.Length + ttar +
                                     "1501" + "%" + "16" + tast.Length + tast +
                                     "17" + "0" + card_number.Length + card_number +
                                     "18" + tauto.Length + tauto +
                                     "19" + lgauth_code + auth_code +
                                     "20" + lglote + lote +
                                     "21" + lgrrn + rrn +
                                     "22" + lgrecibo + recibo +
                                     "2301 2401 2501 2601 27" + lgttotal + ttotal +
                                     "28" + lgtotal + total +
                                     "29" + plazos.Length + plazos +
                                     "30" + linea.Length + linea +
                                     "31" + lgcard_name + card_name +
                                     "32" + lgTerin + terin +
                                     "33" + lglote + lote +
                                     "34" + lgtrn_id + trn_id +
                                     "3500" + comp1 +
                                     "3600" + comp2 +
                                     "3700" + comp3 +
                                     "3800" + comp4 +
                                     "3900" + comp5 +
                                     "4000" + comp6 +
                                     "4100" + comp7 +
                                     "42004301 "
                                     + ETX;
                            }
                        }

                    }
                }
                // The same four templates as the leyendas "1" block, but with '#' in field 15. The
                // legend text in fields 35 to 41 is always printed here, whatever leyendas holds.
                if ((auth_code.Length > 0) && (input.Equals("2")))
                {
                    if (propina.Length > 1 && arqc.Length > 0)
                    {
                        RespVoucher =
                               "U010101" + lgmerleg1 + merleg1 +
                                "02" + lgmerleg2 + merleg2 +
                                "03" + lgmerleg3 + merleg3 +
                                "04" + lgafil + afil +
                                "05" + lgterex + terex +
                                "06" + lgmsg + msg +
                                "07" + "10" + dNow.ToString("dd-MM-yyyy") + //Fecha
                                "08" + "08" + dNow.ToString("HH:mm:ss") + //Hora
                                "09" + lgactrx + transaccion +
                                "10" + "08" + "APROBADA" +
                                "11" + lgtipotrx + proname +
                                "12" + lgtusuario + tusuario +
                                "13" + lgusuario + usuario +
                                "14" + ttar.Length + ttar +
                                "1501" + "#" + "16" + tast.Length + tast +
                                "17" + "0" + card_number.Length + card_number +
                                "18" + tauto.Length + tauto +
                                "19" + lgauth_code + auth_code +
                                "20" + lglote + lote +
                                "21" + lgrrn + rrn +
                                "22" + lgrecibo + recibo +
                                "23" + lgconsumoe + consumoe +
                                "24" + lgconsumo + consumo +
                                "25" + lgpropinae + propinae +
                                "26" + lgpropina + propina +
                                "27" + lgttotal + ttotal +
                                "28" + lgtotal + total +
                                "29" + plazos.Length + plazos +
                                "30" + linea.Length + linea +
                                "31" + lgcard_name + card_name +
                                "32" + lgTerin + terin +
                                "33" + lglote + lote +
                                "34" + lgtrn_id + trn_id +
                                "3526" + comp1 +
                                "3626" + comp2 +
                                "3726" + comp3 +
                                "3826" + comp4 +
                                "3927" + comp5 +
                                "4026" + comp6 +
                                "4126" + comp7 +
                                "42" + linea.Length + linea +
                                "43" + arqc.Length + arqc + ETX;
                    }
                    if (propina.Length > 1 && arqc.Length == 0)
                    {
                        RespVoucher =
                            "U010101" + lgmerleg1 + merleg1 +
                                "02" + lgmerleg2 + merleg2 +
                                "03" + lgmerleg3 + merleg3 +
                                "04" + lgafil + afil +
                                "05" + lgterex + terex +
                                "06" + lgmsg + msg +
                                "07" + "10" + dNow.ToString("dd-MM-yyyy") + //Fecha
                                "08" + "08" + dNow.ToString("HH:mm:ss") + //Hora
                                "09" + lgactrx + transaccion +
                                "10" + "08" + "APROBADA" +
                                "11" + lgtipotrx + proname +
                                "12" + lgtusuario + tusuario +
                                "13" + lgusuario + usuario +
                                "14" + ttar.Length + ttar +
                                "1501" + "#" + "16" + tast.Length + tast +
                                "17" + "0" + card_number.Length + card_number +
                                "18" + tauto.Length + tauto +
                                "19" + lgauth_code + auth_code +
                                "20" + lglote + lote +
                                "21" + lgrrn + rrn +
                                "22" + lgrecibo + recibo +
                                "23" + lgconsumoe + consumoe +
                                "24" + lgconsumo + consumo +
                                "25" + lgpropinae + propinae +
                                "26" + lgpropina + propina +
                                "27" + lgttotal + ttotal +
                                "28" + lgtotal + total +
                                "29" + plazos.Length + plazos +
                                "30" + linea.Length + linea +
                                "31" + lgcard_name + card_name +
                                "32" + lgTerin + terin +
                                "33" + lglote + lote +
                                "34" + lgtrn_id + trn_id +
                                "3526" + comp1 +
                                "3626" + comp2 +
                                "3726" + comp3 +
                                "3826" + comp4 +
                                "3927" + comp5 +
                                "4026" + comp6 +
                                "4126" + comp7 +
                                "42" + linea.Length + linea +
                                "4301 " + ETX;
                    }

                    if (propina.Length == 0 && arqc.Length > 0)
                    {

                        RespVoucher =
                            "U010101" + lgmerleg1 + merleg1 +
                                "02" + lgmerleg2 + merleg2 +
                                "03" + lgmerleg3 + merleg3 +
                                "04" + lgafil + afil +
                                "05" + lgterex + terex +
                                "06" + lgmsg + msg +
                                "07" + "10" + dNow.ToString("dd-MM-yyyy") + //Fecha
                                "08" + "08" + dNow.ToString("HH:mm:ss") + //Hora
                                "09" + lgactrx + transaccion +
                                "10" + "08" + "APROBADA" +
                                "11" + lgtipotrx + proname +
                                "12" + lgtusuario + tusuario +
                                "13" + lgusuario + usuario +
                                "14" + ttar.Length + ttar +
                                "1501" + "#" + "16" + tast.Length + tast +
                                "17" + "0" + card_number.Length + card_number +
                                "18" + tauto.Length + tauto +
                                "19" + lgauth_code + auth_code +
                                "20" + lglote + lote +
                                "21" + lgrrn + rrn +
                                "22" + lgrecibo + recibo +
                                "2301 2401 2501 2601 27" + lgttotal + ttotal +
                                "28" + lgtotal + total +
                                "29" + plazos.Length + plazos +
                                "30" + linea.Length + linea +
                                "31" + lgcard_name + card_name +
                                "32" + lgTerin + terin +
                                "33" + lglote + lote +
                                "34" + lgtrn_id + trn_id +
                                "3526" + comp1 +
                                "3626" + comp2 +
                                "3726" + comp3 +
                                "3826" + comp4 +
                                "3927" + comp5 +
                                "4026" + comp6 +
                                "4126" + comp7 +
                                "42" + linea.Length + linea +
                                "43" + arqc.Length + arqc + ETX;
                    }

                    if (propina.Length == 0 && arqc.Length == 0)
                    {

                        RespVoucher =
                            "U010101" + lgmerleg1 + merleg1 +
                                "02" + lgmerleg2 + merleg2 +
                                "03" + lgmerleg3 + merleg3 +
                                "04" + lgafil + afil +
                                "05" + lgterex + terex +
                                "06" + lgmsg + msg +
                                "07" + "10" + dNow.ToString("dd-MM-yyyy") + //Fecha
                                "08" + "08" + dNow.ToString("HH:mm:ss") + //Hora
                                "09" + lgactrx + transaccion +
                                "10" + "08" + "APROBADA" +
                                "11" + lgtipotrx + proname +
                                "12" + lgtusuario + tusuario +
                                "13" + lgusuario + usuario +
                                "14" + ttar.Length + ttar +
                                "1501" + "#" + "16" + tast.Length + tast +
                                "17" + "0" + card_number.Length + card_number +
                                "18" + tauto.Length + tauto +
                                "19" + lgauth_code + auth_code +
                                "20" + lglote + lote +
                                "21" + lgrrn + rrn +
                                "22" + lgrecibo + recibo +
                                "2301 2401 2501 2601 27" + lgttotal + ttotal +
                                "28" + lgtotal + total +
                                "29" + plazos.Length + plazos +
                                "30" + linea.Length + linea +
                                "31" + lgcard_name + card_name +
                                "32" + lgTerin + terin +
                                "33" + lglote + lote +
                                "34" + lgtrn_id + trn_id +
                                "3526" + comp1 +
                                "3626" + comp2 +
                                "3726" + comp3 +
                                "3826" + comp4 +
                                "3927" + comp5 +
                                "4026" + comp6 +
                                "4126" + comp7 +
                                "42" + linea.Length + linea +
                                "4301 " + ETX;
                    }


                }
                // With no auth_code the voucher keeps header fields 1 to 8, puts msg in field 14
                // and writes every other field up to 43 as a single space. lgumsg follows the same
                // rule as lgmsg, so both carry the length of msg.
                if (auth_code.Length == 0)
                {
                    lgumsg = "";
                    if (msg.Length >= 10)
                    {
                        lgumsg = "" + msg.Length;
                    }
                    else
                    {
                        lgumsg = "0" + msg.Length;
                    }

                    RespVoucher =
                        "U010101" + lgmerleg1 + merleg1 +
                        "02" + lgmerleg2 + merleg2 +
                        "03" + lgmerleg3 + merleg3 +
                        "04" + lgafil + afil +
                        "05" + lgterex + terex +
                        "06" + lgmsg + msg +
                        "07" + "10" + dNow.ToString("dd-MM-yyyy") + //Fecha
                        "08" + "08" + dNow.ToString("HH:mm:ss") + //Hora
                        "0901 1001 1101 1201 1301 14" + lgumsg + msg +
                        "1501 1601 1701 1801 1901 2001 2101 2201 2301 2401 2501 2601 2701 2801 2901 3001 3101 3201 3301 3401 3501 3601 3701 3801 3901 4001 4101 4201 4301 " + ETX;
                }


                // The reply and the success flag of Custom are not passed back, and an exception
                // from the send is caught here, so printing always looks the same to the caller.
                string response = "";
                try
                {
                    if (!icm.Custom(settingIpPinpad, RespVoucher, out response, out statusMessage))
                    {
                        response = string.Empty;
                    }
                }
                catch (Exception e)
                {
                    e.ToString();
                }

            }
            catch
            {
            }

        }

        /// <summary>
        /// Reads the product version from the file of the executing assembly through
        /// FileVersionInfo.
        /// </summary>
        public static String version()
        {
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
        }
        public void setIngenico(String pinpad)
        {
        }
    }

}
