/*
 * Runs the SylaRix payment code two ways. RelayFixture starts RelaySinPantallas.exe under mono in
 * a copied folder whose AppConfig.xml points it at a PaymentHost on free ports, and RelayTests
 * send it framed requests over TCP. HostFixture starts a PaymentHost and a Terminal on a pty and
 * moves the program folder seen through argv[0]. SylaRixTests then call Caltazo, funcionesPinpad
 * and GPAY in-process: Sesion logs in, Operar runs one operation per call and Campo reads the
 * answer's &-separated fields. Before each SylaRixTests test, Coloca restores the configuration
 * files.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using CaltaZo.Data.Layer;
using PinpadTerminal;
using SylaRix;
using talnero;
using Xunit;
using transacciones = SylaRix.funcionesPinpad.transacciones;

namespace SylaRixTests
{
    /// <summary>Free loopback ports for the stand-ins and the relay (other test runs may hold the defaults).</summary>
    static class Puertos
    {
        public static int Libre()
        {
            // Port 0 makes the OS pick a free port, which is read back and released so the caller
            // can bind it.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }

    /// <summary>
    /// The relay program (015, RelaySinPantallas.exe) as it is started: its own folder (a copy of its
    /// build output with the shipped AppConfig.xml / ConfigCVL.xml), LANG=es_MX.UTF-8, MONO_IOMAP=all,
    /// its socket on a free port, HOST:PORT pointed at the GPAY stand-in.
    /// </summary>
    public class RelayFixture : IDisposable
    {
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        readonly PaymentHost.PaymentHost host = new PaymentHost.PaymentHost();
        readonly Process relay;
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "relay-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        /// <summary>
        /// HostPort is where the PaymentHost listens and the relay connects; Port is where the
        /// relay listens and Envia connects.
        /// </summary>
        public readonly int HostPort = Puertos.Libre(), Port = Puertos.Libre();

        public RelayFixture()
        {
            Directory.CreateDirectory(Dir);
            // Only .dll, .exe and .config files are copied; ConfigCVL.xml is copied by itself, and
            // AppConfig.xml is written from the shipped copy below.
            foreach (string f in Directory.GetFiles(Bin))
                if (f.EndsWith(".dll") || f.EndsWith(".exe") || f.EndsWith(".config")) File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
            File.Copy(Path.Combine(Bin, "ConfigCVL.xml"), Path.Combine(Dir, "ConfigCVL.xml"));
            XDocument cfg = XDocument.Load(Path.Combine(Bin, "SylaRixConfig", "AppConfig.xml"));
            // SetElementValue replaces the element's value or adds the element, so PORT sends the
            // relay to the host and socketPort sets the relay's own listening port.
            cfg.Root.SetElementValue("PORT", HostPort);
            cfg.Root.SetElementValue("socketPort", Port);
            cfg.Save(Path.Combine(Dir, "AppConfig.xml"));
            // The host starts before the relay so it is listening when the relay connects; its
            // second port is another free one.
            host.Start(HostPort, Puertos.Libre());
            ProcessStartInfo psi = new ProcessStartInfo("mono", "RelaySinPantallas.exe") { UseShellExecute = false, WorkingDirectory = Dir, RedirectStandardOutput = true };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["LANG"] = "es_MX.UTF-8";
            // Started without a shell so standard output can be redirected and the ready line
            // read.
            relay = Process.Start(psi);
            string linea = relay.StandardOutput.ReadLine();
            if (linea == null || !linea.StartsWith("RelaySinPantallas escuchando en 127.0.0.1:" + Port)) { Dispose(); Assert.True(false, "El relay no arrancó: " + linea); }
            // The rest of the output is copied into Stream.Null in the background so a full output
            // pipe does not stall the relay.
            relay.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
        }

        /// <summary>Sends one framed request as 009's EvoPaymentsProvider does and reads the answer to the end.</summary>
        public string Envia(string payload)
        {
            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
            using (TcpClient c = new TcpClient("127.0.0.1", Port))
            {
                NetworkStream s = c.GetStream();
                // The frame is a four-digit length that counts itself and the pipe, then "|" and
                // the payload: dcs_form=SHOWCONF (17 characters) goes out as
                // 0022|dcs_form=SHOWCONF.
                byte[] req = latin1.GetBytes((payload.Length + 5).ToString("0000") + "|" + payload);
                s.Write(req, 0, req.Length);
                s.ReadTimeout = 60000;
                MemoryStream ms = new MemoryStream();
                // CopyTo reads until the relay closes the connection, so the whole answer is
                // returned; a relay that sends nothing for 60 s makes the read throw.
                s.CopyTo(ms);
                return latin1.GetString(ms.ToArray());
            }
        }

        public void Dispose()
        {
            // The relay is killed if still running and waited for before the host stops and its
            // folder is deleted.
            if (!relay.HasExited) relay.Kill();
            relay.WaitForExit();
            host.Stop();
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>Every relay job through the running relay program.</summary>
    public class RelayTests : IClassFixture<RelayFixture>
    {
        readonly RelayFixture relay;
        public RelayTests(RelayFixture fixture) { relay = fixture; }

        // Card operations (and key init) log in first: the stand-in refuses the registration key.
        [Theory]
        [InlineData("T060S000|trn_cur_id1=484|trn_amount=10.50|trn_tip_amount=0")]
        [InlineData("NoShow|trn_cur_id1=484|trn_amount=10.50")]
        [InlineData("DAdelantado|trn_cur_id1=484|trn_amount=10.50")]
        [InlineData("Devolucion|trn_cur_id1=484|trn_amount=10.50|trn_orig_id=1000|trn_auth_code=100000")]
        [InlineData("CheckIn|trn_cur_id1=484|trn_amount=10.50|trn_key=101")]
        [InlineData("T120S000|trn_cur_id1=484|trn_orig_id=1000")]
        [InlineData("CheckOut|trn_cur_id1=484|trn_amount=10.50|trn_key=101")]
        [InlineData("SalidaExpress|trn_cur_id1=484|trn_amount=10.50|trn_key=101")]
        [InlineData("Ajuste|trn_cur_id1=484|trn_amount=10.50|trn_tip_amount=1|trn_orig_id=1000")]
        [InlineData("CancelacionCheckIn|trn_cur_id1=484|trn_key=101")]
        [InlineData("AjusteCheckOut|trn_cur_id1=484|trn_amount=10.50|trn_key=101|trn_orig_id=1000")]
        [InlineData("Reautorizacion|trn_cur_id1=484|trn_amount=10.50|trn_key=101")]
        [InlineData("CambioDeCuarto|trn_cur_id1=484|trn_key=101|trn_new_room=102")]
        [InlineData("Reverso|trn_cur_id1=484")]
        [InlineData("PRINT|trn_cur_id1=484|trn_orig_id=1000")]
        [InlineData("Reimp060|trn_cur_id1=484|trn_referencia_1=A1")]
        [InlineData("INIKEY")]
        public void CardOperationsEndAtTheRegistrationKeyRefusal(string peticion)
        {
            // Each operation, key init included, must get respcode -2 with the invalid
            // registration key message; the user and password fields follow the operation's own
            // fields.
            Assert.StartsWith("|Respuesta=trn_internal_respcode=-2&trn_msg_host=La llave de registro es inválida.|dcs_form=",
                relay.Envia("dcs_form=" + peticion + "|trn_usr_id=cajero|trn_password=1234"));
        }

        [Fact]
        public void ShowsAndUpdatesTheConfiguration()
        {
            // The answer is |Respuesta= with &-separated fields and ends in |dcs_form=SHOWCONF|;
            // IP and PUERTO show the host the fixture configured.
            string conf = relay.Envia("dcs_form=SHOWCONF");
            Assert.Contains("|Respuesta=IP=127.0.0.1&PUERTO=" + relay.HostPort + "&", conf);
            Assert.Contains("&NEGOCIO1=1000001&TERMINAL1=T0000001&", conf);
            Assert.EndsWith("|dcs_form=SHOWCONF|", conf);
            // HOST, PORT and socketPort are written back with the values already in use, because
            // the class shares one relay and later requests must still reach it and the host; only
            // the terminal, timeout and puertoCom change.
            string upd = relay.Envia("dcs_form=UPDATECONF|HOST=127.0.0.1|PORT=" + relay.HostPort + "|TIMEOUT=30000|llave=CALTAZO-0001|mer_id=1000001|ter_id=T0000009|puertoCom=COM3|socketIp=127.0.0.1|socketPort=" + relay.Port);
            Assert.Contains("&TIMEOUT=30000&", upd);
            conf = relay.Envia("dcs_form=SHOWCONF");
            Assert.Contains("&TERMINAL1=T0000009&", conf);
            Assert.Contains("&PUERTOCOM=COM3&", conf);
            // The settings are kept encrypted; the plain file exists only while one is read.
            Assert.True(File.Exists(Path.Combine(relay.Dir, "AppConfigEncryp.xml")));
            Assert.False(File.Exists(Path.Combine(relay.Dir, "AppConfig.xml")));
        }

        [Fact]
        public void RejectsBadRequests()
        {
            // A non-numeric amount is refused with the format message.
            Assert.Contains("Monto no tiene el formato correcto|dcs_form=", relay.Envia("dcs_form=Venta|trn_cur_id1=484|trn_amount=abc|trn_usr_id=cajero|trn_password=1234"));
            // An unknown dcs_form gets Operativa No Existe.
            Assert.Contains("Operativa No Existe", relay.Envia("dcs_form=Nada|trn_usr_id=cajero|trn_password=1234"));
            CultureInfo cultura = Thread.CurrentThread.CurrentCulture;
            // The culture is thread state, so it is switched to invariant only around validar and
            // restored in finally.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // validar on an empty trnRequestValues must refuse the operation.
            try { Assert.Contains("no permitida por el aplicativo caltaZo", new localFunctions(null).validar(new trnRequestValues())); }
            finally { Thread.CurrentThread.CurrentCulture = cultura; }
        }
    }

    /// <summary>
    /// Starts the GPAY stand-in on free ports and the card-terminal stand-in (stubs/PinpadTerminal) on
    /// a pty, and puts the shipped configuration where SylaRix and 017 read it: Application.StartupPath
    /// (the folder of the program's argv[0]), moved for this class to a folder of its own, as the
    /// Pinpads tests do. AppConfig.xml points puertoCom at the pty, and is put there again before each test.
    /// </summary>
    public class HostFixture : IDisposable
    {
        /// <summary>
        /// Port takes the PaymentHost's main listener and Multipay its second one, which
        /// BuscaPorReferencia uses.
        /// </summary>
        public readonly int Port = Puertos.Libre(), Multipay = Puertos.Libre();
        readonly PaymentHost.PaymentHost host = new PaymentHost.PaymentHost();
        public readonly Terminal Terminal = new Terminal();
        readonly SerialLink serial;
        /// <summary>
        /// The host's own arguments are kept so Dispose can restore argv.
        /// </summary>
        readonly string[] hostArgs = Environment.GetCommandLineArgs();
        readonly string dir = Path.Combine(Path.GetTempPath(), "sylarix-" + Guid.NewGuid().ToString("N"));
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        [DllImport("__Internal")]
        static extern int mono_runtime_set_main_args(int argc, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] argv);

        public HostFixture()
        {
            // The serial port cannot open the pty without the preloaded libptyioctl.so, so the
            // fixture fails early with the command to use.
            Assert.True(File.ReadAllText("/proc/self/maps").Contains("libptyioctl.so"),
                "Run the tests with LD_PRELOAD=<repo>/stubs/PinpadTerminal/native/bin/libptyioctl.so");
            Directory.CreateDirectory(Path.Combine(dir, "caltaZo"));
            // Only caltaZo/AppConfig.xml is placed here once; ConfigCVL.xml and the main
            // AppConfig.xml are placed by Coloca before each test.
            File.Copy(Path.Combine(Bin, "caltaZo", "AppConfig.xml"), Path.Combine(dir, "caltaZo", "AppConfig.xml"));
            string[] args = (string[])hostArgs.Clone();
            args[0] = Path.Combine(dir, "SylaRix.exe");
            // argv[0] is set to SylaRix.exe inside the folder so the settings are read and written
            // there for the whole class; Dispose restores it.
            mono_runtime_set_main_args(args.Length, args);
            serial = new SerialLink(Terminal);
            host.Start(Port, Multipay);
        }

        /// <summary>
        /// Puts a new default card and an empty host answer on the terminal and restores the
        /// settings. ConfigCVL.xml is overwritten, the encrypted AppConfigEncryp.xml is deleted,
        /// and AppConfig.xml is rewritten from the shipped copy with PORT, puertoCom and
        /// settingpinpad set, so a configuration changed by one test does not reach the next.
        /// </summary>
        public void Coloca()
        {
            Terminal.Card = new Card();
            Terminal.HostAnswer = "";
            File.Copy(Path.Combine(Bin, "ConfigCVL.xml"), Path.Combine(dir, "ConfigCVL.xml"), true);
            // File.Delete does nothing when the file is absent, as before the first test.
            File.Delete(Path.Combine(dir, "AppConfigEncryp.xml"));
            XDocument cfg = XDocument.Load(Path.Combine(Bin, "SylaRixConfig", "AppConfig.xml"));
            cfg.Root.SetElementValue("PORT", Port);
            cfg.Root.SetElementValue("puertoCom", serial.PortName);
            cfg.Root.SetElementValue("settingpinpad", "Serial");
            cfg.Save(Path.Combine(dir, "AppConfig.xml"));
        }

        public void Dispose()
        {
            // Teardown runs in reverse order of setup: host, serial line, argv, folder.
            host.Stop();
            serial.Dispose();
            mono_runtime_set_main_args(hostArgs.Length, hostArgs);
            Directory.Delete(dir, true);
        }
    }

    public class SylaRixTests : IClassFixture<HostFixture>
    {
        readonly HostFixture host;
        public SylaRixTests(HostFixture fixture)
        {
            host = fixture;
            // xUnit builds the class once per test, so every test starts from Coloca's files.
            host.Coloca();
            // Tests run with the es-MX culture, the locale the relay process gets through LANG in
            // RelayFixture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-MX");
        }

        // ---- Behind the licence: the code login guards, run with the session state a successful login leaves.

        static trnRequestValues Peticion()
        {
            // The settings come from the AppConfig.xml Coloca wrote, so host, port and terminal
            // match the fixture.
            trnRequestValues rv = new trnRequestValues();
            new Caltazo().opgetconfiguracion(rv);
            rv.trn_usr_id = "cajero"; rv.trn_pss = "1234"; rv.trn_cur_id1 = "484";
            return rv;
        }

        static trnMessageValues Mensaje(trnRequestValues rv)
        {
            trnMessageValues mv = new trnMessageValues();
            mv.clear();
            // The message is cleared, then addressed from the request's settings: host, port,
            // timeout, terminal, merchant and key.
            mv.HOST = rv.settinghost; mv.PORT = rv.settingport; mv.TIMEOUT = rv.settingtimeout;
            mv.ter_id = rv.settingter_id; mv.mer_id = rv.settingmer_id; mv.llave = rv.settingllave;
            return mv;
        }

        /// <summary>The host login message funcionesPinpad.login sends once the registration key passed.</summary>
        static funcionesPinpad Sesion(trnRequestValues rv)
        {
            funcionesPinpad f = new funcionesPinpad();
            trnMessageValues mv = Mensaje(rv);
            // Login uses input mode 2 and a GPAY connection of its own, opened before the exchange
            // and closed after it.
            mv.trn_input_mode = "2";
            f.setTrnType(transacciones.login, mv);
            GPAY ctx = new GPAY();
            f.setCtxConn(ctx, mv);
            ctx.TCP_Open();
            mv.usr_id = rv.trn_usr_id;
            // The password goes to the host as its MD5 hash.
            mv.usr_pss = new Utility().GetMd5Hash(rv.trn_pss);
            // pinpadReadCard must return true for the login to count.
            Assert.True(f.pinpadReadCard(rv, transacciones.login, clsDefineMensajes.defineTransaccion(transacciones.login), mv, ctx, new errMessage(), new cardData()));
            ctx.TCP_Close();
            f.actualizaLlaves(rv); // as opsplogin does next (keys already initialized: capX state only)
            // The returned funcionesPinpad carries the logged-in state into the operation.
            return f;
        }

        /// <summary>What a Caltazo operation does after opsplogin, with the fields that operation sets. The
        /// card is read from the terminal where the operation reads one, unless typed (MOTO) as here.</summary>
        static string Operar(transacciones t, Action<trnRequestValues, trnMessageValues> campos, string tarjeta = null)
        {
            trnRequestValues rv = Peticion();
            // Each call logs in afresh, so every operation runs in a session of its own.
            funcionesPinpad f = Sesion(rv);
            trnMessageValues mv = Mensaje(rv);
            cardData cdata = new cardData();
            cdata.clear();
            // The profile check is skipped for a reversal, and any non-empty answer from it is
            // returned as the result.
            string perfil = t == transacciones.reverseControl ? "" : f.validarPerfil(rv, t, mv);
            if (perfil != "") return perfil;
            // A typed card is sent as MOTO with expiry 3012 and CVC 123, so the terminal's card is
            // not read.
            if (tarjeta != null) { rv.trn_moto = "1"; rv.trn_card_number = tarjeta; rv.trn_exp_date = "3012"; rv.flag_cvc = "1"; rv.trn_cvc = "123"; }
            mv.trn_usr_id = rv.trn_usr_id; mv.trn_cur_id1 = rv.trn_cur_id1;
            mv.trn_internal_mer_id = rv.settingmer_id; mv.trn_internal_ter_id = rv.settingter_id;
            mv.trn_referencia_trace = f.getNumeroSeguimiento();
            // The operation's fields are applied after the shared ones so they can override them,
            // as the check-in does with trn_input_mode.
            campos(rv, mv);
            // The manual card check must pass for every operation but the reversal.
            if (t != transacciones.reverseControl) Assert.Equal("", f.informacionTarjetaManual(rv, t, mv));
            f.setTrnType(t, mv);
            GPAY conn = new GPAY();
            f.setCtxConn(conn, mv);
            conn.TCP_Open();
            errMessage err = new errMessage();
            // The card read and the host exchange both happen inside pinpadReadCard, on the
            // connection opened just before.
            bool ok = f.pinpadReadCard(rv, t, clsDefineMensajes.defineTransaccion(t), mv, conn, err, cdata);
            conn.TCP_Close();
            // A reversal reports through respcode -1 together with trn_WasClosedPreviousBlock 1,
            // not through the return value.
            if (t == transacciones.reverseControl)
                return mv.trn_internal_respcode == "-1" && mv.trn_WasClosedPreviousBlock == "1" ? "Transacción reversada" : "No se encontró transacción pendiente de reversa";
            // A failure reads DENEGADA, the respcode, then the host message: respcode 5 with
            // message "05  : RECHAZADA Retire la tarjeta." gives the decline text asserted below.
            if (!ok) return "DENEGADA " + mv.trn_internal_respcode + " " + mv.trn_msg_host;
            cdata.autorizada = true;
            // On success the ticket text is returned, and its &-separated fields are what Campo
            // reads.
            return f.imprimeTicket(cdata, mv, t);
        }

        static string Campo(string respuesta, string nombre)
        {
            // The first pair starting with name= wins and its value is trimmed, so
            // trn_amount=100.00 gives 100.00; an absent field gives null.
            foreach (string par in respuesta.Split('&'))
                if (par.StartsWith(nombre + "=")) return par.Substring(nombre.Length + 1).Trim();
            return null;
        }

        static string Venta(string monto, string referencia = "")
        {
            // A single-payment sale on plan 0 with no tip or cashback; the reference goes in
            // trn_referencia_1.
            return Operar(transacciones.venta, (rv, mv) => { mv.trn_qty_pay = "1"; mv.trn_plan_id = "0"; mv.trn_amount = monto; mv.trn_tip_amount = "0.00"; mv.trn_cashback_amount = "0.00"; mv.trn_referencia_1 = referencia; });
        }

        /// <summary>The Multipay lookup opspreimp060 makes before its reprint (there on 127.0.0.1:30004).</summary>
        string BuscaPorReferencia(string referencia)
        {
            // A second GPAY connection, to the host's Multipay port, asks for a sale by reference
            // and returns its trn_orig_id.
            GPAY multipay = new GPAY();
            multipay.SetAttribute("HOST", "127.0.0.1");
            multipay.SetAttribute("PORT", host.Multipay.ToString());
            multipay.SetAttribute("TIMEOUT", settings.timeout);
            Assert.Equal(0, multipay.TCP_Open());
            multipay.ClearFields();
            // Only the part before the first comma is sent: R123456,X is looked up as R123456.
            multipay.SetString("trn_referencia_1", referencia.Split(',')[0]);
            // The same merchant that SHOWCONF lists as NEGOCIO1.
            multipay.SetString("trn_internal_mer_id", "1000001");
            multipay.SetString("trn_tipo_operacion", "BuscarVentaPorReferencia");
            Assert.Equal(0, multipay.Execute());
            string id = multipay.GetString("trn_orig_id");
            multipay.TCP_Close();
            return id;
        }

        [Fact]
        public void SaleThenRefundCancelTipAdjustAndReprint()
        {
            // The reference varies between runs through the clock's ticks.
            string referencia = "R" + DateTime.Now.Ticks % 1000000;
            string venta = Venta("100.00", referencia + ",X");
            Assert.Equal("-1", Campo(venta, "trn_internal_respcode"));
            Assert.Equal("411111******1111", Campo(venta, "trn_aco_id"));
            Assert.Equal("100.00", Campo(venta, "trn_amount"));
            // 100.00 reached the terminal as cents in 12 digits, and the terminal got host answer
            // 0, where a decline gives 1.
            Assert.Equal("000000010000", host.Terminal.Amount);
            Assert.Equal("0", host.Terminal.HostAnswer);
            string id = Campo(venta, "trn_id"), auth = Campo(venta, "trn_auth_code");

            // A 15.00 tip is added to the sale, found by its trn_id.
            string ajuste = Operar(transacciones.adjustTip, (rv, mv) => { mv.trn_orig_id = id; mv.trn_qty_pay = "1"; mv.trn_plan_id = "0"; mv.trn_input_mode = "2"; mv.trn_amount = "100.00"; mv.trn_tip_amount = "15.00"; });
            Assert.Equal("15.00", Campo(ajuste, "trn_tip_amount"));

            // The Multipay lookup must find the same trn_id under the reference.
            Assert.Equal(id, BuscaPorReferencia(referencia));
            // The reprint of the sale shows the original authorization code and the adjusted 15.00
            // tip.
            string reimp = Operar(transacciones.rePrint, (rv, mv) => { mv.fmi_key = id; mv.trn_input_mode = "2"; mv.fmi_table = "Transactions"; });
            Assert.Equal(auth, Campo(reimp, "trn_auth_code"));
            Assert.Equal("15.00", Campo(reimp, "trn_tip_amount"));

            // A 40.00 refund against the 100.00 sale, tied to it by trn_id and authorization code.
            string devolucion = Operar(transacciones.MerchandiseReturn, (rv, mv) => { mv.trn_amount = "40.00"; mv.trn_tip_amount = "0.00"; mv.trn_qty_pay = "1"; mv.trn_plan_id = "0"; mv.trn_orig_id = id; mv.trn_auth_code = auth; });
            Assert.Equal("-1", Campo(devolucion, "trn_internal_respcode"));
            Assert.Equal("40.00", Campo(devolucion, "trn_amount"));

            // The first cancellation of the sale is approved, and a second one of the same sale is
            // declined.
            string cancel = Operar(transacciones.cancelation, (rv, mv) => { mv.trn_orig_id = id; mv.trn_qty_pay = "1"; mv.trn_plan_id = "0"; mv.trn_input_mode = "2"; mv.trn_amount = "100.00"; });
            Assert.Equal("-1", Campo(cancel, "trn_internal_respcode"));
            Assert.StartsWith("DENEGADA", Operar(transacciones.cancelation, (rv, mv) => { mv.trn_orig_id = id; mv.trn_qty_pay = "1"; mv.trn_plan_id = "0"; mv.trn_input_mode = "2"; mv.trn_amount = "100.00"; }));
        }

        [Fact]
        public void GpayFramesItsMessageAndDecodesTheAnswer()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            string recibido = null;
            // A one-shot peer: it reads until the four-digit prefix has arrived and the byte count
            // reaches it, since the prefix counts itself, then answers in the same framing.
            Thread par = new Thread(() =>
            {
                using (TcpClient c = l.AcceptTcpClient())
                {
                    NetworkStream s = c.GetStream();
                    byte[] b = new byte[9999];
                    int n = 0;
                    do n += s.Read(b, n, b.Length - n); while (n < 4 || n < int.Parse(Encoding.ASCII.GetString(b, 0, 4)));
                    recibido = Encoding.ASCII.GetString(b, 0, n);
                    string cuerpo = "|trn_id=77|trn_auth_code=A1B2|";
                    // The 30-character body is framed as 0034, its length plus the four prefix
                    // digits.
                    byte[] r = Encoding.ASCII.GetBytes((cuerpo.Length + 4).ToString("D4") + cuerpo);
                    s.Write(r, 0, r.Length);
                }
            });
            par.Start();
            GPAY g = new GPAY();
            g.SetAttribute("HOST", "127.0.0.1");
            g.SetAttribute("PORT", ((IPEndPoint)l.LocalEndpoint).Port);
            Assert.Equal(0, g.TCP_Open());
            g.SetString("trn_type_id", "60");
            g.SetString("trn_amount", "100.00");
            // Execute sends the fields and parses the answer; 0 means it completed.
            Assert.Equal(0, g.Execute());
            par.Join();
            l.Stop();
            g.TCP_Close();
            // Fields go out in the order set, each between pipes, and GPAY adds
            // trn_orig_ter_id=T0000001, which the test never set; this prefix counts only its own
            // four digits, unlike the relay's, which also counts a pipe.
            string esperado = "|trn_type_id=60|trn_amount=100.00|trn_orig_ter_id=T0000001|";
            Assert.Equal((esperado.Length + 4).ToString("D4") + esperado, recibido);
            // The answer's fields can be read by name after Execute.
            Assert.Equal("77", g.GetString("trn_id"));
            Assert.Equal("A1B2", g.GetString("trn_auth_code"));
        }

        [Fact]
        public void ReadsAndWritesTheConfiguration()
        {
            Caltazo caltazo = new Caltazo();
            trnRequestValues rv = new trnRequestValues();
            caltazo.opgetconfiguracion(rv);
            // The port read back is the one Coloca wrote into AppConfig.xml.
            Assert.Equal(host.Port.ToString(), rv.settingport);
            Assert.Equal("T0000001", rv.settingter_id);
            rv.settingter_id = "T0000002";
            rv.settingtimeout = "35000";
            // Only the terminal and timeout change; the port must survive the save and a fresh
            // read.
            caltazo.opsetconfiguracion(rv);
            trnRequestValues leido = new trnRequestValues();
            caltazo.opgetconfiguracion(leido);
            Assert.Equal("T0000002", leido.settingter_id);
            Assert.Equal("35000", leido.settingtimeout);
            Assert.Equal(host.Port.ToString(), leido.settingport);
        }

        [Fact]
        public void DeclinedSaleReportsTheHostCode()
        {
            // The decline gives respcode 5 with the host message and its card-removal prompt, and
            // the terminal is told host answer 1.
            Assert.Equal("DENEGADA 5 05  : RECHAZADA Retire la tarjeta.", Venta("20.51"));
            Assert.Equal("1", host.Terminal.HostAnswer);
        }

        [Fact]
        public void NoShowAndAdvanceDeposit()
        {
            // Both operations use the typed card 5105105105105100, and the deposit's ticket names
            // the product MASTERCARD.
            Assert.Equal("-1", Campo(Operar(transacciones.noShow, (rv, mv) => { mv.trn_qty_pay = "1"; mv.trn_plan_id = "0"; mv.trn_amount = "80.00"; }, "5105105105105100"), "trn_internal_respcode"));
            Assert.Equal("MASTERCARD", Campo(Operar(transacciones.depositoAdelantado, (rv, mv) => { mv.trn_qty_pay = "1"; mv.trn_plan_id = "0"; mv.trn_amount = "80.00"; }, "5105105105105100"), "trn_pro_name"));
        }

        [Fact]
        public void HotelStay()
        {
            // The room key varies between runs through the clock's ticks.
            string cuarto = "H" + DateTime.Now.Ticks % 100000;
            // Shared room fields: the check-in clears trn_input_mode, while the other operations
            // send 2.
            Action<trnRequestValues, trnMessageValues> habitacion = (rv, mv) => { mv.trn_key = cuarto; mv.trn_plan_id = "0"; mv.trn_qty_pay = "1"; mv.trn_input_mode = "2"; mv.trn_amount = "500.00"; };
            string checkin = Operar(transacciones.checkIn, (rv, mv) => { habitacion(rv, mv); mv.trn_input_mode = ""; });
            Assert.Equal("-1", Campo(checkin, "trn_internal_respcode"));
            // A 250.00 reauthorization on the 500.00 check-in reports 750.00, the new total.
            Assert.Equal("750.00", Campo(Operar(transacciones.reAuthorization, (rv, mv) => { habitacion(rv, mv); mv.trn_amount = "250.00"; }), "trn_amount"));
            // The room change answers with the new key, which the later operations use.
            Assert.Equal(cuarto + "B", Campo(Operar(transacciones.cambioCuarto, (rv, mv) => { mv.trn_key = cuarto; mv.trn_new_room = cuarto + "B"; mv.trn_input_mode = "2"; }), "trn_key"));
            cuarto += "B";
            string checkout = Operar(transacciones.checkOut, habitacion);
            Assert.Equal("-1", Campo(checkout, "trn_internal_respcode"));
            Assert.Equal("411111******1111", Campo(checkout, "trn_aco_id"));
            // The checkout's own trn_id ties the adjustment to it, lowering the amount to 480.00.
            string ajuste = Operar(transacciones.adjustCheckout, (rv, mv) => { mv.trn_key = cuarto; mv.trn_orig_id = Campo(checkout, "trn_id"); mv.trn_tip_amount = "0.00"; mv.trn_input_mode = "2"; mv.trn_amount = "480.00"; mv.trn_total_amount = "480.00"; });
            Assert.Equal("480.00", Campo(ajuste, "trn_amount"));
            // The room is already checked out, so express checkout is declined.
            Assert.StartsWith("DENEGADA", Operar(transacciones.checkOutExpress, habitacion));
        }

        [Fact]
        public void ExpressCheckOutAndCancelCheckIn()
        {
            string cuarto = "E" + DateTime.Now.Ticks % 100000;
            Action<trnRequestValues, trnMessageValues> habitacion = (rv, mv) => { mv.trn_key = cuarto; mv.trn_plan_id = "0"; mv.trn_qty_pay = "1"; mv.trn_input_mode = "2"; mv.trn_amount = "300.00"; };
            // This check-in's result is not checked; the cancellation after it must be approved.
            Operar(transacciones.checkIn, (rv, mv) => { habitacion(rv, mv); mv.trn_input_mode = ""; });
            Assert.Equal("-1", Campo(Operar(transacciones.CancelCheckIn, habitacion), "trn_internal_respcode"));
            // After the cancellation there is no stay to close, so express checkout is declined;
            // after a new check-in it is approved.
            Assert.StartsWith("DENEGADA", Operar(transacciones.checkOutExpress, habitacion));
            Operar(transacciones.checkIn, (rv, mv) => { habitacion(rv, mv); mv.trn_input_mode = ""; });
            Assert.Equal("-1", Campo(Operar(transacciones.checkOutExpress, habitacion), "trn_internal_respcode"));
        }

        [Fact]
        public void CheckInRefusesDebitCards()
        {
            // Only this test's card gets a debit PAN, since Coloca gives the next test a new card.
            host.Terminal.Card.Pan = "5579070000000001";
            string respuesta = Operar(transacciones.checkIn, (rv, mv) => { mv.trn_key = "D1"; mv.trn_plan_id = "0"; mv.trn_qty_pay = "1"; mv.trn_amount = "100.00"; });
            // The refusal comes as respcode -3 with the debit-card message.
            Assert.Equal("DENEGADA -3 -3 : No es posible hacer check in con una tarjeta de débito.", respuesta);
            Assert.Equal("1", host.Terminal.HostAnswer); // the read is closed (declined), else the next login fails
        }

        [Fact]
        public void KeyInitLoadsTheHostKeyIntoTheTerminal()
        {
            // What opcpiniciallave does once logged in: the terminal's keys (CA1) go to the host
            // (key init 60/0, input mode 9) and the key it answers is loaded into the terminal (CA2).
            trnRequestValues rv = Peticion();
            funcionesPinpad f = Sesion(rv);
            // Clearing the flag makes actualizaLlaves run the key exchange rather than the capX
            // update alone.
            f.setKeyInitDone(0);
            f.actualizaLlaves(rv);
            Assert.NotEqual("", host.Terminal.WorkingKey);
            // The loaded key is an EX token of 32 hex digits, and the flag is back at 1.
            Assert.Matches("^! EX00032 [0-9A-F]{32}$", host.Terminal.LoadedKey);
            Assert.Equal(1, f.getKeyInitDone());
        }

        [Fact]
        public void ReversalRollsBackTheOpenSession()
        {
            trnRequestValues rv = Peticion();
            funcionesPinpad f = Sesion(rv);
            trnMessageValues mv = Mensaje(rv);
            GPAY ctx = new GPAY();
            f.setCtxConn(ctx, mv);
            // A session is opened on a connection of its own and left open for the reversal to
            // find.
            ctx.TCP_Open();
            Assert.True(f.manageSession(rv, funcionesPinpad.sessionOperation.open, ctx, mv));
            ctx.TCP_Close();
            // Reversing session 0 rolls it back, and a second reversal has nothing left to roll
            // back.
            Assert.Equal("Transacción reversada", Operar(transacciones.reverseControl, (r, m) => m.trn_sess_id = "0"));
            Assert.Equal("No se encontró transacción pendiente de reversa", Operar(transacciones.reverseControl, (r, m) => m.trn_sess_id = "0"));
        }
    }
}
