/*
 * Drives a serial-attached card pinpad with framed ASCII messages: STX, a command such as CA1,
 * CC1, CC4 or U0101 with its payload, ETX, then a one-byte XOR checksum of everything after STX,
 * with single bytes 5 and 6 used for the handshake and acknowledgements. A sale runs LeerTarjeta
 * into sendCC1, which stores tagged reply fields (Q8, Q9, B2, B3, B4, ES, EY, EZ, CZ) and the
 * entry mode in static fields; the get methods then slice fixed offsets from those stored fields,
 * and Respuesta sends CC4 or CE4 according to the capX setting and closes the port. The port is
 * also a static field, which most command methods replace through isOpenPort using the port name
 * read from settings, while Actualizacion writes to the port a successful Inicializacion leaves
 * open. Outcomes are returned as short status strings such as 40, 50 or 97 instead of exceptions.
 * Impresion builds a numbered-field receipt frame, and updatePinpad streams a file in packets of
 * up to 1024 bytes on a port of its own.
 */
using PinpadCommonData;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Pinpad
{
    /// <summary>
    /// Registered for COM under the GUID and ProgId below, with an auto-dual class interface and an
    /// event source interface; COM clients bind to these identifiers, so changing them breaks
    /// existing registrations, and every public method here is callable from COM.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [Guid("33594D2E-9CAB-4924-AE13-A676A1A8188A")]
    [ComSourceInterfaces(typeof(ComPinpadDllEvents))]
    [ProgId("calsarel.PinpadDll")]
    [ComDefaultInterface(typeof(ComPinpadDll))]
    public class Pinpad : ComPinpadDll,IPinpad
    {
        /// <summary>
        /// Last non-acknowledgement text received during updatePinpad; DataReceivedHandler fills it
        /// on the port's event thread and updatePinpad spins until it is non-empty.
        /// </summary>
        private String _buff = String.Empty;
        /// <summary>
        /// Shared by every instance and every call: most command methods replace it with a freshly
        /// opened port, and ClosePort, the getters' callers and Respuesta all act on whatever it
        /// currently holds.
        /// </summary>
        public static SerialPort sp = new SerialPort();
        /// <summary>
        /// Copy of the capX setting from the last method that loaded settings; Inicializacion and
        /// escribirMove run only when it is "1", and Respuesta chooses CE4 when it is "0" and CC4
        /// otherwise.
        /// </summary>
        public static string capx = "";
        /// <summary>
        /// Entry-mode code computed by getinput when a card read succeeds; sendCC4 and sendCE4 use
        /// it to decide how to read the reply and which status to return.
        /// </summary>
        public static string input = "";
        /// <summary>
        /// Q8 through CZ hold fields taken from the last card-read reply with getToken, each stored
        /// whole as a three-character tag, a five-digit length, a space and the data, so the
        /// offsets used by the getters count from the tag and offset 9 is the first data character.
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
        /// Sixteen characters copied from a CC4 reply whose status is "001" for entry mode 7;
        /// Respuesta clears it before each CC4 exchange and getTC returns it.
        /// </summary>
        protected static string TC = "";
        protected static string trans = "";
        protected static string CZ = "";
        /// <summary>
        /// Fixed legend lines printed in receipt fields 35 to 41; Impresion hard-codes their
        /// lengths as 26 for six of them and 27 for comp5, so editing the text requires changing
        /// those lengths too.
        /// </summary>
        private static String comp1 = "CUBRIRE INCODICIONALMENTE ";
        private static String comp2 = "EL TOTAL DE ESTE PAGARE A ";
        private static String comp3 = "LA ORDEN DEL EMISOR SEGUN ";
        private static String comp4 = "CONTRATO DE DONDE DERIVA  ";
        private static String comp5 = "ESTA TARJETA Y DICHO PAGARE";
        private static String comp6 = "NEGOCIABLE UNICAMENTE CON ";
        private static String comp7 = "INSTITUCIONES BANCARIAS   ";
        /// <summary>
        /// Receipt text blocks whose lengths Impresion sends through .Length without zero padding,
        /// so they must stay between 10 and 99 characters to keep the two-digit length fields;
        /// ttotal is the exception and gets a "0" prefix.
        /// </summary>
        private static String ttotal = "TOTAL $";
        /// <summary>
        /// Rewritten by every Impresion call to either "USUARIO " or seven spaces, so its value
        /// depends on the last receipt printed.
        /// </summary>
        private static String tusuario = "USUARIO ";
        private static String tauto = "             ";
        private static String ttar = "                ";
        private static String tast = "************";
        private static String linea = "_________________________";
        /// <summary>
        /// Layout selector for the CC1 frame; sendCC1 compares it to exactly "IG" and "VF", and any
        /// other value, including the initial empty string, keeps the default layout.
        /// </summary>
        private string ingenico = "";

        #region Metodos com Expose

        /// <summary>
        /// Four characters at offset 43 of the stored B3 token; B3 under 50 characters gives an
        /// empty string.
        /// </summary>
        public string getAppVersion()
        {
            if (B3.Length >= 50)
                return B3.Substring(43, 4);
            return "";
        }
        /// <summary>
        /// Four characters at offset 41 of the Q9 token stored by the last card read.
        /// </summary>
        public string getTSI()
        {
            if (Q9.Length >= 25)
                return Q9.Substring(41, 4);
            return "";
        }
        /// <summary>
        /// Entry mode 7 gives ten characters from the stored B2 token, or 21 when B2 is too short;
        /// other modes give a single space and failures in the outer handler give 31.
        /// </summary>
        public string getTVR(string respCE1)
        {

            try
            {
                try
                {
                    // getinput works only from the stored Q8, so the argument does not influence
                    // which branch runs; the result reflects the last card read.
                    if (this.getinput(respCE1).Equals("7"))//contactless
                    {

                        // Ten characters at offset 19 of B2, which needs more than 150 characters
                        // to be read.
                        if (B2.Length > 150)
                            return B2.Substring(19, 10);
                        else
                            return "21";
                    }
                }
                catch (IndexOutOfRangeException)
                {
                    // Substring raises ArgumentOutOfRangeException rather than this type, so a
                    // Substring failure falls to the outer catch and returns 31.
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
        /// Finishes the transaction started by LeerTarjeta by sending the decision in resp, plus
        /// the optional B5 and B6 blocks, and closes the shared port on both branches. The status
        /// returned is the three-character code from sendCE4 or sendCC4.
        /// </summary>
        public string Respuesta(string settingIpPinpad, string resp, string B5, string B6, int ReceiveTimeout = 90000)
        {
            string buf = "";

            // capx still holds the value loaded by the last settings read, normally in
            // LeerTarjeta; "0" selects CE4, and any other value, including an empty one, selects
            // CC4.
            if (capx.Equals("0") == true)
            {

                buf = "";
                buf = sendCE4(sp, resp, B5, B6, 3500);
                System.Threading.Thread.Sleep(1000);
                this.ClosePort();
                sp.Dispose();
                System.Console.WriteLine(" respuesta " + buf);
                return buf;
            }

            string tooken = "";

            // Clearing TC before CC4 means a rejected or non-contactless reply leaves getTC empty
            // instead of returning the previous transaction's value.
            TC = "";
            tooken = sendCC4(sp, resp, B5, B6, 3500);
            System.Threading.Thread.Sleep(1000);
            this.ClosePort();
            sp.Dispose();
            System.Console.WriteLine(" respuesta " + tooken);
            return tooken;
        }
        /// <summary>
        /// Rebuilds a '!'-separated block of card fields from the CC1 reply in respCE1, includes
        /// each field only when its stored copy is long enough, and then clears most stored fields.
        /// Any exception closes the shared port and returns an empty string.
        /// </summary>
        public string gettramax(string respCE1)
        {
            

            try
            {
                string buff1 = "";
                string buff2 = "";
                string buff3 = "";
                string buff4 = "";
                string buff5 = "";
                string buff7 = "";
                string buff8 = "";

                // The length test uses the stored copy but the text comes from respCE1 again, so
                // the caller must pass the same reply that filled the stored fields; a tag missing
                // from respCE1 still adds a bare "!".
                if (B2.Length > 150)
                {

                    buff1 = "!" + this.getToken(respCE1, " B2");

                }
                if (B3.Length > 80)
                {

                    buff2 = "!" + this.getToken(respCE1, " B3");
                }

                if (B4.Length > 20)
                {
                    buff3 = "!" + this.getToken(respCE1, " B4");
                }

                if (ES.Length > 60)
                {
                    buff4 = "!" + this.getToken(respCE1, " ES");
                }
                if (EZ.Length > 0)
                {
                    buff5 = "!" + this.getToken(respCE1, " EZ");
                }
                if (CZ.Length > 0)
                {
                    buff8 = "!" + this.getToken(respCE1, " CZ");
                }
                if (EY.Length > 170)
                {

                    buff7 = "!" + this.getToken(respCE1, " EY");
                }
                
                // Order on the wire is B2, B3, B4, ES, EY, EZ, CZ; for example, only B2 and EZ
                // qualifying gives "!" + B2 token + "!" + EZ token.
                string buffreal = buff1 + buff2 + buff3 + buff4 + buff7 + buff5 +buff8;


                // B2, B4, ES, EY and EZ are emptied so a second call omits them, while B3, CZ, Q8
                // and Q9 remain and the getters that read them, such as getAID, getFECOM and
                // getCardNumber, keep working afterwards.
                B2 = "";
                B4 = "";
                ES = "";
                EY = "";
                EZ = "";

                buff1 = "";
                buff2 = "";
                buff3 = "";
                buff4 = "";

                buff7 = "";
                buff5 = "";
                buff8 = "";

                return buffreal;



            }
            catch
            {

                // A failure here leaves the shared port closed, so a later Respuesta writes to a
                // closed port and ends in its own error code.
                this.ClosePort();
                sp.Dispose();
                return "";
            }


        }
        #region
        /// <summary>
        /// Reads a card for the given amounts: opens the shared port from settings, sends the CC1
        /// exchange and returns its result, or 40 when the port cannot be opened. The capX value
        /// loaded here later steers Respuesta.
        /// </summary>
        public string LeerTarjeta(string settingIpPinpad, string monto, string cash, string Currency, string transaccion)
        {


            Dictionary<string, string> propiedades = new Dictionary<string, string>();
            string puerto = "";
            settings settings = new settings();
            // Port name and capX are re-read on every call; capx stays in the static field for
            // Respuesta.
            puerto = settings.Get("puertoCom");
            capx = settings.Get("capX");

            String resp = "";

            // isOpenPort returns null on any failure, which is reported as 40 without touching the
            // port.
            sp = isOpenPort(puerto, "19200", "Parity.None", "8", "StopBits.One");

            if (sp != null)
            {
                // completar turns each amount into a 12-digit string without a decimal point
                // before it enters the CC1 frame; Currency and transaccion go in unchanged.
                resp = sendCC1(sp, completar(monto), completar(cash), Currency, 3000, 4000, transaccion);
            }
            else
            {
                System.Console.WriteLine(resp + "resp vacio");

                resp = "";


                return "40";
            }

            // Replies longer than 200 characters carry card data; shorter ones are status codes
            // from sendCC1 such as 40, 97 or the two characters after CC1, and every branch
            // returns the sendCC1 result unchanged.
            if (resp.Length > 200)
            {

                string buffreal1 = "";
                string buffreal2 = "";
                string buffreal3 = "";

                if (Q8.Length > 0)
                {
                    buffreal1 = "!" + Q8;
                }
                if (Q9.Length > 0)
                {

                    buffreal2 = "!" + Q9;
                }
                if (this.getinput(resp).Equals("7") || this.getinput(resp).Equals("5"))//contactless
                {
                    if (B2.Length > 0)
                    {

                        buffreal3 = "!" + B2;
                    }
                    if (B3.Length > 0)
                    {

                        buffreal3 = "!" + B3;
                    }
                    if (B4.Length > 0)
                    {
                        buffreal3 = "!" + B4;
                    }
                }
                return resp;
            }
            else
            {
                System.Console.WriteLine(resp + "resp");
                if (resp.Equals("15"))
                {

                    return resp;
                }
                else if (resp.Equals("10"))
                {
                    return "10";
                }

                return resp;
            }


        }
        /// <summary>
        /// Loads a key=value text file next to the application. Application.StartupPath is used
        /// when that directory exists, otherwise the directory of the assembly CodeBase, whose
        /// "file:\" prefix is stripped before the path is opened.
        /// </summary>
        private Dictionary<string, string> GetProperties(string pathc)
        {
            string content = "";
            string A2 = Application.StartupPath;

            if (!Directory.Exists(A2))
            {
                A2 = Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase);
            }

            A2 = A2 + "\\" + pathc;
            A2 = A2.Replace("file:\\", "");

            try
            {
                using (StreamReader sr = new StreamReader(A2))
                {
                    content = sr.ReadToEnd();
                    // Carriage returns are removed so that Windows line endings split cleanly on
                    // '\n' below.
                    content = content.Replace("\r", "");
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // Only UnauthorizedAccessException is caught, leaving content empty; a missing
                // file raises its exception out of the method.
                Console.WriteLine(ex.StackTrace);
            }

            Dictionary<string, string> properties = new Dictionary<string, string>();
            string[] lines = content.Split("\n".ToCharArray());
            foreach (string line in lines)
            {
                // Splitting on every '=' keeps only the text before a second '=' in a value; each
                // line needs at least one '=' for s[1] to exist, and a repeated key makes Add
                // throw.
                string[] s = line.Split("=".ToCharArray());

                properties.Add(s[0], s[1]);
            }
            return properties;
        }
        #endregion

        /// <summary>
        /// When the shared port is open, sends a single byte 6, closes and disposes it and returns
        /// true; a port that is not open is left alone and false is returned. Callers still call
        /// Dispose themselves afterwards.
        /// </summary>
        public bool ClosePort()
        {
            if (sp.IsOpen)
            {
                Console.WriteLine("Cerrando Puerto");
                sp.Write(this.comandoPinPad(6));
                sp.Close();
                sp.Dispose();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Turns one byte value into a one-character string used to build frames; only 0 to 127
        /// come back as the character with that code, because ASCIIEncoding does not decode bytes
        /// above 127 to themselves.
        /// </summary>
        public string comandoPinPad(int pin)
        {
            byte[] buff = new byte[1];
            buff[0] = (byte)pin;
            ASCIIEncoding ascii = new ASCIIEncoding();
            return ascii.GetString(buff);
        }
        /// <summary>
        /// Runs only when the capX setting is "1"; otherwise returns 50 without opening the port.
        /// On success the shared port is left open, and Actualizacion relies on that because it
        /// writes to sp without opening it.
        /// </summary>
        public string Inicializacion(string settingIpPinpad)
        {
            String STX = this.comandoPinPad(2);
            string ETX = this.comandoPinPad(3);
            String resp = "";

            string puerto = "";

            settings settings = new settings();
            puerto = settings.Get("puertoCom");
            capx = settings.Get("capX");

            if (capx.Equals("1"))
            {
                try
                {
                    sp = this.isOpenPort(puerto, "19200", "Parity.None", "8", "StopBits.One");


                    // Handshake: up to three rounds of writing byte 5 and reading one byte; 6 ends
                    // it, STX is answered with 6 and also ends it. ReadByte blocks up to
                    // ReadTimeout, and its timeout escapes to the outer catch, which returns 20.
                    int oc = 0;
                    for (oc = 1; oc <= 3; oc++)
                    {
                        sp.Write(this.comandoPinPad(5));
                        System.Threading.Thread.Sleep(300);
                        int i = sp.ReadByte();
                        if (i == 6)
                            break;
                        else if (this.comandoPinPad(i) == STX)
                        {
                            sp.Write(this.comandoPinPad(6));
                            System.Threading.Thread.Sleep(500);
                            break;
                        }

                    }

                    // The loop counter rather than a success flag decides the outcome; any count
                    // of 3 or more returns 40, which the existing comment ties to no answer before
                    // the frame.
                    if (oc >= 3) //mayor a 3
                    {
                        return "40"; //Equipo sin Respuesta antes de enviar la trama
                    }

                    // The trailing "0" occupies the checksum position and equals LRC("CA1" + ETX):
                    // 0x43 ^ 0x41 = 0x02, ^ 0x31 = 0x33, ^ 0x03 = 0x30, the character '0'.
                    string sendbuff = STX + "CA1" + ETX + "0";
                    resp = "";

                    System.Console.WriteLine(sendbuff);
                    try
                    {
                        System.Threading.Thread.Sleep(2000);
                        sp.Write(STX + "CA1" + ETX + "0");
                        System.Threading.Thread.Sleep(2000);

                        // ReadTo returns the text before the ETX and consumes the ETX; the
                        // checksum byte that follows stays in the input buffer.
                        resp = sp.ReadTo(this.comandoPinPad(3));
                        sp.Write(this.comandoPinPad(6));
                        System.Console.WriteLine(resp);
                        
                    }
                    catch (TimeoutException)
                    {
                        return "50"; //Equipo sin Respuesta luego de enviar la trama
                    }

                    // Replies under 10 characters are treated the same as no reply at all.
                    if (resp.Length < 10)
                    {

                        return "50";//Equipo sin Respuesta luego de enviar la trama
                    }



                    string h1 = "";
                    string h2 = "";
                    // getToken returns an empty string for a missing tag, so with neither EW nor
                    // ES present the result is "00!!".
                    h1 = getToken(resp, " EW");
                    h2 = getToken(resp, " ES");
                    return "00!" + h1 + "!" + h2;
                }
                catch
                {
                    // Any other failure, including a null port from isOpenPort, closes the port if
                    // one exists and returns 20.
                    System.Threading.Thread.Sleep(1000);
                    if (sp != null)
                    {
                        this.ClosePort();
                        sp.Dispose();
                    }
                    return "20"; //Equipo sin Respuesta luego de enviar la trama
                }
            }
            return "50";

        }
        /// <summary>
        /// Sends CA2 with the EX payload on the port left open by Inicializacion; it does not open
        /// one, so calling it first makes the first Write throw and return 97. Returns the two
        /// characters after "CA2", or the raw reply when it has none, and closes the port on each
        /// path.
        /// </summary>
        public string Actualizacion(string settingIpPinpad,string EX)
        {
            String resp = "06";
            String STX = this.comandoPinPad(2);
            String ETX = this.comandoPinPad(3);
            int lrc = 0;

            try
            {
                sp.Write(this.comandoPinPad(6));

                // The checksum covers the command, payload and ETX but not STX, as in every frame
                // built in this class.
                lrc = LRC("CA2" + EX + ETX);

                String pack = STX + "CA2" + EX + ETX + this.comandoPinPad(lrc);
                System.Console.WriteLine(pack);

                try
                {
                    System.Threading.Thread.Sleep(2000);
                    sp.Write(pack);
                    System.Threading.Thread.Sleep(2000);
                    resp = sp.ReadTo(this.comandoPinPad(3));
                    System.Console.WriteLine(resp);
                }
                catch (TimeoutException)
                {
                    // On a timeout resp still holds its initial "06", which is what the caller
                    // receives.
                    System.Threading.Thread.Sleep(1000);
                    this.ClosePort();
                    sp.Dispose();

                    return resp;
                }

                // Example: a reply containing "CA205" returns "05".
                if (resp.IndexOf("CA2") != -1)
                {
                    int m = resp.IndexOf("CA2");
                    int n = resp.IndexOf("CA200");
                    string fin = resp.Substring(m + 3, 2);
                    resp = "";
                    System.Threading.Thread.Sleep(1000);
                    this.ClosePort();
                    sp.Dispose();
                    return fin;
                }
            }
            catch
            {
                System.Threading.Thread.Sleep(1000);
                this.ClosePort();
                sp.Dispose();
                return "97";
            }
            this.ClosePort();
            sp.Dispose();
            return resp;
        }
        /// <summary>
        /// Reports "1" without touching the port.
        /// </summary>
        public string Conectado()
        {
            return "1";
        }
        /// <summary>
        /// Exposes the shared port, which may be closed or disposed depending on the last command
        /// run.
        /// </summary>
        public SerialPort sps()
        {
            return sp;
        }
        /// <summary>
        /// Opens its own port with a 2-second read timeout and sends CA0 with an inverted flag. A
        /// null port gives 96, a reply with CA0 gives the two characters after it, a reply without
        /// CA0 gives the literal "buff", a timeout gives "06" and any other failure 97; each path
        /// closes the port.
        /// </summary>
        public string ActContactless(string settingpinpad,string Activar)
        {
            String resp = "06";
            String STX = this.comandoPinPad(2);
            String ETX = this.comandoPinPad(3);
            int lrc = 0;
            // The flag is inverted: Activar "1" sends "CA00", any other value, including empty,
            // sends "CA01".
            if(Activar.Equals("1"))
            {
                Activar = "0";
            }
            else
            {
                Activar = "1";
            }

            try
            {
                Dictionary<string, string> propiedades = new Dictionary<string, string>();
                string puerto = "";
               
                settings settings = new settings();
                puerto = settings.Get("puertoCom");
                capx = settings.Get("capX");

                sp = this.isOpenPort(puerto, "19200",
               "Parity.None",
               "8",
               "StopBits.One"
                );

                if (sp == null)
                {
                    return "96";
                }

                // Set after opening, this overrides the TIMEOUT-based read timeout that isOpenPort
                // applied.
                sp.ReadTimeout = 2000;
                sp.Write(this.comandoPinPad(6));



                

                lrc = LRC("CA0" + Activar + ETX);

                String pack = STX + "CA0" + Activar + ETX + this.comandoPinPad(lrc);
                try
                {

                    sp.Write(pack);
                    System.Threading.Thread.Sleep(2000);
                    resp = sp.ReadTo(this.comandoPinPad(3));
                    if (resp.IndexOf("CA0") != -1)
                    {
                        int m = resp.IndexOf("CA0");
                        int n = resp.IndexOf("CA000");
                        string fin = resp.Substring(m + 3, 2);
                        resp = "";
                        System.Threading.Thread.Sleep(1000);
                        this.ClosePort();
                        sp.Dispose();
                        return fin;
                    }
                    else
                    {
                        sp.ReadTimeout = 30000;
                        this.ClosePort();
                        sp.Dispose();
                        return "buff";
                    }
                }
                catch (TimeoutException)
                {
                    // ReadTo throws before assigning, so resp is still "06" when returned here.
                    System.Threading.Thread.Sleep(1000);
                    sp.Write(this.comandoPinPad(6));
                    this.ClosePort();
                    sp.Dispose();
                    return resp;
                }
                
            }
            catch
            {
                System.Threading.Thread.Sleep(1000);
                if (sp != null)
                {
                    this.ClosePort();
                    sp.Dispose();
                }
                return "97";
            }
        }
        /// <summary>
        /// Only payloads longer than 366 characters are sent; shorter ones close whatever the
        /// shared port holds and return "06". Results: "CA599" gives 99, a timeout or a reply of
        /// exactly "50" gives 50, a reply with CA5 gives the two characters after it, and other
        /// failures give 60.
        /// </summary>
        public string ActualizacionBin(string settingIpPinpad, string ET)
        {
            String resp = "06";
            if (ET.Length > 366)
            {
                String STX = this.comandoPinPad(2);
                String ETX = this.comandoPinPad(3);
                int lrc = 0;
                

                try
                {
                

                    Dictionary<string, string> propiedades = new Dictionary<string, string>();
                    string puerto = "";

                    settings settings = new settings();
                    puerto = settings.Get("puertoCom");
                    capx = settings.Get("capX");

                    sp = this.isOpenPort(puerto, "19200",
               "Parity.None",
               "8",
               "StopBits.One"
                );
                    // A null port from isOpenPort makes this Write throw, which the outer catch
                    // reports as 60.
                    sp.Write(this.comandoPinPad(6));
                    System.Threading.Thread.Sleep(1000);
                    lrc = LRC("CA5" + ET + ETX);

                    String pack = STX + "CA5" + ET + ETX + this.comandoPinPad(lrc);

                    try
                    {
                        System.Threading.Thread.Sleep(2000);
                        System.Console.WriteLine(pack);
                        sp.Write(pack);
                        System.Threading.Thread.Sleep(2000);
                        resp = sp.ReadTo(this.comandoPinPad(3));
                        System.Console.WriteLine(resp);
                        if (resp.IndexOf("CA599") != -1)
                        {//cabecera incorrecta
                            resp = "";
                            System.Threading.Thread.Sleep(1000);
                            return "99";
                            
                        }

                    }
                    catch (TimeoutException)
                    {
                        System.Threading.Thread.Sleep(1000);
                        this.ClosePort();
                        sp.Dispose();

                        return "50";

                    }
                    // A reply that is exactly "50" is handled like a timeout.
                    if (resp.Equals("50"))
                    {
                        System.Threading.Thread.Sleep(1000);
                        this.ClosePort();
                        sp.Dispose();
                        return ("50");
                    }
                    this.ClosePort();
                    sp.Dispose();
                    if (resp.IndexOf("CA5") != -1)
                    {
                        int m = resp.IndexOf("CA5");
                        // Replies of 8 characters or fewer that contain CA5 give 60; longer ones
                        // give the two characters after the tag, so a reply containing "CA500"
                        // returns "00".
                        if (resp.Length > 8)
                        {
                            try
                            {
                                string fin = resp.Substring(m + 3, 2);
                                resp = "";
                                return fin;
                            }
                            catch
                            {
                             
                                System.Threading.Thread.Sleep(1000);
                                this.ClosePort();
                                sp.Dispose();
                                return "60";
                            }
                        }
                        resp = "";
                        System.Threading.Thread.Sleep(1000);
                        return "60";
                    }
                    else
                    {
                        try
                        {
                            // Without a CA5 tag the status is taken by position, characters 5 and
                            // 6 of the reply counting from zero; a reply shorter than 7 characters
                            // gives 60.
                            string fin = resp.Substring(5, 2);
                            resp = "";
                            return fin;
                        }
                        catch
                        {
                            System.Threading.Thread.Sleep(1000);
                            this.ClosePort();
                            sp.Dispose();
                            return "60";
                        }
                    }
                }
                catch
                {
                    System.Threading.Thread.Sleep(1000);
                    if (sp != null)
                    {
                        this.ClosePort();
                        sp.Dispose();
                    }
                    return "60";
                }

            }

            this.ClosePort();
            sp.Dispose();
            
            return resp;

        }

        #endregion 

        #region Metodo en String
        /// <summary>
        /// Card-read exchange using CE1: builds the frame with the current timestamp, clears B2,
        /// B3, B4, Q8 and Q9, sends it without the byte-5 handshake and parses the reply like
        /// sendCC1, storing only Q8, Q9, B2, B3, B4 and the entry mode. A timeout sends a CE4 "2"
        /// frame and returns "06".
        /// </summary>
        private string sendCE1(SerialPort com, string mon, string cash, string current, string transaccion)
        {

            String STX = this.comandoPinPad(2);
            string ETX = this.comandoPinPad(3);

            int lrc = 0;

            DateTime date = DateTime.Now;

            int con = 0;
            // The timestamp is part of the checksummed text, so taking a new one changes the XOR;
            // the loop repeats until the checksum byte is nonzero.
            do
            {
                lrc = LRC("CE103001" + date.ToString("yyMMddHHmmss") + transaccion + "0" + mon + cash + "0" + current + "000000001" +
                    ETX);

                if (lrc == 0)
                {
                    date = DateTime.Now;
                }

            } while (lrc == 0);



            string flag = "06";

            string resp = string.Empty;

            try
            {
                string pack = STX + "CE103001" + date.ToString("yyMMddHHmmss") + transaccion + "0" + mon + cash + "0" + current +
                    "000000001" + ETX + this.comandoPinPad(lrc);
                B2 = "";
                B3 = "";
                B4 = "";
                Q8 = "";
                Q9 = "";
                
                System.Console.WriteLine(pack);
                com.Write(pack);

                try
                {
                    // For transaccion "02" the reply can continue past the first ETX: after a
                    // one-second wait the rest is read with ReadExisting and rejoined with an ETX,
                    // so tags after it still reach getToken.
                    if (transaccion.Equals("02")) //devolucion
                    {
                        flag = com.ReadTo(this.comandoPinPad(3));
                        System.Threading.Thread.Sleep(1000);

                        string tooken2 = com.ReadExisting();

                        flag = flag + this.comandoPinPad(3) + tooken2;

                        com.Write(this.comandoPinPad(6));


                    }
                    else
                    {
                        flag = com.ReadTo(this.comandoPinPad(3));
                        com.Write(this.comandoPinPad(6));

                    }
                }
                catch (TimeoutException)
                {

                    con = 5;
                    flag = "";
                }

                // Checked before the CE1 match, so a reply containing both CE400 and CE1 returns
                // 97 after three single 6 bytes.
                if (flag.IndexOf("CE400") != -1)
                {

                    System.Threading.Thread.Sleep(1000);
                    com.Write(this.comandoPinPad(6));
                    com.Write(this.comandoPinPad(6));
                    com.Write(this.comandoPinPad(6));
                    flag = "";
                    return "97";
                }

                if (flag.IndexOf("CE1") != -1)
                {
                    int tag = flag.IndexOf("CE1");
                    if (flag.IndexOf("CE100") != -1)
                    {
                        Q8 = this.getToken(flag, " Q8");
                        Q9 = this.getToken(flag, " Q9");


                        // Position 94 of the stored Q9 is its 86th data character, since the tag,
                        // length and space take the first 9; a 'D' there is replaced by '='.
                        if (Q9.Substring(94, 1).Equals("D"))
                        { Q9 = Q9.Substring(0, 94) + "=" + Q9.Substring(95, Q9.Length - 95); }
                        B2 = this.getToken(flag, " B2");
                        B3 = this.getToken(flag, " B3");
                        B4 = this.getToken(flag, " B4");
                        input = getinput(flag);
                        System.Threading.Thread.Sleep(1000);


                        if (transaccion.Equals("20") && current.Equals("484"))
                        {
                            com.Dispose();
                            return flag;
                        }

                        return flag;
                    }
                    // Any other CE1 status returns its two characters; a reply containing "CE105"
                    // gives "05".
                    string ok = flag.Substring(tag + 3, 2);
                    flag = "";
                    System.Threading.Thread.Sleep(1000);
                    return ok;

                }

                // con is 5 only after a read timeout, when flag is empty and no tag matched.
                if (con == 5)
                {
                    flag = "";
                    System.Threading.Thread.Sleep(1000);
                    this.sendCE4(com, "2", "", "",100);
                    return "06";
                }
                return flag;
            }
            catch (System.ComponentModel.InvalidAsynchronousStateException)
            {
                System.Threading.Thread.Sleep(1000);
                this.ClosePort();
                sp.Dispose();
                return "97";
            }


        }
        /// <summary>
        /// Sends the fixed CC0 frame on a freshly opened port, answers with four 6 bytes 200 ms
        /// apart and closes the port. A reply over 18 characters returns everything from index 8 on
        /// and a shorter one returns empty; a timeout gives 90 and other failures, including a null
        /// port, give 10.
        /// </summary>
        public string getBin(string settingIpPinpad)
        {
            String STX = this.comandoPinPad(2);
            string ETX = this.comandoPinPad(3);

            // The frame has no timestamp, so its checksum is computed once.
            int bin = LRC("CC003010000" + ETX);
            DateTime date = DateTime.Now;
            Dictionary<string, string> propiedades = new Dictionary<string, string>();
            string puerto = "";
            String resp = "";
            settings settings = new settings();
            puerto = settings.Get("puertoCom");
            capx = settings.Get("capX");

            try
            {
                sp = this.isOpenPort(puerto, "19200", "Parity.None", "8", "StopBits.One");

                String pack = "";
                pack = STX + "CC003010000" + ETX + this.comandoPinPad(bin);
                sp.Write(pack);

                try
                {
                    resp = "";
                    resp = sp.ReadTo(comandoPinPad(3));
                    System.Threading.Thread.Sleep(200);
                    sp.Write(this.comandoPinPad(6));
                    System.Threading.Thread.Sleep(200);
                    sp.Write(this.comandoPinPad(6));
                    System.Threading.Thread.Sleep(200);
                    sp.Write(this.comandoPinPad(6));
                    System.Threading.Thread.Sleep(200);
                    sp.Write(this.comandoPinPad(6));

                    this.ClosePort();
                    sp.Dispose();
                    if (resp.Length > 18)
                    {
                        return resp.Substring(8);
                    }
                    else
                        return "";
                }
                catch (TimeoutException)
                {
                    return "90";
                }
            }
            catch
            {
                resp = "";
                System.Threading.Thread.Sleep(1000);
                if (sp != null)
                {
                    this.ClosePort();
                    sp.Dispose();
                }
                return "10";
            }


        }
        /// <summary>
        /// Main card-read exchange. Builds a CC1 frame from the timestamp, transaction type,
        /// amounts, currency and a trailing option string chosen by ingenico, clears every stored
        /// card field, performs the byte-5 handshake, sends the frame and parses the reply. A CC100
        /// reply fills the stored fields and entry mode and is returned whole; other CC1 statuses
        /// return their two status characters.
        /// </summary>
        private String sendCC1(SerialPort com, string mon, string cash, string current, int timeout1, int timeout2, string transaccion)
        {


            String STX = this.comandoPinPad(2);
            string ETX = this.comandoPinPad(3);

            int lrc = 0;

            DateTime date = DateTime.Now;

            int con = 0;

            // Layouts: "IG" uses header CC1035 with option string 12111111, "VF" uses CC1040 with
            // 111, any other value CC1035 with 11111111.
            String buff2 = "CC1035" + date.ToString("yyMMddHHmmss") + transaccion + mon + cash + "0" + current + "11111111" + ETX;

            if (ingenico.Equals("IG"))
            {
                 buff2 = "CC1035" + date.ToString("yyMMddHHmmss") + transaccion + mon + cash + "0" + current + "12111111" + ETX;
            }

            if (ingenico.Equals("VF"))
            {
                buff2 = "CC1040" + date.ToString("yyMMddHHmmss") + transaccion + mon + cash + "0" + current + "111" + ETX;
            }
                
            // buff2 is reassigned inside each LRC call, so the text sent in buff3 is exactly the
            // text that produced the checksum, including the timestamp of the last retry; a zero
            // checksum takes a new timestamp and repeats.
            do
            {
                if (ingenico.Equals("IG"))
                {
                    lrc = LRC(buff2 = "CC1035" + date.ToString("yyMMddHHmmss") + transaccion + mon + cash + "0" + current + "12111111" + ETX);
                }
                else if (ingenico.Equals("VF"))
                {
                    lrc = LRC(buff2 = "CC1040" + date.ToString("yyMMddHHmmss") + transaccion + mon + cash + "0" + current + "111" + ETX);
                }
                else
                {
                    lrc = LRC(buff2 = "CC1035" + date.ToString("yyMMddHHmmss") + transaccion + mon + cash + "0" + current + "11111111" + ETX);
                }

                if (lrc == 0)
                {
                    date = DateTime.Now;
                    con++;
                }


            } while (lrc == 0);



            string flag = "06";

            string resp = string.Empty;

            try
            {
                String buff3 = "";
                int con2 = 0;

                buff3 = STX  + buff2 + this.comandoPinPad(lrc); 


                // All stored card fields are cleared before sending, so a failed read leaves them
                // empty and later getters give their empty or error results instead of the
                // previous card's data.
                flag = "";
                ES = "";
                EY = "";
                EZ = "";
                CZ = "";
                B2 = "";
                B3 = "";
                B4 = "";
                Q8 = "";
                Q9 = "";
                int oc = 0;
                // Same handshake as Inicializacion; a byte other than 6 or STX counts as a failed
                // round, and a ReadByte timeout jumps to the outer catch, which returns 97.
                for (oc = 1; oc <= 3; oc++)
                {
                    com.Write(this.comandoPinPad(5));
                    System.Threading.Thread.Sleep(300);
                    int i = com.ReadByte();
                    if (i == 6)
                        break;
                    else if (this.comandoPinPad(i) == STX)
                    {
                        com.Write(this.comandoPinPad(6));
                        System.Threading.Thread.Sleep(500);
                        break;
                    }

                }

                

                // Any count of 3 or more returns 40 before the CC1 frame is written.
                if (oc >= 3) //mayor a 3
                {

                    return "40"; //Equipo sin Respuesta antes de enviar la trama
                }


                flag = String.Empty;
                // Discarding the input buffer drops handshake leftovers, including a checksum byte
                // left behind by an earlier ReadTo, so the next ReadTo starts with the reply to
                // this frame.
                com.DiscardInBuffer();
                com.Write(buff3);
                try
                {
                    // For transaccion "02" the rest of the reply after the first ETX is collected
                    // after one second and rejoined with an ETX, so fields beyond it remain
                    // visible to getToken.
                    if (transaccion.Equals("02")) //devolucion
                    {
                        flag = com.ReadTo(this.comandoPinPad(3));
                        System.Threading.Thread.Sleep(1000);

                        string tooken2 = com.ReadExisting();

                        flag = flag + this.comandoPinPad(3) + tooken2;

                        com.Write(this.comandoPinPad(6));


                    }
                    else
                    {
                        flag = com.ReadTo(this.comandoPinPad(3));

                        // An empty string means ETX was the first character read; that answer is
                        // acknowledged and reported as 09.
                        if (flag.Equals(""))
                        {
                            com.Write(this.comandoPinPad(6));
                            return "09";
                        }
                        com.Write(this.comandoPinPad(6));

                    }
                }
                catch (TimeoutException)
                {
                    // After a timeout flag is empty, so none of the tag checks below match and the
                    // empty string is returned at the end.
                    System.Console.WriteLine("Timeout al conectar");
                    con2 = 5;
                    flag = "";
                }
                if (BitConverter.ToString(Encoding.ASCII.GetBytes(flag)).Equals("06") && ES.Length == 0 && EY.Length == 0 && EZ.Length == 0 && con2 == 5)
                {
                    flag = "";
                    System.Threading.Thread.Sleep(1000);
                    return "06";
                }



                // Checked before the general CC1 match, so a reply containing CC400 returns 97
                // even if it also contains CC1.
                if (flag.IndexOf("CC400") != -1)
                {

                    System.Threading.Thread.Sleep(1000);
                    com.Write(this.comandoPinPad(6));
                    flag = "";
                    return "97";
                }

                if (flag.IndexOf("CC1") != -1)
                {
                    int tag = flag.IndexOf("CC1");
                    if (flag.IndexOf("CC100") != -1)
                    {
                        // CC100 replies under 20 characters cannot hold any fields and return 26.
                        if(flag.Length < 20)
                        {
                            return "26";
                        }
                        // Each stored field is the full getToken result with tag and length, or
                        // empty when the tag is missing from the reply.
                        Q8 = this.getToken(flag, " Q8");
                        Q9 = this.getToken(flag, " Q9");
                        B2 = this.getToken(flag, " B2");
                        B3 = this.getToken(flag, " B3");
                        B4 = this.getToken(flag, " B4");
                        ES = this.getToken(flag, " ES");

                        EY = this.getToken(flag, " EY");

                        EZ = this.getToken(flag, " EZ");

                        CZ = this.getToken(flag, " CZ");
                        // The entry mode is derived from the Q8 just stored and is what sendCC4
                        // later uses to choose its read.
                        input = getinput(flag);
                        System.Threading.Thread.Sleep(1000);

                        if (transaccion.Equals("20") && B2.Length > 0)
                        {
                            return flag;
                        }
                        if (transaccion.Equals("20"))
                        {
                            return flag;
                        }

                        return flag;
                    }
                    // Any other CC1 status returns its two characters; a reply containing "CC112"
                    // gives "12".
                    string ok = flag.Substring(tag + 3, 2);
                    flag = "";
                    System.Threading.Thread.Sleep(1000);
                    return ok;

                }

                // A reply with no CC1 at all, including the empty string left by a timeout, is
                // returned as it stands.
                return flag;
            }
            catch
            {
                // Any exception, including a handshake ReadByte timeout, closes the shared port
                // and returns 97.
                flag = "";
                System.Threading.Thread.Sleep(1000);
                this.ClosePort();
                sp.Dispose();
                return "97";

            }

        }

        /// <summary>
        /// Sends CE6 on the given port after a lone 6 byte and returns the first four data
        /// characters of the C0 token in the reply. That token at 14 characters or fewer gives
        /// three spaces, a timeout sends a CE4 "2" frame and gives 17, and other failures give 20.
        /// </summary>
        private string sendCE6(SerialPort com, int timeout)
        {
            String STX = this.comandoPinPad(2);
            string ETX = this.comandoPinPad(3);
            string ACK = this.comandoPinPad(51);


           
            try
            {
                com.Write(this.comandoPinPad(6));
                string msg = STX + "CE6" + ETX;
                string resp = "";

                int err = 0;
                resp = "";
                System.Threading.Thread.Sleep(1000);
                System.Console.WriteLine(STX + "CE6" + ETX + this.comandoPinPad(51));
                // Byte 51 is LRC("CE6" + ETX): 0x43 ^ 0x45 = 0x06, ^ 0x36 = 0x30, ^ 0x03 = 0x33.
                com.Write(STX + "CE6" + ETX + this.comandoPinPad(51));
                try
                {
                    resp = com.ReadTo(this.comandoPinPad(3));
                    com.Write(this.comandoPinPad(6));
                }
                catch(TimeoutException)
                {
                    err = 5;
                }

                 

                if (err == 5)
                {
                    resp = "";
                    System.Threading.Thread.Sleep(1000);
                    this.sendCE4(com, "2", "", "", 100);
                    return "17";
                }

                string oc = "";

                oc = this.getToken(resp, " C0");
                if (oc.Length > 14)
                {

                    // Index 9 is the first data character after the tag, five-digit length and
                    // space that getToken places in front.
                    return oc.Substring(9, 4);
                }
                else
                {
                    return "   ";
                }
            }
            catch
            {
                System.Threading.Thread.Sleep(1000);
                return "20";
            }

        }
        /// <summary>
        /// Opens the port, sends CA8 and returns ten characters of the reply starting at the first
        /// "VF", or at the first "IG" when there is no VF. With neither present both positions stay
        /// 0 and the first ten characters come back; any exception, including a short reply, gives
        /// an empty string.
        /// </summary>
        public string getVersion()
        {


            try
            {
                Dictionary<string, string> propiedades = new Dictionary<string, string>();
                string puerto = "";
                settings settings = new settings();
                puerto = settings.Get("puertoCom");

                int lrc = 0;
                String STX = this.comandoPinPad(2);
                string ETX = this.comandoPinPad(3);
                string resp = string.Empty;

                sp = this.isOpenPort(puerto, "19200", "Parity.None", "8", "StopBits.One");

                // LRC("CA8" + ETX) = 0x43 ^ 0x41 ^ 0x38 ^ 0x03 = 0x39.
                lrc = LRC("CA8" + ETX);

                String pack = "";
                pack = STX + "CA8" + ETX + this.comandoPinPad(lrc);
                sp.Write(pack);
                resp = sp.ReadTo(this.comandoPinPad(3));
                sp.Write(this.comandoPinPad(6));

                int posVF = 0;
                int posIG = 0;
                if (resp.IndexOf("VF") != -1 || resp.IndexOf("IG") != -1)
                {
                    posVF = resp.IndexOf("VF");
                    posIG = resp.IndexOf("IG");
                }
                // Close is called directly, so no further 6 byte is sent beyond the one written
                // after the reply.
                sp.Close();

                if (posVF != -1)
                {
                    return resp.Substring(posVF, 10);
                }
                return resp.Substring(posIG, 10);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Sends a file to the pinpad in packets of up to 1024 bytes on its own 9600-baud port,
        /// separate from the shared one. DataReceivedHandler stores each reply in _buff; a reply
        /// without CA9 ends the transfer at once, a CA9 status other than 00 ends it after the
        /// current packet, and otherwise a closing CA9 frame follows the last packet. The waits
        /// have no time limit.
        /// </summary>
        public void updatePinpad(string path, string filename)
        {


            Dictionary < string, string> propiedades = new Dictionary<string, string>();
            string puerto = "";
            settings settings = new settings();
            puerto = settings.Get("puertoCom");
            capx = settings.Get("capX");

            SerialPort serialPort = new SerialPort(puerto);
            serialPort.BaudRate = 9600;
            serialPort.Parity = Parity.None;
            serialPort.StopBits = StopBits.One;
            serialPort.DataBits = 8;
            serialPort.Handshake = Handshake.None;
            serialPort.Open();
            // The handler is attached after Open and runs on the port's event thread; it is the
            // only code that fills _buff with a reply.
            serialPort.DataReceived += new SerialDataReceivedEventHandler(DataReceivedHandler);

            String STX = this.comandoPinPad(2);
            string ETX = this.comandoPinPad(3);

            String[] buffer = new String[10024];
            List<byte> packetBytes = new List<byte>();
            List<byte[]> packets = new List<byte[]>();
            List<byte> products = new List<byte>();
            int packetCount = 0;
            int residue = 0;
            buffer[0] = "";
            // path and filename are joined by plain concatenation, so path must end with its
            // separator.
            FileStream f = new FileStream(path + filename, FileMode.Open);

            int b;
            int countq = 0;
            while ((b = f.ReadByte()) != -1)
            {
                packetBytes.Add(Convert.ToByte(b));
                countq++;
            }
            // Example for a 2500-byte file: 2500 / 1024 = 2, minus 1 gives 1; residue = 2500 -
            // 1024 = 1476, which is positive, so packetCount becomes 2 and the loop below builds
            // three packets.
            packetCount = (packetBytes.Count() / 1024) - 1;
            residue = packetBytes.Count - (packetCount * 1024);
            if (residue > 0)
            {
                packetCount++;
            }

            packets.Clear();
            // Continuing the example: packets 0 and 1 take 1024 bytes each, and the last asks for
            // 1476 bytes from offset 2048 and receives the remaining 452.
            for (int i = 0; i <= packetCount; i++)
            {
                products.Clear();
                string base123 = string.Empty;
                if (i != packetCount)
                {
                    products = packetBytes.Skip(i * 1024).Take(1024).ToList();
                }
                else
                {
                    products = packetBytes.Skip(i * 1024).Take(residue).ToList();
                }
                packets.Add(products.ToArray());
            }

            int pos = 0;

            byte[] Send_STX = new byte[1];
            Send_STX[0] = Convert.ToByte(Convert.ToInt32("2"));

            // The command bytes are written in hex and converted with StringToByteArray.
            byte[] data = StringToByteArray("434139");

            byte[] Send_ETX = new byte[1];
            Send_ETX[0] = Convert.ToByte(Convert.ToInt32("3"));

            byte[] lrcByte = new byte[1];

            do
            {

                // The length field is the packet size as four hex digits turned into two bytes:
                // 1024 gives "0400", bytes 0x04 and 0x00, and 452 gives "01C4".
                byte[] packetLength = StringToByteArray(string.Format("{0:X4}", packets[pos].Count()));
                // The checksum covers the command, length, data and ETX bytes but not STX.
                lrcByte[0] = byteLRC(data.Concat(packetLength).Concat(packets[pos]).Concat(Send_ETX)
                   .ToArray());
                byte[] packetValue = (Send_STX)
                    .Concat(data)
                    .Concat(packetLength)
                    .Concat(packets[pos])
                    .Concat(Send_ETX)
                    .Concat(lrcByte)
                    .ToArray();

                bool sentSuccess = false;
                _buff = String.Empty;
                // Spins until DataReceivedHandler stores a reply other than a lone 6 byte; the
                // packet is written once, on the first pass, and a device that never answers keeps
                // the loop running.
                while (_buff == String.Empty)
                {
                    if (!sentSuccess)
                    {
                        serialPort.Write(packetValue, 0, packetValue.Count());
                        sentSuccess = true;
                    }
                }

                int positionCont4 = -1;
                if (_buff.IndexOf("CA9") != -1)
                {
                    positionCont4 = _buff.IndexOf("CA9");
                    // Status "00" after CA9 is acknowledged and the next packet follows; any other
                    // status is acknowledged and pos jumps to the packet count, so the increment
                    // below ends the loop and the closing frame is still sent.
                    if (_buff.Substring(positionCont4 + 3, 2) == "00")
                    {
                        serialPort.Write(this.comandoPinPad(6));
                    }
                    else
                    {
                        serialPort.Write(this.comandoPinPad(6));
                        pos = packets.Count();
                    }
                }
                else
                {

                    // A reply without CA9 closes the port and returns without sending the closing
                    // frame.
                    serialPort.Close();
                    return;
                }

                pos++;
            } while (pos < packets.Count());

            LRC("CA9" + this.comandoPinPad(0) + this.comandoPinPad(0) + this.comandoPinPad(3));
            string fina = "";
            // Byte 56 is the checksum computed on the line above: 0x43 ^ 0x41 ^ 0x39 ^ 0x00 ^ 0x00
            // ^ 0x03 = 0x38.
            fina = STX + "CA9" + this.comandoPinPad(0) + this.comandoPinPad(0) + ETX + this.comandoPinPad(56);

            bool sentSuccess1 = false;
            _buff = String.Empty;
            while (_buff == String.Empty)
            {
                if (!sentSuccess1)
                {
                    serialPort.Write(fina);
                    sentSuccess1 = true;
                }
            }

            // A final 6 byte acknowledges the device's answer to the closing frame before the port
            // is closed.
            serialPort.Write(this.comandoPinPad(6));
            serialPort.Close();
            return;
        }
        
        /// <summary>
        /// Converts pairs of hex digits to bytes, taking each even index and the character after
        /// it; "01C4" gives 0x01 and 0xC4.
        /// </summary>
        public byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }
        /// <summary>
        /// Byte-array counterpart of LRC: XOR of every byte, which always fits in a byte, so the
        /// conversion cannot overflow.
        /// </summary>
        private byte byteLRC(byte[] pack)
        {
            int lrc = 0;
            foreach (byte bt in pack)
            {
                lrc = lrc ^ bt;
            }
            return Convert.ToByte(lrc);
        }
        
       

        /// <summary>
        /// Stores the text that has arrived into _buff unless it is exactly the single character
        /// with code 6, so a bare acknowledgement does not release the wait in updatePinpad. Each
        /// event overwrites _buff with its own piece.
        /// </summary>
        private void DataReceivedHandler(
                        object sender,
                        SerialDataReceivedEventArgs e)
        {
            // This local shadows the static sp and refers to the port that raised the event.
            SerialPort sp = (SerialPort)sender;
            string buf = sp.ReadExisting();
            if (buf != Encoding.ASCII.GetChars(new[] { Convert.ToByte(Convert.ToInt32("6")) })[0].ToString())
            {
                _buff = buf;
            }
        }

        /// <summary>
        /// Sends CE4 carrying resp and the stored Q8 and Q9 tokens separated by '!', only when Q8
        /// exceeds 26 and Q9 exceeds 238 characters; otherwise returns "000". Only a resp of "0"
        /// waits for a reply; other values are sent without reading and end in "000".
        /// </summary>
        private string sendCE4(SerialPort com, string resp, string B5,string B6, int timeout)
        {

            if (Q8.Length > 26 && Q9.Length > 238)
            {

                try
                {
                    String STX = this.comandoPinPad(2);
                    string ETX = this.comandoPinPad(3);
                    int lrc = 0;
                    string flag = "006";

                    if (resp == "0")
                    {
                        string sendbuff = "";
                        sendbuff = "CE4" + resp + "!" + Q8 + "!" + Q9 + ETX;
                        lrc = LRC("CE4" + resp + "!" + Q8 + "!" + Q9 + ETX);


                        string sendbuff2 = "";
                        sendbuff2 = this.comandoPinPad(lrc);
                        System.Console.WriteLine("CE4" + resp);
                        com.Write(STX + sendbuff + sendbuff2);
                        try
                        {
                            // Entry modes 7 and 5 read up to ETX and acknowledge; other modes read
                            // up to the first 6 byte and send no acknowledgement.
                            if (input.Equals("7") || input.Equals("5"))//contactless
                            {
                                flag = com.ReadTo(this.comandoPinPad(3));
                                com.Write(this.comandoPinPad(6));
                            }
                            else
                            {

                                flag = com.ReadTo(this.comandoPinPad(6));
                            }
                        }
                        catch (TimeoutException)
                        {
                            // A timeout acknowledges, closes the shared port and returns "30".
                            com.Write(this.comandoPinPad(6));
                            this.ClosePort();
                            sp.Dispose();
                            System.Threading.Thread.Sleep(1000);
                            return "30";
                        }


                    }
                    else
                    {
                        String response = "";

                        response = "CE4" + resp + "!" + Q8 + "!" + Q9 + ETX;

                        do
                        {
                            lrc = LRC("CE4" + resp + "!" + Q8 + "!" + Q9 + ETX);
                        } while (lrc == 0);

                        string sendbuff2 = "";
                        sendbuff2 = this.comandoPinPad(lrc);
                        System.Console.WriteLine("CE4" + resp);
                        com.Write(STX + response + sendbuff2);
                    }
                    if (resp.Equals("0"))
                    {
                        if (flag.IndexOf("CE4") != -1)
                        {
                            int tag = flag.IndexOf("CE4");
                            // Only CE400 with entry mode 7 returns the device status, the three
                            // characters from tag + 5; a reply "CE400001" gives "001".
                            if (flag.IndexOf("CE400") != -1 && input.Equals("7"))
                            {
                                string ok1 = flag.Substring(tag + 5, 3);
                                flag = "";
                                System.Threading.Thread.Sleep(1000);
                                return ok1;
                            }
                            else if (input.Equals("1") || input.Equals("2") || input.Equals("3") || input.Equals("5") || input.Equals("8"))// si es tarjeta de banda entonces 001
                            {
                                return("001");
                            }
                            else
                            {
                                return("000");
                            }
                        }
                        else
                        {
                            if (input.Equals("1") || input.Equals("2") || input.Equals("3") || input.Equals("5") || input.Equals("8"))// si es tarjeta de banda entonces 001
                            {
                                return("001");
                            }
                        }
                    }
                    else
                    {
                        if (input.Equals("1") || input.Equals("2") || input.Equals("3") || input.Equals("5") || input.Equals("8"))// si es tarjeta de banda entonces 001
                        {
                            if (resp.Equals("0"))
                            {
                                return "001";
                            }
                        }
                    }

                    return "000";
                }
                catch
                {
                    this.ClosePort();
                    sp.Dispose();
                    System.Threading.Thread.Sleep(1000);
                    return "097";
                }

            }
            else
            {
                return "000";
            }


        }

        /// <summary>
        /// Prints texto through a PRN frame followed by a newline, only when capX is "1". Returns
        /// true after a reply up to ETX has been read and the port closed; a timeout, a null port
        /// or any other failure returns false.
        /// </summary>
        public bool escribirMove(string settingIpPinpad,string texto)
        {
            String STX = this.comandoPinPad(2);
            string ETX = this.comandoPinPad(3);


            // The checksum is computed before the port is opened and covers the text, the newline
            // and ETX.
            int lrc = LRC("PRN@lsb " + texto + "\n" + this.comandoPinPad(3));




            string puerto = "";
            settings settings = new settings();

            puerto = settings.Get("puertoCom");
            capx = settings.Get("capX");


            if (capx.Equals("1"))
            {
                try
                {
                    sp = this.isOpenPort(puerto, "19200",
                   "Parity.None",
               "8",
               "StopBits.One"
                );

                    String pack = STX + "PRN@lsb " + texto + "\n" + this.comandoPinPad(3) + this.comandoPinPad(lrc);
                    System.Console.WriteLine(pack);
                    try
                    {
                        sp.Write(pack);

                        System.Console.WriteLine(sp.ReadTo(this.comandoPinPad(3)));
                        this.ClosePort();
                        sp.Dispose();
                        return true;
                    }
                    catch (TimeoutException)
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Completes a CC1 card read by sending CC4 with the decision in resp and the optional B5
        /// and B6 blocks, then reading the device answer. Runs only when the stored Q8 exceeds 26
        /// and Q9 exceeds 238 characters, otherwise returns "000"; unlike sendCE4 it waits for a
        /// reply for every resp.
        /// </summary>
        private string sendCC4(SerialPort com, string resp, string B5, string B6, int timeout)
        {

            if (Q8.Length > 26 && Q9.Length > 238)
            {

                try
                {
                    if (resp.Equals("2"))
                    {
                        // A resp of "2" goes out as "1", and the checks further down also see "1".
                        resp = "1";
                    }


                    String STX = this.comandoPinPad(2);
                    string ETX = this.comandoPinPad(3);

                    int lrc = 0;
                    string flag = "006";


                    string sendbuff = "";
                   
                   // All four branches produce "CC4" + resp + B5 + B6 + ETX, since an empty block
                   // adds nothing; resp "0", B5 "X1" and an empty B6 give "CC40X1" followed by
                   // ETX.
                   if (B5.Length > 0 && B6.Length > 0)
                    {
                        sendbuff = "CC4" + resp + B5 + B6 + ETX;
                    } else if (B5.Length > 0 && B6.Length == 0)
                    {
                        sendbuff = "CC4" + resp + B5 + ETX;
                    } else if (B5.Length == 0 && B6.Length > 0)
                    {
                        sendbuff = "CC4" + resp + B6 + ETX;
                    }
                    else
                    {
                        sendbuff = "CC4" + resp + ETX;
                    }

                    

                    lrc = LRC(sendbuff);


                    string sendbuff2 = "";
                    sendbuff2 = this.comandoPinPad(lrc);
                    System.Console.WriteLine("envia CC4:" + sendbuff);
                    com.Write(STX + sendbuff + sendbuff2);

                    try
                    {
                        // Entry mode 7 reads up to ETX and other modes up to the first 6 byte;
                        // each path then sends a 6 byte and waits one second.
                        if (resp.Equals("0"))
                        {
                            if (input.Equals("7"))//contactless
                            {
                                flag = com.ReadTo(this.comandoPinPad(3));
                                System.Console.WriteLine("recive CC4:" + flag);
                                com.Write(this.comandoPinPad(6));
                                System.Threading.Thread.Sleep(1000);
                            }
                            else
                            {

                                flag = com.ReadTo(this.comandoPinPad(6));
                                System.Console.WriteLine("recive CC4:" + flag);
                                com.Write(this.comandoPinPad(6));
                                System.Threading.Thread.Sleep(1000);

                            }
                        }
                        else
                        {
                            if (input.Equals("7"))//contactless
                            {
                                flag = com.ReadTo(this.comandoPinPad(3));
                                com.Write(this.comandoPinPad(6));
                                System.Threading.Thread.Sleep(1000);
                            }
                            else
                            {

                                flag = com.ReadTo(this.comandoPinPad(6));
                                com.Write(this.comandoPinPad(6));
                                System.Threading.Thread.Sleep(1000);
                            }
                        }



                    }
                    catch (TimeoutException)
                    {
                        // A timeout acknowledges, closes the port and returns "030"; TC stays
                        // empty.
                        com.Write(this.comandoPinPad(6));
                        this.ClosePort();
                        com.Dispose();
                        return "030";
                    }
                    if (resp.Equals("0"))
                    {
                        if (flag.IndexOf("CC4") != -1)
                        {
                            int tag = flag.IndexOf("CC4");
                            // For CC400 with entry mode 7 the status is the three characters from
                            // tag + 5; when it is "001" the next 16 characters become TC, so
                            // "CC400001" followed by 16 characters stores those 16 for getTC.
                            if (flag.IndexOf("CC400") != -1 && input.Equals("7"))
                            {
                                string ok1 = flag.Substring(tag + 5, 3);

                                if (ok1.Equals("001"))
                                {
                                    TC = flag.Substring(tag + 8, 16);
                                }
                                flag = "";
                                System.Threading.Thread.Sleep(1000);
                                return ok1;
                            }
                            else if (input.Equals("1") || input.Equals("2") || input.Equals("3") || input.Equals("5") || input.Equals("8"))// si es tarjeta de banda entonces 001
                            {
                                return "001";
                            }
                            else
                            {
                                return "000";
                            }
                        }
                        else
                        {
                            if (input.Equals("1") || input.Equals("2") || input.Equals("3") || input.Equals("5") || input.Equals("8"))// si es tarjeta de banda entonces 001
                            {
                                return "001";
                            }
                        }
                    }
                    else
                    {
                        if (input.Equals("1") || input.Equals("2") || input.Equals("3") || input.Equals("5") || input.Equals("8"))// si es tarjeta de banda entonces 001
                        {
                            if (resp.Equals("0"))
                            {
                                return "001";
                            }
                        }
                    }

                    // Reached by every resp other than "0", and by a "0" reply without CC4 for a
                    // mode outside 1, 2, 3, 5 and 8.
                    return "000";
                }
                catch
                {
                    this.ClosePort();
                    com.Dispose();
                    System.Threading.Thread.Sleep(1000);
                    return "030";
                }
            }
            else
            {
                return "000";
            }


        }
        #endregion

        #region

        /// <summary>
        /// Builds and opens a new port whose read timeout is the TIMEOUT value from AppConfig.xml
        /// in the caltaZo settings directory minus 6000 ms. Any failure pauses one second and
        /// returns null; callers either test for null or let their next Write fail.
        /// </summary>
        public SerialPort isOpenPort(string Comx, string velocidad, string paridad, string databits, string bitStop)
        {
            SerialPort oc = new SerialPort();

            settings ss = new settings();
            ss.xmlFile = "AppConfig.xml";
            ss.directory = "caltaZo";

            string timeOut = string.Empty;

            try
            {

                oc.PortName = Comx;
                // Only Comx, databits and velocidad are parsed; parity is set to None and stop
                // bits to One whatever strings are passed.
                oc.DataBits = System.Convert.ToInt32(databits);
                oc.BaudRate = System.Convert.ToInt32(velocidad);
                oc.Parity = Parity.None;
                oc.StopBits = StopBits.One;


                timeOut = ss.Get("TIMEOUT");

                // TIMEOUT 90000 gives a ReadTimeout of 84000 ms; exactly 5999 gives -1, which
                // SerialPort treats as no timeout, and anything lower is rejected by the setter
                // and lands in the catch.
                oc.ReadTimeout = System.Convert.ToInt32(timeOut) - 6000;

                // Close on a port that is not open does nothing; Open throws when the port is
                // missing or in use, which returns null.
                oc.Close();
                oc.Open();
                if (!oc.IsOpen)
                    return null;
                else
                    return oc;
            }
            catch (Exception)
            {
                System.Threading.Thread.Sleep(1000);
                return null;
            }
        }

        public bool isopenPort(SerialPort puerto)
        {
            if (!puerto.IsOpen)
                return false;
            return true;
        }

        #endregion

        #region Get de la respuesta
        /// <summary>
        /// Finds a tagged field in a '!'-separated reply and returns it with its header. tok must
        /// include the leading space that sits between '!' and the two-letter name, as in " Q8".
        /// Any exception gives an empty string.
        /// </summary>
        public string getToken(string msg, string tok)
        {

            try
            {
                string[] a = msg.Split('!');
                // Index 0 is skipped because it is the text before the first '!'.
                for (int i = 1; i < a.Length; i++)
                {
                    // Segment layout: three-character tag, five-digit length, one separator, then
                    // data from index 9; a non-numeric length throws and gives an empty string.
                    string buff1 = a[i].Substring(0, 3);
                    string buff2 = a[i].Substring(3, 5);
                    int bien = Convert.ToInt32(buff2);
                    // A segment shorter than its declared length stops the search and returns
                    // empty even when the wanted tag comes later; a segment long enough for this
                    // test but not for index 9 plus the length throws, also giving empty.
                    if (a[i].Length >= bien)
                    {
                        string buff3 = a[i].Substring(9, bien);
                        if (tok == buff1)
                        {
                            // Example: segment " Q900004 WXYZ" with tok " Q9" returns " Q900004
                            // WXYZ", so stored fields keep the 9-character header in front of the
                            // data.
                            return buff1 + buff2 + " " + buff3;
                        }
                    }
                    else
                        return "";
                }
            }
            catch
            {
                return "";
            }
            return "";
        }
        /// <summary>
        /// Reads the stored Q9, not the argument: at offset 75 a three-digit length, then that many
        /// characters cut at the first '=', 'D' or space. "00812345=67" gives "12345". Returns
        /// empty on any failure, including a Q9 shorter than 118 characters.
        /// </summary>
        public string getCardNumber(string respCE1)
        {

            try
            {
                string q9 = "";
                string x = "";
                int position1 = 0;
                int lenghtData = 0;
                q9 = Q9.Substring(75, 43);
                lenghtData = Convert.ToInt32(Q9.Substring(75, 3));
                q9 = q9.Substring(3, lenghtData);
                if (q9.IndexOfAny("=D ".ToCharArray()) == -1)
                {
                    x = q9;
                }
                else
                {
                    position1 = q9.IndexOfAny("=D ".ToCharArray());
                    x = q9.Substring(0, position1);
                }
                return x;
            }
            catch
            {
                return String.Empty;
            }

        }
        /// <summary>
        /// Entry modes 7 and 5 give sixteen characters at offset 29 of the stored B2 when B2
        /// exceeds 150 characters, else 21; other modes give a single space. A Substring failure
        /// reaches the outer catch and gives 31.
        /// </summary>
        public string getArqc(string respCE1)
        {

            try
            {

                try
                {
                    if (this.getinput(respCE1).Equals("7") || this.getinput(respCE1).Equals("5"))//contactless
                    {


                        if (B2.Length > 150)
                            return B2.Substring(29, 16);
                        else
                            return "21";
                    }
                }
                catch (IndexOutOfRangeException)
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
        /// Works on 110 characters of the stored Q9 from offset 79 and returns the four characters
        /// after the first '=', or after the first 'D' when there is no '='. With neither, the
        /// index is -1 and the first four characters come back; "...=2512..." gives "2512", and any
        /// failure, including a Q9 under 189 characters, gives 28.
        /// </summary>
        public string getExpDate(string respCE1)
        {

            try
            {
                string x = "";
                x = Q9.Substring(79, 110);
                int size = x.IndexOf("=");
                if (size == -1)
                {
                    size = x.IndexOf("D");
                }

                return x.Substring(size + 1, 4);
            }
            catch
            {
                return "28";
            }
        }
        public string getName(string respCE1)
        {

            try
            {
                try
                {

                    // && binds tighter than ||, so the 27 characters at offset 217 are taken when
                    // B2 and B3 are both present, or whenever EZ is present.
                    if (B2.Length > 0 && B3.Length > 0 || EZ.Length > 0)
                    {
                        return Q9.Substring(217, 27);

                    }
                    else if (Q9.Substring(93, 1).Equals("=") || Q9.Substring(93, 1).Equals("D"))
                    {
                        return Q9.Substring(138, 17);
                    }
                    else
                    {
                        return Q9.Substring(217, 27);
                    }
                }
                catch (IndexOutOfRangeException e)
                {
                    Console.WriteLine(e.Data);
                    return "";

                }
            }
            catch
            {
                return "27";
            }
        }
        /// <summary>
        /// Entry modes 7 and 5 with both B2 and B3 present give 14 characters at offset 57 of B3,
        /// and with either missing an empty string; other modes and any failure give 26.
        /// </summary>
        public string getAID(string respCE1)
        {

            try
            {
                try
                {
                    if (this.getinput(respCE1).Equals("7") || this.getinput(respCE1).Equals("5"))//contactless
                    {

                        if (B2.Length > 0 && B3.Length > 0)
                            return B3.Substring(57, 14);
                        else
                            return "";
                    }
                }
                catch (IndexOutOfRangeException e)
                {
                    Console.WriteLine(e.Data);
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
        /// Sixteen characters from offset 9, the first data characters of the stored Q9 token.
        /// </summary>
        public string getAppLabel()
        {
            if (Q9.Length >= 25)
                return Q9.Substring(9, 16);
            return "";
        }
        /// <summary>
        /// The sixteen Q9 characters that follow those getAppLabel returns, offsets 25 to 40.
        /// </summary>
        public string getPreNAME()
        {
            if (Q9.Length >= 41)
                return Q9.Substring(25, 16);
            return "";
        }
        /// <summary>
        /// Eight characters at offset 13 of the stored CZ token, which only sendCC1 fills; CZ under
        /// 22 characters gives an empty string.
        /// </summary>
        public string getFII()
        {
            if (CZ.Length >= 22)
                return CZ.Substring(13, 8);
            return "";
        }
        /// <summary>
        /// Entry modes 1, 7, 8, 5 and 3 give 37 characters at offset 78 of Q9, other modes three
        /// spaces. Only IndexOutOfRangeException is caught, so a Q9 shorter than 115 characters
        /// lets Substring's ArgumentOutOfRangeException reach the caller.
        /// </summary>
        public string getTrackii(string respCE1)
        {
            try
            {

                if (getinput(respCE1).Equals("1") || this.getinput(respCE1).Equals("7") || this.getinput(respCE1).Equals("8") || this.getinput(respCE1).Equals("5")
                        || this.getinput(respCE1).Equals("3"))
                {
                    return Q9.Substring(78, 37);
                }
                else
                    return "   ";

            }
            catch (IndexOutOfRangeException)
            {
                return "25";
            }
        }
        /// <summary>
        /// Picks a 28-character slice of Q9: from offset 137 when offset 93 holds '=' or 'D', from
        /// 139 for entry modes 1 and 8, otherwise from 217; any failure gives 26.
        /// </summary>
        public string getTracki(string respCE1)
        {
            try
            {

                if (Q9.Substring(93, 1).Equals("=") || Q9.Substring(93, 1).Equals("D"))
                    return Q9.Substring(137, 28);
                else if (getinput(respCE1).Equals("1") || getinput(respCE1).Equals("8"))
                {

                    if (Q9.Length > 0)
                    {
                        return Q9.Substring(139, 28);
                    }
                }

                return Q9.Substring(217, 28);
            }
            catch
            {
                return "26";
            }

        }
        /// <summary>
        /// Maps the last three characters of the stored Q8 to a one-character entry mode: 071 or
        /// 072 gives 5, 051 or 052 gives 7, 901 or 902 gives 1, 301 or 302 gives 3, 801 or 802
        /// gives 8, 011 gives 2, anything else empty. The result depends only on the stored Q8, and
        /// Q8 of 26 characters or fewer gives empty.
        /// </summary>
        public string getinput(string respCE1)
        {

            if (Q8.Length > 26)
            {
                try
                {
                    var buff11 = Q8.Substring(Q8.Length);
                    System.Console.WriteLine(buff11);
                    // Q8 is the whole token, so these are its last three data characters; the same
                    // suffix is extracted again for each comparison.
                    if (Q8.Substring(Q8.Length - 3, 3).Equals("071") || Q8.Substring(Q8.Length - 3, 3).Equals("072"))
                    {
                        return "5";
                    }
                    else if (Q8.Substring(Q8.Length - 3, 3).Equals("052") || Q8.Substring(Q8.Length - 3, 3).Equals("051"))
                    {
                        return "7";
                    }
                    else if (Q8.Substring(Q8.Length - 3, 3).Equals("902") || Q8.Substring(Q8.Length - 3, 3).Equals("901"))
                    {
                        return "1";
                    }
                    else if (Q8.Substring(Q8.Length - 3, 3).Equals("302") || Q8.Substring(Q8.Length - 3, 3).Equals("301"))
                    {
                        return "3";
                    }
                    else if (Q8.Substring(Q8.Length - 3, 3).Equals("802") || Q8.Substring(Q8.Length - 3, 3).Equals("801"))
                    {
                        return "8";
                    }
                    else if (Q8.Substring(Q8.Length - 3, 3).Equals("011") || Q8.Substring(Q8.Length - 3, 3).Equals("011"))
                    {
                        return "2";
                    }
                    else
                    {
                        return "";
                    }
                }
                catch
                {
                    return "33";
                }
            }
            else
            {
                return "";
            }

        }
        /// <summary>
        /// Reads three characters at offset 284 of the raw reply passed in, not a stored field;
        /// replies of 286 characters or fewer give three spaces.
        /// </summary>
        public string getCVC(string respCE6)
        {

            try
            {
                if (respCE6.Length > 286)
                    return respCE6.Substring(284, 3);
                else
                    return "   ";
            }
            catch
            {
                return "33";
            }
        }
        /// <summary>
        /// Takes the C0 token from the given reply, drops its first character and returns the
        /// character seven from the end; a token ending "X123456" gives "X". A missing token leaves
        /// an empty string whose Substring(1) throws, reaching the outer catch and giving 34.
        /// </summary>
        public string getFlagCVC(string respCE6)
        {

            try
            {
                string oc = "";
                oc = this.getToken(respCE6, " C0").Substring(1);
                try
                {
                    return oc.Substring(oc.Length - 7, 1);
                }
                catch (IndexOutOfRangeException)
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
        /// True when the B3 token extracted from respCE1 has "03" at offsets 49 to 50 and "02" at
        /// 51 to 52; a missing token or any failure gives false.
        /// </summary>
        public bool getFE(string respCE1)
        {

            try
            {
                string fe = this.getToken(respCE1, " B3");
                if (fe.Length > 0)
                {
                    if (fe.Substring(49, 2).Equals("03") && fe.Substring(51, 2).Equals("02"))
                    {
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Same test as getFE on the stored B3, which gettramax does not clear.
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
                        return false;
                }
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Empty unless the last CC4 exchange returned "001" for entry mode 7.
        /// </summary>
        public string getTC()
        {
            return TC;
        }
        #endregion

        #region Auxiliares

        /// <summary>
        /// Turns an amount into at least 12 digits with two implied decimals: "12.5" has one digit
        /// after the point and becomes "12.50", then "1250", then "000000001250"; "100" gains ".00"
        /// and becomes "000000010000". Longer results are not cut.
        /// </summary>
        private string completar(string acomp)
        {
            string buffer = "";

            bool flagp = false;
            int figure = 0;
            for (int i = 0; i < acomp.Length; i++)
            {
                string r = acomp[i] + "";

                if (r.Equals("."))
                {
                    flagp = true;
                }

                if (flagp && !r.Equals("."))
                {
                    figure++;
                }

            }
            if (!flagp)
            {
                acomp = acomp + ".00";
            }

            if (figure == 1)
            {
                acomp = acomp + "0";
            }


            for (int i = 0; i < acomp.Length; i++)
            {
                string r = acomp[i] + "";

                if (!r.Equals("."))
                {
                    buffer = buffer + r;
                }
            }
            string buffer1 = buffer;
            if (buffer.Length < 12)
            {
                for (int i = buffer.Length; i < 12; i++)
                {
                    buffer1 = "0" + buffer1;
                }
            }

            return buffer1;

        }
        /// <summary>
        /// XOR of every character code; "AB" gives 0x41 ^ 0x42 = 0x03. Convert.ToByte throws
        /// OverflowException for a character above 255, so frames must stay within single-byte
        /// characters.
        /// </summary>
        public int LRC(string pack)
        {
            int LRC = 0;
            string tram = pack;
            for (int i = 0; i < tram.Length; i++)
            {
                char a = tram[i];
                LRC ^= Convert.ToByte(a);
            }
            return LRC;
        }
        /// <summary>
        /// Builds and sends the receipt frame: "U0101" followed by numbered fields, each a
        /// two-digit number, a two-digit length and its text, with the layout chosen by approval,
        /// entry mode, tip, arqc and leyendas. It then sends a fixed U0101 frame and a 6 byte.
        /// </summary>
        public void Impresion(string settingpinpad,
                string merleg1,
                string merleg2,
                string merleg3,
                string afil,
                string terex,
                string transaccion,
                string proname,
                string usuario,
                string card_number,
                string auth_code,
                string lote,
                string rrn,
                string recibo,
                string consumoe,
                string consumo,
                string propinae,
                string propina,
                string total,
                string plazos,
                string card_name,
                string terin,
                string trn_id,
                string msg_host,
                string arqc,
                string input,
                string msg,
                string leyendas
                )
        {


            String STX = this.comandoPinPad(2);
            string ETX = this.comandoPinPad(3);

            String buffF2 = "";
            string buffFCOR = "";
            int lrc = 0;

            // Byte 86 is LRC("U0101" + ETX): 0x55 ^ 0x30 = 0x65, ^ 0x31 = 0x54, ^ 0x30 = 0x64, ^
            // 0x31 = 0x55, ^ 0x03 = 0x56.
            buffFCOR = STX + "U0101" + ETX + this.comandoPinPad(86);

            Dictionary<string, string> propiedades = new Dictionary<string, string>();
            string puerto = "";
            
            settings settings = new settings();
            puerto = settings.Get("puertoCom");

            try
            {
                // The shared port is replaced here and stays open after a successful send; only
                // the failure path closes it.
                sp = this.isOpenPort(puerto, "19200",
                                                "Parity.None",
                            "8",
                            "StopBits.One"
                             );

                DateTime date = DateTime.Now;
                string dataLength1 = "";
                string dataLength2 = "";
                string dataLength3 = "";
                string dataLength4 = "";
                string dataLength5 = "";
                string dataLength6 = "";
                string dataLength8 = "";
                string dataLength9 = "";
                string dataLength10 = "";
                string dataLength11 = "";
                string dataLength12 = "";
                string dataLength13 = "";
                string dataLength14 = "";
                string dataLength15 = "";
                string dataLength16 = "";
                string dataLength18 = "";
                string dataLength19 = "";
                string dataLength20 = "";
                string msgLength = "";
                // Lengths under 10 get one leading zero, so a six-character merleg1 gives "06";
                // lengths of 100 or more produce three digits.
                if (merleg1.Length >= 10)
                    dataLength1 = merleg1.Length + "";
                else
                    dataLength1 = "0" + merleg1.Length;

                if (merleg2.Length >= 10)
                    dataLength2 = merleg2.Length + "";
                else
                    dataLength2 = "0" + merleg2.Length;


                if (merleg3.Length >= 10)
                    dataLength3 = merleg3.Length + "";
                else
                    dataLength3 = "0" + merleg3.Length;

                // The space padding keeps the lengths of afil and terex at 10 or more, which is
                // why their lengths get no zero prefix.
                afil = "                         " + afil;
                terex = "                    " + terex;

                dataLength4 = afil.Length + "";

                dataLength5 = terex.Length + "";


                if (usuario.Length >= 10)
                    dataLength6 = usuario.Length + "";
                else
                    dataLength6 = "0" + usuario.Length;

                if (auth_code.Length >= 10)
                    dataLength8 = auth_code.Length + "";
                else
                    dataLength8 = "0" + auth_code.Length;

                if (lote.Length >= 10)
                    dataLength9 = lote.Length + "";
                else
                    dataLength9 = "0" + lote.Length;

                // rrn and recibo are padded before their lengths are taken, so the sent lengths
                // include the spaces.
                rrn = "        " + rrn;

                recibo = "        " + recibo;

                if (rrn.Length >= 10)
                    dataLength10 = rrn.Length + "";
                else
                    dataLength10 = "0" + rrn.Length;

                if (recibo.Length >= 10)
                    dataLength11 = recibo.Length + "";
                else
                    dataLength11 = "0" + recibo.Length;

                if (consumoe.Length >= 10)
                    dataLength12 = consumoe.Length + "";
                else
                    dataLength12 = "0" + consumoe.Length;

                if (consumo.Length >= 10)
                    dataLength13 = consumo.Length + "";
                else
                    dataLength13 = "0" + consumo.Length;

                if (propinae.Length >= 10)
                    dataLength14 = propinae.Length + "";
                else
                    dataLength14 = "0" + propinae.Length;

                if (propina.Length >= 10)
                    dataLength15 = propina.Length + "";
                else
                    dataLength15 = "0" + propina.Length;

                if (total.Length >= 10)
                    dataLength16 = total.Length + "";
                else
                    dataLength16 = "0" + total.Length;

                if (card_name.Length >= 10)
                    dataLength18 = card_name.Length + "";
                else
                    dataLength18 = "0" + card_name.Length;

                if (terin.Length >= 10)
                    dataLength19 = terin.Length + "";
                else
                    dataLength19 = "0" + terin.Length;

                string dataLength21 = "";
                if (proname.Length >= 10)
                    dataLength21 = proname.Length + "";
                else
                    dataLength21 = "0" + proname.Length;

                if (trn_id.Length >= 10)
                    dataLength20 = trn_id.Length + "";
                else
                    dataLength20 = "0" + trn_id.Length;

                if (msg.Length >= 10)
                    msgLength = msg.Length + "";
                else
                    msgLength = "0" + msg.Length;

                string transLength = "";

                if (transaccion.Length >= 10)
                    transLength = transaccion.Length + "";
                else
                    transLength = "0" + transaccion.Length;

                string tusuarioLength = "";

                // The static tusuario is rewritten on each call, with its length sent as "07" or
                // "08".
                if (usuario.Equals(""))
                {


                    tusuarioLength = "07";
                    tusuario = "       ";

                }
                else
                {
                    tusuarioLength = "08";
                    tusuario = "USUARIO ";
                }

                string ttotalLength = "";
                // ttotal has seven characters, giving "07".
                ttotalLength = "0" + ttotal.Length;
                System.Console.WriteLine("13" + dataLength6 + usuario);

                // A non-empty auth_code selects an approved layout; entry modes 1, 3, 7 and 8 mark
                // field 15 with "%", and mode 2 below uses "#". Each approved layout has variants
                // by whether propina is longer than one character or empty and whether arqc is
                // present.
                if (auth_code.Length > 0)//aprobado
                {
                    if (input.Equals("1") || input.Equals("3") || input.Equals("7") || input.Equals("8"))//banda
                    {
                        if (leyendas.Equals("1"))
                        {
                            if (propina.Length > 1 && arqc.Length > 0)
                            {
                                // Field 07 is "07" + "10" + the date as dd-MM-yyyy, ten
                                // characters, and field 08 is "08" + "08" + HH:mm:ss. With
                                // leyendas "1", fields 35 to 41 carry the fixed legend lines and
                                // field 43 carries arqc with its own length.
                                buffF2 = "U010101" + dataLength1 + merleg1 +
                                        "02" + dataLength2 + merleg2 +
                                        "03" + dataLength3 + merleg3 +
                                        "04" + dataLength4 + afil +
                                        "05" + dataLength5 + terex +
                                        "06" + msgLength + msg +
                                        "07" + "10" + date.ToString("dd-MM-yyyy") +
                                        "08" + "08" + date.ToString("HH:mm:ss") +
                                        "09" + transLength +
                                        transaccion +
                                        "10" + "08" + "APROBADA" +
                                        "11" + dataLength21 +
                                        proname +
                                        "12" + tusuarioLength + tusuario +
                                        "13" + dataLength6 + usuario +
                                        "14" + ttar.Length + ttar +
                                        "15" + "01" + "%" +
                                        "16" + tast.Length + tast +
                                        "17" + "0" + 4 + card_number +
                                        "18" + tauto.Length + tauto +
                                        "19" + dataLength8 + auth_code +
                                        "20" + dataLength9 + lote +
                                        "21" + dataLength10 + rrn +
                                        "22" + dataLength11 + recibo +
                                        "23" + dataLength12 + consumoe +
                                        "24" + dataLength13 + consumo +
                                        "25" + dataLength14 + propinae +
                                        "26" + dataLength15 + propina +
                                        "27" + ttotalLength + ttotal +
                                        "28" + dataLength16 + total +
                                        "29" + plazos.Length + plazos +
                                        "30" + linea.Length + linea +
                                        "31" + dataLength18 + card_name +
                                        "32" + dataLength19 + terin +
                                        "33" + dataLength9 + lote +
                                        "34" + dataLength20 + trn_id +
                                        "3526" + comp1 +
                                        "3626" + comp2 +
                                        "3726" + comp3 +
                                        "3826" + comp4 +
                                        "3927" + comp5 +
                                        "4026" + comp6 +
                                        "4126" + comp7 +
                                        "42" + linea.Length + linea + "43" + arqc.Length + arqc + ETX;

                            }
                            else if (propina.Length > 1 && arqc.Length == 0)
                            {
                                // Same layout, with field 43 sent as "4301 ", a single space,
                                // because arqc is empty.
                                buffF2 = "U010101" + dataLength1 + merleg1 +
                                        "02" + dataLength2 + merleg2 +
                                        "03" + dataLength3 + merleg3 +
                                        "04" + dataLength4 + afil +
                                        "05" + dataLength5 + terex +
                                        "06" + msgLength + msg +
                                        "07" + "10" + date.ToString("dd-MM-yyyy") +
                                        "08" + "08" + date.ToString("HH:mm:ss") +
                                        "09" + transLength +
                                        transaccion +
                                        "10" + "08" + "APROBADA" +
                                        "11" + dataLength21 +
                                        proname +
                                        "12" + tusuarioLength + tusuario +
                                        "13" + dataLength6 + usuario +
                                        "14" + ttar.Length + ttar +
                                        "15" + "01" + "%" +
                                        "16" + tast.Length + tast +
                                        "17" + "0" + card_number.Length + card_number +
                                        "18" + tauto.Length + tauto +
                                        "19" + dataLength8 + auth_code +
                                        "20" + dataLength9 + lote +
                                        "21" + dataLength10 + rrn +
                                        "22" + dataLength11 + recibo +
                                        "23" + dataLength12 + consumoe +
                                        "24" + dataLength13 + consumo +
                                        "25" + dataLength14 + propinae +
                                        "26" + dataLength15 + propina +
                                        "27" + ttotalLength + ttotal +
                                        "28" + dataLength16 + total +
                                        "29" + plazos.Length + plazos +
                                        "30" + linea.Length + linea +
                                        "31" + dataLength18 + card_name +
                                        "32" + dataLength19 + terin +
                                        "33" + dataLength9 + lote +
                                        "34" + dataLength20 + trn_id +
                                        "3526" + comp1 +
                                        "3626" + comp2 +
                                        "3726" + comp3 +
                                        "3826" + comp4 +
                                        "3927" + comp5 +
                                        "4026" + comp6 +
                                        "4126" + comp7 +
                                        "42" + linea.Length + linea + "4301 " + ETX;


                            }
                            else if (propina.Length == 0 && arqc.Length > 0)
                            {
                                // Without a tip, fields 23 to 26 each carry a single space with
                                // length 01.
                                buffF2 = "U010101" + dataLength1 + merleg1 +
                                        "02" + dataLength2 + merleg2 +
                                        "03" + dataLength3 + merleg3 +
                                        "04" + dataLength4 + afil +
                                        "05" + dataLength5 + terex +
                                        "06" + msgLength + msg +
                                        "07" + "10" + date.ToString("dd-MM-yyyy") +
                                        "08" + "08" + date.ToString("HH:mm:ss") +
                                        "09" + transLength +
                                        transaccion +
                                        "10" + "08" + "APROBADA" +
                                        "11" + dataLength21 +
                                        proname +
                                        "12" + tusuarioLength + tusuario +
                                        "13" + dataLength6 + usuario +
                                        "14" + ttar.Length + ttar +
                                        "15" + "01" + "%" +
                                        "16" + tast.Length + tast +
                                        "17" + "0" + card_number.Length + card_number +
                                        "18" + tauto.Length + tauto +
                                        "19" + dataLength8 + auth_code +
                                        "20" + dataLength9 + lote +
                                        "21" + dataLength10 + rrn +
                                        "22" + dataLength11 + recibo +
                                        "23" + "01 " + 
                                        "24" + "01 " + 
                                        "25" + "01 " + 
                                        "26" + "01 " + 
                                        "27" + ttotalLength + ttotal +
                                        "28" + dataLength16 + total +
                                        "29" + plazos.Length + plazos +
                                        "30" + linea.Length + linea +
                                        "31" + dataLength18 + card_name +
                                        "32" + dataLength19 + terin +
                                        "33" + dataLength9 + lote +
                                        "34" + dataLength20 + trn_id +
                                        "3526" + comp1 +
                                        "3626" + comp2 +
                                        "3726" + comp3 +
                                        "3826" + comp4 +
                                        "3927" + comp5 +
                                        "4026" + comp6 +
                                        "4126" + comp7 +
                                        "42" + linea.Length + linea + "43" + arqc.Length + arqc + ETX;


                            }
                            else if (propina.Length == 0 && arqc.Length == 0)
                            {
                                buffF2 = "U010101" + dataLength1 + merleg1 +
                                        "02" + dataLength2 + merleg2 +
                                        "03" + dataLength3 + merleg3 +
                                        "04" + dataLength4 + afil +
                                        "05" + dataLength5 + terex +
                                        "06" + msgLength + msg +
                                        "07" + "10" + date.ToString("dd-MM-yyyy") +
                                        "08" + "08" + date.ToString("HH:mm:ss") +
                                        "09" + transLength +
                                        transaccion +
                                        "10" + "08" + "APROBADA" +
                                        "11" + dataLength21 +
                                        proname +
                                        "12" + tusuarioLength + tusuario +
                                        "13" + dataLength6 + usuario +
                                        "14" + ttar.Length + ttar +
                                        "15" + "01" + "%" +
                                        "16" + tast.Length + tast +
                                        "17" + "0" + card_number.Length + card_number +
                                        "18" + tauto.Length + tauto +
                                        "19" + dataLength8 + auth_code +
                                        "20" + dataLength9 + lote +
                                        "21" + dataLength10 + rrn +
                                        "22" + dataLength11 + recibo +
                                        "23" + "01 " +
                                        "24" + "01 " +
                                        "25" + "01 " +
                                        "26" + "01 " +
                                        "27" + ttotalLength + ttotal +
                                        "28" + dataLength16 + total +
                                        "29" + plazos.Length + plazos +
                                        "30" + linea.Length + linea +
                                        "31" + dataLength18 + card_name +
                                        "32" + dataLength19 + terin +
                                        "33" + dataLength9 + lote +
                                        "34" + dataLength20 + trn_id +
                                        "3526" + comp1 +
                                        "3626" + comp2 +
                                        "3726" + comp3 +
                                        "3826" + comp4 +
                                        "3927" + comp5 +
                                        "4026" + comp6 +
                                        "4126" + comp7 +
                                        "42" + linea.Length + linea + "4301 " + ETX;
                            }
                            
                        }
                        else
                        {
                            // These locals shadow the static legend strings with empty ones, so
                            // fields 36 to 41 go out with length 00; when arqc is present it moves
                            // into field 35, and field 43 is sent with length 00.
                            string comp7 = "" , comp6 = "", comp5 = "", comp4 = "", comp3 = "", comp2 = "", comp1 = "";

                            if (propina.Length > 1 && arqc.Length > 0)
                            {
                                comp1 = arqc;
                                buffF2 = "U010101" + dataLength1 + merleg1 +
                                        "02" + dataLength2 + merleg2 +
                                        "03" + dataLength3 + merleg3 +
                                        "04" + dataLength4 + afil +
                                        "05" + dataLength5 + terex +
                                        "06" + msgLength + msg +
                                        "07" + "10" + date.ToString("dd-MM-yyyy") +
                                        "08" + "08" + date.ToString("HH:mm:ss") +
                                        "09" + transLength +
                                        transaccion +
                                        "10" + "08" + "APROBADA" +
                                        "11" + dataLength21 +
                                        proname +
                                        "12" + tusuarioLength + tusuario +
                                        "13" + dataLength6 + usuario +
                                        "14" + ttar.Length + ttar +
                                        "15" + "01" + "%" +
                                        "16" + tast.Length + tast +
                                        "17" + "0" + 4 + card_number +
                                        "18" + tauto.Length + tauto +
                                        "19" + dataLength8 + auth_code +
                                        "20" + dataLength9 + lote +
                                        "21" + dataLength10 + rrn +
                                        "22" + dataLength11 + recibo +
                                        "23" + dataLength12 + consumoe +
                                        "24" + dataLength13 + consumo +
                                        "25" + dataLength14 + propinae +
                                        "26" + dataLength15 + propina +
                                        "27" + ttotalLength + ttotal +
                                        "28" + dataLength16 + total +
                                        "29" + plazos.Length + plazos +
                                        "30" + linea.Length + linea +
                                        "31" + dataLength18 + card_name +
                                        "32" + dataLength19 + terin +
                                        "33" + dataLength9 + lote +
                                        "34" + dataLength20 + trn_id +
                                        "35" + arqc.Length + comp1 +
                                        "3600" + comp2 +
                                        "3700" + comp3 +
                                        "3800" + comp4 +
                                        "3900" + comp5 +
                                        "4000" + comp6 +
                                        "4100" + comp7 +
                                        "42" + "0043" + "00" + ETX;

                            }
                            else if (propina.Length > 1 && arqc.Length == 0)
                            {
                                buffF2 = "U010101" + dataLength1 + merleg1 +
                                        "02" + dataLength2 + merleg2 +
                                        "03" + dataLength3 + merleg3 +
                                        "04" + dataLength4 + afil +
                                        "05" + dataLength5 + terex +
                                        "06" + msgLength + msg +
                                        "07" + "10" + date.ToString("dd-MM-yyyy") +
                                        "08" + "08" + date.ToString("HH:mm:ss") +
                                        "09" + transLength +
                                        transaccion +
                                        "10" + "08" + "APROBADA" +
                                        "11" + dataLength21 +
                                        proname +
                                        "12" + tusuarioLength + tusuario +
                                        "13" + dataLength6 + usuario +
                                        "14" + ttar.Length + ttar +
                                        "15" + "01" + "%" +
                                        "16" + tast.Length + tast +
                                        "17" + "0" + card_number.Length + card_number +
                                        "18" + tauto.Length + tauto +
                                        "19" + dataLength8 + auth_code +
                                        "20" + dataLength9 + lote +
                                        "21" + dataLength10 + rrn +
                                        "22" + dataLength11 + recibo +
                                        "23" + dataLength12 + consumoe +
                                        "24" + dataLength13 + consumo +
                                        "25" + dataLength14 + propinae +
                                        "26" + dataLength15 + propina +
                                        "27" + ttotalLength + ttotal +
                                        "28" + dataLength16 + total +
                                        "29" + plazos.Length + plazos +
                                        "30" + linea.Length + linea +
                                        "31" + dataLength18 + card_name +
                                        "32" + dataLength19 + terin +
                                        "33" + dataLength9 + lote +
                                        "34" + dataLength20 + trn_id +
                                        "3500" + comp1 +
                                        "3600" + comp2 +
                                        "3700" + comp3 +
                                        "3800" + comp4 +
                                        "3900" + comp5 +
                                        "4000" + comp6 +
                                        "4100" + comp7 +
                                        "42" + "004301 " + ETX;
                            }
                            else if (propina.Length == 0 && arqc.Length > 0)
                            {
                                comp1 = arqc;
                                buffF2 = "U010101" + dataLength1 + merleg1 +
                                        "02" + dataLength2 + merleg2 +
                                        "03" + dataLength3 + merleg3 +
                                        "04" + dataLength4 + afil +
                                        "05" + dataLength5 + terex +
                                        "06" + msgLength + msg +
                                        "07" + "10" + date.ToString("dd-MM-yyyy") +
                                        "08" + "08" + date.ToString("HH:mm:ss") +
                                        "09" + transLength +
                                        transaccion +
                                        "10" + "08" + "APROBADA" +
                                        "11" + dataLength21 +
                                        proname +
                                        "12" + tusuarioLength + tusuario +
                                        "13" + dataLength6 + usuario +
                                        "14" + ttar.Length + ttar +
                                        "15" + "01" + "%" +
                                        "16" + tast.Length + tast +
                                        "17" + "0" + card_number.Length + card_number +
                                        "18" + tauto.Length + tauto +
                                        "19" + dataLength8 + auth_code +
                                        "20" + dataLength9 + lote +
                                        "21" + dataLength10 + rrn +
                                        "22" + dataLength11 + recibo +
                                        "23" + "01 " +
                                        "24" + "01 " +
                                        "25" + "01 " +
                                        "26" + "01 " +
                                        "27" + ttotalLength + ttotal +
                                        "28" + dataLength16 + total +
                                        "29" + plazos.Length + plazos +
                                        "30" + linea.Length + linea +
                                        "31" + dataLength18 + card_name +
                                        "32" + dataLength19 + terin +
                                        "33" + dataLength9 + lote +
                                        "34" + dataLength20 + trn_id +
                                        "35" + arqc.Length + comp1 +
                                        "3600" + comp2 +
                                        "3700" + comp3 +
                                        "3800" + comp4 +
                                        "3900" + comp5 +
                                        "4000" + comp6 +
                                        "4100" + comp7 +
                                        "42" + "0043" + "00" + ETX;

                            }
                            else if (propina.Length == 0 && arqc.Length == 0)
                            {
                                buffF2 = "U010101" + dataLength1 + merleg1 +
                                        "02" + dataLength2 + merleg2 +
                                        "03" + dataLength3 + merleg3 +
                                        "04" + dataLength4 + afil +
                                        "05" + dataLength5 + terex +
                                        "06" + msgLength + msg +
                                        "07" + "10" + date.ToString("dd-MM-yyyy") +
                                        "08" + "08" + date.ToString("HH:mm:ss") +
                                        "09" + transLength +
                                        transaccion +
                                        "10" + "08" + "APROBADA" +
                                        "11" + dataLength21 +
                                        proname +
                                        "12" + tusuarioLength + tusuario +
                                        "13" + dataLength6 + usuario +
                                        "14" + ttar.Length + ttar +
                                        "15" + "01" + "%" +
                                        "16" + tast.Length + tast +
                                        "17" + "0" + card_number.Length + card_number +
                                        "18" + tauto.Length + tauto +
                                        "19" + dataLength8 + auth_code +
                                        "20" + dataLength9 + lote +
                                        "21" + dataLength10 + rrn +
                                        "22" + dataLength11 + recibo +
                                        "23" + "01 " +
                                        "24" + "01 " +
                                        "25" + "01 " +
                                        "26" + "01 " +
                                        "27" + ttotalLength + ttotal +
                                        "28" + dataLength16 + total +
                                        "29" + plazos.Length + plazos +
                                        "30" + linea.Length + linea +
                                        "31" + dataLength18 + card_name +
                                        "32" + dataLength19 + terin +
                                        "33" + dataLength9 + lote +
                                        "34" + dataLength20 + trn_id +
                                        "3500" + comp1 +
                                        "3600" + comp2 +
                                        "3700" + comp3 +
                                        "3800" + comp4 +
                                        "3900" + comp5 +
                                        "4000" + comp6 +
                                        "4100" + comp7 +
                                        "42" + "004301 " + ETX;
                            }
                        }
                    }
                }

                // Entry mode 2 uses this layout with "#" in field 15 and always prints the legend
                // lines, whatever leyendas holds.
                if (auth_code.Length > 0 && input.Equals("2"))//aprobado manual
                {
                    if (propina.Length > 1 && arqc.Length > 0)
                    {
                        buffF2 = "U010101" + dataLength1 + merleg1 +
                                "02" + dataLength2 + merleg2 +
                                "03" + dataLength3 + merleg3 +
                                "04" + dataLength4 + afil +
                                "05" + dataLength5 + terex +
                                "06" + msgLength + msg +
                                "07" + "10" + date.ToString("dd-MM-yyyy") +
                                "08" + "08" + date.ToString("HH:mm:ss") +
                                "09" + transLength +
                                transaccion +
                                "10" + "08" + "APROBADA" +
                                "11" + dataLength21 +
                                proname +
                                "12" + tusuarioLength + tusuario +
                                "13" + dataLength6 + usuario +
                                "14" + ttar.Length + ttar +
                                "15" + "01" + "#" +
                                "16" + tast.Length + tast +
                                "17" + "0" + card_number.Length + card_number +
                                "18" + tauto.Length + tauto +
                                "19" + dataLength8 + auth_code +
                                "20" + dataLength9 + lote +
                                "21" + dataLength10 + rrn +
                                "22" + dataLength11 + recibo +
                                "23" + dataLength12 + consumoe +
                                "24" + dataLength13 + consumo +
                                "25" + dataLength14 + propinae +
                                "26" + dataLength15 + propina +
                                "27" + ttotalLength + ttotal +
                                "28" + dataLength16 + total +
                                "29" + plazos.Length + plazos +
                                "30" + linea.Length + linea +
                                "31" + dataLength18 + card_name +
                                "32" + dataLength19 + terin +
                                "33" + dataLength9 + lote +
                                "34" + dataLength20 + trn_id +
                                "3526" + comp1 +
                                "3626" + comp2 +
                                "3726" + comp3 +
                                "3826" + comp4 +
                                "3927" + comp5 +
                                "4026" + comp6 +
                                "4126" + comp7 +
                                "42" + linea.Length + linea + "43" + arqc.Length + arqc + ETX;
                    }
                    else if (propina.Length > 1 && arqc.Length == 0)
                    {
                        buffF2 = "U010101" + dataLength1 + merleg1 +
                                "02" + dataLength2 + merleg2 +
                                "03" + dataLength3 + merleg3 +
                                "04" + dataLength4 + afil +
                                "05" + dataLength5 + terex +
                                "06" + msgLength + msg +
                                "07" + "10" + date.ToString("dd-MM-yyyy") +
                                "08" + "08" + date.ToString("HH:mm:ss") +
                                "09" + transLength +
                                transaccion +
                                "10" + "08" + "APROBADA" +
                                "11" + dataLength21 +
                                proname +
                                "12" + tusuarioLength + tusuario +
                                "13" + dataLength6 + usuario +
                                "14" + ttar.Length + ttar +
                                "15" + "01" + "#" +
                                "16" + tast.Length + tast +
                                "17" + "0" + card_number.Length + card_number +
                                "18" + tauto.Length + tauto +
                                "19" + dataLength8 + auth_code +
                                "20" + dataLength9 + lote +
                                "21" + dataLength10 + rrn +
                                "22" + dataLength11 + recibo +
                                "23" + dataLength12 + consumoe +
                                "24" + dataLength13 + consumo +
                                "25" + dataLength14 + propinae +
                                "26" + dataLength15 + propina +
                                "27" + ttotalLength + ttotal +
                                "28" + dataLength16 + total +
                                "29" + plazos.Length + plazos +
                                "30" + linea.Length + linea +
                                "31" + dataLength18 + card_name +
                                "32" + dataLength19 + terin +
                                "33" + dataLength9 + lote +
                                "34" + dataLength20 + trn_id +
                                "3526" + comp1 +
                                "3626" + comp2 +
                                "3726" + comp3 +
                                "3826" + comp4 +
                                "3927" + comp5 +
                                "4026" + comp6 +
                                "4126" + comp7 +
                                "42" + linea.Length + linea + "4301 " + ETX;


                    }
                    else if (propina.Length == 0 && arqc.Length > 0)
                    {
                        buffF2 = "U010101" + dataLength1 + merleg1 +
                                "02" + dataLength2 + merleg2 +
                                "03" + dataLength3 + merleg3 +
                                "04" + dataLength4 + afil +
                                "05" + dataLength5 + terex +
                                "06" + msgLength + msg +
                                "07" + "10" + date.ToString("dd-MM-yyyy") +
                                "08" + "08" + date.ToString("HH:mm:ss") +
                                "09" + transLength +
                                transaccion +
                                "10" + "08" + "APROBADA" +
                                "11" + dataLength21 +
                                proname +
                                "12" + tusuarioLength + tusuario +
                                "13" + dataLength6 + usuario +
                                "14" + ttar.Length + ttar +
                                "15" + "01" + "#" +
                                "16" + tast.Length + tast +
                                "17" + "0" + card_number.Length + card_number +
                                "18" + tauto.Length + tauto +
                                "19" + dataLength8 + auth_code +
                                "20" + dataLength9 + lote +
                                "21" + dataLength10 + rrn +
                                "22" + dataLength11 + recibo +
                                "23" + "01 " +
                                "24" + "01 " +
                                "25" + "01 " +
                                "26" + "01 " +
                                "27" + ttotalLength + ttotal +
                                "28" + dataLength16 + total +
                                "29" + plazos.Length + plazos +
                                "30" + linea.Length + linea +
                                "31" + dataLength18 + card_name +
                                "32" + dataLength19 + terin +
                                "33" + dataLength9 + lote +
                                "34" + dataLength20 + trn_id +
                                "3526" + comp1 +
                                "3626" + comp2 +
                                "3726" + comp3 +
                                "3826" + comp4 +
                                "3927" + comp5 +
                                "4026" + comp6 +
                                "4126" + comp7 +
                                "42" + linea.Length + linea + "43" + arqc.Length + arqc + ETX;

                    }
                    else if (propina.Length == 0 && arqc.Length == 0)
                    {
                        buffF2 = "U010101" + dataLength1 + merleg1 +
                                "02" + dataLength2 + merleg2 +
                                "03" + dataLength3 + merleg3 +
                                "04" + dataLength4 + afil +
                                "05" + dataLength5 + terex +
                                "06" + msgLength + msg +
                                "07" + "10" + date.ToString("dd-MM-yyyy") +
                                "08" + "08" + date.ToString("HH:mm:ss") +
                                "09" + transLength +
                                transaccion +
                                "10" + "08" + "APROBADA" +
                                "11" + dataLength21 +
                                proname +
                                "12" + tusuarioLength + tusuario +
                                "13" + dataLength6 + usuario +
                                "14" + ttar.Length + ttar +
                                "15" + "01" + "#" +
                                "16" + tast.Length + tast +
                                "17" + "0" + card_number.Length + card_number +
                                "18" + tauto.Length + tauto +
                                "19" + dataLength8 + auth_code +
                                "20" + dataLength9 + lote +
                                "21" + dataLength10 + rrn +
                                "22" + dataLength11 + recibo +
                                "23" + "01 " +
                                "24" + "01 " +
                                "25" + "01 " +
                                "26" + "01 " +
                                "27" + ttotalLength + ttotal +
                                "28" + dataLength16 + total +
                                "29" + plazos.Length + plazos +
                                "30" + linea.Length + linea +
                                "31" + dataLength18 + card_name +
                                "32" + dataLength19 + terin +
                                "33" + dataLength9 + lote +
                                "34" + dataLength20 + trn_id +
                                "3526" + comp1 +
                                "3626" + comp2 +
                                "3726" + comp3 +
                                "3826" + comp4 +
                                "3927" + comp5 +
                                "4026" + comp6 +
                                "4126" + comp7 +
                                "42" + linea.Length + linea + "4301 " + ETX;

                    }

                }

                // Declined layout: fields 09 to 43 carry a single space each, except field 14,
                // which repeats msg with the same two-digit length as field 06.
                if (auth_code.Length == 0)//no aprobado
                {
                    string dataLength22 = "";
                    if (msg.Length >= 10)
                        dataLength22 = msg.Length + "";
                    else
                        dataLength22 = "0" + msg.Length;
                    
                    buffF2 = "U010101" + dataLength1 + merleg1 +
                    "02" + dataLength2 + merleg2 +
                    "03" + dataLength3 + merleg3 +
                    "04" + dataLength4 + afil +
                    "05" + dataLength5 + terex +
                    "06" + msgLength + msg +
                    "07" + "10" + date.ToString("dd-MM-yyyy") +
                    "08" + "08" + date.ToString("HH:mm:ss") +
                    "09" + "01 " +
                    "10" + "01 " +
                    "11" + "01 " +
                    "12" + "01 " +
                    "13" + "01 " +
                    "14" + dataLength22 + msg +
                    "15" + "01 " +
                    "16" + "01 " +
                    "17" + "01 " +
                    "18" + "01 " +
                    "19" + "01 " +
                    "20" + "01 " +
                    "21" + "01 " +
                    "22" + "01 " +
                    "23" + "01 " +
                    "24" + "01 " +
                    "25" + "01 " +
                    "26" + "01 " +
                    "27" + "01 " +
                    "28" + "01 " +
                    "29" + "01 " +
                    "30" + "01 " +
                    "31" + "01 " +
                    "32" + "01 " +
                    "33" + "01 " +
                    "34" + "01 " +
                    "35" + "01 " +
                    "36" + "01 " +
                    "37" + "01 " +
                    "38" + "01 " +
                    "39" + "01 " +
                    "40" + "01 " +
                    "41" + "01 " +
                    "42" + "01 " +
                    "43" + "01 " + ETX;
                }
                // The checksum covers buffF2, including its ETX, but not the STX written in front.
                lrc = LRC(buffF2);
                System.Console.WriteLine("Impresion de boucher "+buffF2);
                try
                {
                    sp.Write(STX + buffF2 + this.comandoPinPad(lrc));
                    
                    System.Threading.Thread.Sleep(1000);

                    // After a one-second pause the fixed U0101 frame follows, then a 6 byte three
                    // seconds later.
                    sp.Write(buffFCOR);
                    System.Threading.Thread.Sleep(3000);
                    sp.Write(this.comandoPinPad(6));
                }
                catch (Exception ex)
                {
                    // Send failures are swallowed here and leave the port open; only failures
                    // before this block reach the outer catch that closes it.
                    ex.ToString();
                }
                
            }
            catch
            {
                System.Threading.Thread.Sleep(1000);
                if (sp != null)
                {
                    this.ClosePort();
                    sp.Dispose();
                }

            }
        }

        #endregion Aux 

        /// <summary>
        /// Returns ProductVersion from the version resource of the file this assembly was loaded
        /// from.
        /// </summary>
        public static string version()
        {

            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
        }

        /// <summary>
        /// Only "IG" and "VF" change the CC1 frame that sendCC1 builds; any other value keeps the
        /// default layout. The value belongs to this instance, unlike the static card fields and
        /// port.
        /// </summary>
        public void setIngenico(string pinpad)
        {
            ingenico = pinpad;
        }
    }
}
