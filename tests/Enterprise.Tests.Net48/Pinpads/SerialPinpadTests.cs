using System;
using System.IO;
using System.Linq;
using System.Threading;
using PinpadCommonData;
using Xunit;

namespace Pinpads
{
    /// <summary>017 Pinpad.Pinpad (serial) against the terminal stand-in on a pty, as SylaRix calls it.</summary>
    [Collection("PinpadTerminal")]
    public class SerialPinpadTests
    {
        readonly TerminalFixture f;
        /// <summary>
        /// Created anew for each test, since xunit constructs the class once per test.
        /// </summary>
        readonly Pinpad.Pinpad driver = new Pinpad.Pinpad();

        public SerialPinpadTests(TerminalFixture fixture)
        {
            f = fixture;
            // Fails early with a hint when libptyioctl.so is not loaded, rather than letting the
            // serial port open fail later.
            TerminalFixture.RequireSerialShim();
            // Replaces any card left by an earlier test, so every read starts from a new Card.
            f.Terminal.Card = new PinpadTerminal.Card();
        }

        [Fact]
        public void Version()
        {
            Assert.Equal("IGI0200010", driver.getVersion());
        }

        [Fact]
        public void KeyInitThenUpdate()
        {
            IPinpad pinpad = driver;
            // The expected value is the result code 00 followed by the working and session keys
            // exactly as the terminal holds them.
            string keys = pinpad.Inicializacion(TerminalFixture.Ip);
            Assert.Equal("00! EW00032 " + f.Terminal.WorkingKey + "! ES00064 " + f.Terminal.SessionKey, keys);
            // The key block is passed through unchanged: the terminal records the same text.
            Assert.Equal("00", pinpad.Actualizacion(TerminalFixture.Ip, "! EX00016 0123456789ABCDEF"));
            Assert.Equal("! EX00016 0123456789ABCDEF", f.Terminal.LoadedKey);
        }

        [Fact]
        public void CardReadThenResponse()
        {
            IPinpad pinpad = driver;
            pinpad.setIngenico("IG");
            string read = pinpad.LeerTarjeta(TerminalFixture.Ip, "150.50", "0", "484", "04");
            Assert.Contains("CC100", read);
            // The amount reaches the terminal without its decimal point and padded to 12 digits:
            // 150.50 becomes 15050, then 000000015050.
            Assert.Equal("000000015050", f.Terminal.Amount);
            // The CC1 request ends with the same 12111111 field that RequestFormats builds.
            Assert.EndsWith("12111111", f.Terminal.Requests.Last(r => r.StartsWith("CC1")));
            Assert.Equal("7", pinpad.getinput(read));
            Assert.Equal("4111111111111111", pinpad.getCardNumber(read));
            Assert.Equal("2812", pinpad.getExpDate(read));
            Assert.Equal("PRUEBA/TARJETA", pinpad.getName(read).Trim());
            Assert.Equal(f.Terminal.Arqc, pinpad.getArqc(read));
            Assert.Equal("A0000000031010", pinpad.getAID(read));
            Assert.True(pinpad.getFE(read));
            Assert.StartsWith("! B2", pinpad.gettramax(read));

            // Respuesta forwards host answer 0 and the B5 block, and the terminal records both
            // verbatim.
            Assert.Equal("001", pinpad.Respuesta(TerminalFixture.Ip, "0", "! B500010 91ABCDEF01", ""));
            Assert.Equal("0", f.Terminal.HostAnswer);
            Assert.Equal("! B500010 91ABCDEF01", f.Terminal.B5);
            // getTC takes no arguments, so it returns the TC the driver kept from the last
            // Respuesta.
            Assert.Equal(f.Terminal.Tc, driver.getTC());
        }

        [Fact]
        public void FailedSettingsWritesKeepTheStoredSettings()
        {
            string encrypted = Path.Combine(f.Dir, "AppConfigEncryp.xml");
            // Without a plain file name the write fails and the encrypted copy stays whole.
            Assert.False(new Pinpad.settings().Set("capX", "1"));
            Assert.Equal("1", new Pinpad.settings().Get("capX"));

            // Over a damaged copy the write fails too, and leaves that copy as it was.
            byte[] stored = File.ReadAllBytes(encrypted);
            // Dropping the last 8 bytes damages the encrypted copy.
            byte[] damaged = stored.Take(stored.Length - 8).ToArray();
            File.WriteAllBytes(encrypted, damaged);
            try
            {
                Assert.False(new Pinpad.settings { xmlFile = "AppConfig.xml" }.Set("capX", "0"));
                Assert.Equal(damaged, File.ReadAllBytes(encrypted));
            }
            finally
            {
                // Restores the whole file, so later tests in the collection, which share the
                // folder, still read their settings.
                File.WriteAllBytes(encrypted, stored);
            }
        }

        [Fact]
        public void ContactlessOnOff()
        {
            IPinpad pinpad = driver;
            // 0 turns contactless off and 1 turns it on, and each is answered with 00.
            Assert.Equal("00", pinpad.ActContactless(TerminalFixture.Ip, "0"));
            Assert.False(f.Terminal.Contactless);
            Assert.Equal("00", pinpad.ActContactless(TerminalFixture.Ip, "1"));
            Assert.True(f.Terminal.Contactless);
        }

        [Fact]
        public void BinTableUpdateAndQuery()
        {
            // 50 entries, each a six-digit BIN plus CR, are 8 characters apiece and 400 in total,
            // matching 00400 in the header.
            string table = "! ET00400 " + string.Concat(Enumerable.Range(0, 50).Select(i => (411100 + i).ToString() + "CR"));
            Assert.Equal("00", driver.ActualizacionBin(TerminalFixture.Ip, table));
            Assert.Equal(table, f.Terminal.BinTable);
            // getBin returns the stored table after some prefix, so only the tail is compared.
            Assert.EndsWith(table, driver.getBin(TerminalFixture.Ip));
        }

        [Fact]
        public void TextAndVoucherPrinting()
        {
            Assert.True(driver.escribirMove(TerminalFixture.Ip, "INSERTE TARJETA"));
            Assert.Equal("INSERTE TARJETA", f.Terminal.Printed.Last());

            // Counted before printing, since earlier tests in the collection may already have left
            // vouchers.
            int vouchers = f.Terminal.Vouchers.Count;
            driver.Impresion(TerminalFixture.Ip, "HOTEL PRUEBA", "AV. UNO 1", "CDMX", "1234567", "T001", "VENTA", "CREDITO",
                "CAJERO", "411111******1111", "123456", "001", "000000000001", "0001", "CONSUMO", "150.50", "PROPINA", "0.00",
                "150.50", "", "PRUEBA/TARJETA", "T001", "1", "APROBADA", f.Terminal.Arqc, "7", "", "");
            Assert.Equal(vouchers + 1, f.Terminal.Vouchers.Count);
            // The first three arguments open the voucher, one per line.
            Assert.StartsWith("HOTEL PRUEBA\nAV. UNO 1\nCDMX", f.Terminal.Vouchers.Last());

            // With legends, each legend line is a field of its own, and the user label is back
            // after a voucher printed without a user.
            foreach (string usuario in new[] { "", "CAJERO" })
                driver.Impresion(TerminalFixture.Ip, "HOTEL PRUEBA", "AV. UNO 1", "CDMX", "1234567", "T001", "VENTA", "CREDITO",
                    usuario, "1111", "123456", "001", "000000000001", "0001", "CONSUMO", "150.50", "PROPINA", "10.00",
                    "150.50", "SIN INTERESES", "PRUEBA/TARJETA", "T001", "1", "APROBADA", "0123456789ABCDEF", "7", "", "1");
            // Only the last voucher, the one printed with user CAJERO, is checked.
            string[] lines = f.Terminal.Vouchers.Last().Split('\n');
            Assert.Contains("USUARIO ", lines);
            Assert.Contains("CUBRIRE INCODICIONALMENTE ", lines);
        }

        /// <summary>
        /// updatePinpad waits for SerialPort.DataReceived, which Mono never raises: the first
        /// CA9 packet reaches the terminal (and is answered), then the call spins forever.
        /// </summary>
        [Fact]
        public void FirmwareUpdateSendsFirstPacketThenWaitsForDataReceived()
        {
            // The folder path ends with a slash because the test appends the file name by plain
            // concatenation.
            string dir = Path.Combine(Path.GetTempPath(), "pinpad-fw-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(dir);
            // 1500 bytes is more than one 1024-byte packet, so the update would need a second
            // packet if it went on.
            byte[] image = Enumerable.Range(0, 1500).Select(i => (byte)(i % 251)).ToArray();
            File.WriteAllBytes(dir + "fw.bin", image);
            int packets = f.Terminal.FirmwarePackets;
            // A background thread, so the process can still exit while the call spins.
            Thread update = new Thread(() => driver.updatePinpad(dir, "fw.bin")) { IsBackground = true };
            update.Start();
            // Polls up to 50 times, 100 ms apart, for the terminal's packet count to change.
            for (int i = 0; i < 50 && f.Terminal.FirmwarePackets == packets; i++) Thread.Sleep(100);
            Assert.Equal(packets + 1, f.Terminal.FirmwarePackets);
            Assert.Equal(image.Take(1024).ToArray(), f.Terminal.LastFirmwarePacket);
            // Join timing out shows the call is still running after the first packet.
            Assert.False(update.Join(1000));
            // Abort ends the spinning call so it does not outlive the test.
            update.Abort();
        }
    }
}
