/*
 * Runs PclPinpad against the shared Terminal of the PinpadTerminal collection. It checks both the
 * driver's return values and what the terminal recorded: requests, amount, keys, printed lines,
 * tickets and vouchers. The fixture and the driver's static state outlive each test, so the
 * constructor resets the card and the contactless flag first.
 */
using System.Linq;
using IngenicoPCLPinPad.Pinpad;
using PinpadCommonData;
using Xunit;

namespace Pinpads
{
    /// <summary>
    /// 013 PclPinpad through 012 IcmCommandsManager and 016 PclManager (native stand-ins, then TCP
    /// 1080 / 1081 on settingippinpad) against the terminal stand-in, as SylaRix calls it.
    /// </summary>
    [Collection("PinpadTerminal")]
    public class PclPinpadTests
    {
        readonly TerminalFixture f;
        readonly PclPinpad driver;

        public PclPinpadTests(TerminalFixture fixture)
        {
            f = fixture;
            // A test may change the card mode or switch contactless off, so each test starts from
            // a new default card with contactless on.
            f.Terminal.Card = new PinpadTerminal.Card();
            f.Terminal.Contactless = true;
            // SylaRix's "PCL" setting: the USB companion named by puertoCom is activated.
            driver = new PclPinpad();
        }

        [Fact]
        public void Version()
        {
            Assert.Equal("IGI0200010", driver.getVersion(TerminalFixture.Ip));
        }

        [Fact]
        public void KeyInitThenUpdate()
        {
            IPinpad pinpad = driver;
            string keys = pinpad.Inicializacion(TerminalFixture.Ip);
            // The reply is the 00 result followed by the EW token (a 32-character working key) and
            // the ES token (a 64-character session key) as the terminal holds them.
            Assert.Equal("00! EW00032 " + f.Terminal.WorkingKey + "! ES00064 " + f.Terminal.SessionKey, keys);
            Assert.Equal("00", pinpad.Actualizacion(TerminalFixture.Ip, "! EX00016 FEDCBA9876543210"));
            // The EX token reaches the terminal unchanged.
            Assert.Equal("! EX00016 FEDCBA9876543210", f.Terminal.LoadedKey);
        }

        [Fact]
        public void CardReadThenResponse()
        {
            IPinpad pinpad = driver;
            string read = pinpad.LeerTarjeta(TerminalFixture.Ip, "99.9", "0", "840", "04");
            Assert.StartsWith("CC100", read);
            Assert.Equal("CC1090", f.Terminal.Requests.Last(r => r.StartsWith("CC1")).Substring(0, 6));
            // The amount 99.9 reaches the terminal as cents padded to 12 digits, 9990 becoming
            // 000000009990, and the currency code is passed as given.
            Assert.Equal("000000009990", f.Terminal.Amount);
            Assert.Equal("840", f.Terminal.Currency);
            // Card number, expiry, ARQC and AID are taken from the read reply, while getAppLabel
            // takes no argument and returns the label kept from the last read, padded to 16
            // characters.
            Assert.Equal("4111111111111111", pinpad.getCardNumber(read));
            Assert.Equal("2812", pinpad.getExpDate(read));
            Assert.Equal("VISA CREDITO    ", pinpad.getAppLabel());
            Assert.Equal(f.Terminal.Arqc, pinpad.getArqc(read));
            Assert.Equal("A0000000031010", pinpad.getAID(read));

            // SylaRix hands on the host's B5 / B6 tokens; PCL rebuilds B6 as a 260-character tag.
            Assert.Equal("001", pinpad.Respuesta(TerminalFixture.Ip, "0", "! B500010 91ABCDEF01", "! B600004 7201"));
            Assert.Equal("! B500010 91ABCDEF01", f.Terminal.B5);
            // The four-character B6 value 7201 is padded with 256 zeros to 260 characters, so its
            // header length becomes 00260, while B5 is passed on as given.
            Assert.Equal("! B600260 7201" + new string('0', 256), f.Terminal.B6);
            // getTC returns the TC kept from the last Respuesta.
            Assert.Equal(f.Terminal.Tc, driver.getTC());
        }

        [Fact]
        public void ContactlessOnOffAndTapRead()
        {
            IPinpad pinpad = driver;
            f.Terminal.Card.Mode = "contactless";
            // Enabling contactless answers 00, and with the card in contactless mode the read
            // reports input mode 5.
            Assert.Equal("00", pinpad.ActContactless(TerminalFixture.Ip, "1"));
            string tap = pinpad.LeerTarjeta(TerminalFixture.Ip, "10.00", "0", "484", "04");
            Assert.Equal("5", pinpad.getinput(tap));
            // getFII reads from the last read, and gettramax returns the raw reply, whose last
            // token is the CZ token with its header.
            Assert.Equal("12345678", pinpad.getFII());
            Assert.EndsWith("! CZ00029 000012345678" + new string('0', 17), pinpad.gettramax(tap));

            // After switching contactless off, the terminal's flag is false and the same card read
            // gives input mode 7 instead of 5.
            Assert.Equal("00", pinpad.ActContactless(TerminalFixture.Ip, "0"));
            Assert.False(f.Terminal.Contactless);
            Assert.Equal("7", pinpad.getinput(pinpad.LeerTarjeta(TerminalFixture.Ip, "10.00", "0", "484", "04")));
        }

        [Fact]
        public void BinTableUpdateAndQuery()
        {
            // Fifty entries of a six-digit BIN plus DB are 8 characters each, 400 in all, matching
            // the ET00400 header.
            string table = "! ET00400 " + string.Concat(Enumerable.Range(0, 50).Select(i => (522200 + i).ToString() + "DB"));
            Assert.Equal("00", driver.ActualizacionBin(TerminalFixture.Ip, table));
            // getBin returns the table loaded above character for character.
            Assert.Equal(table, driver.getBin(TerminalFixture.Ip));
            // A 10-character table is answered with 06 instead of 00.
            Assert.Equal("06", driver.ActualizacionBin(TerminalFixture.Ip, "! ET00010 5222000001"));
        }

        [Fact]
        public void TextVoucherAndTicketPrinting()
        {
            Assert.True(driver.escribirMove(TerminalFixture.Ip, "DESLICE TARJETA"));
            // Text sent with escribirMove is recorded as the terminal's last printed line.
            Assert.Equal("DESLICE TARJETA", f.Terminal.Printed.Last());

            // Each string starts with PRN and holds @lsb| lines split on newlines; the second has
            // no newline after PRN and still yields its lines, so four lines are printed in order.
            Assert.True(driver.ImprimeTiket(TerminalFixture.Ip, new[] { "PRN\n@lsb|HOTEL PRUEBA\n@lsb|TOTAL 99.90\n", "PRN@lsb|CUBRIRE\n@lsb|FIRMA\n" }));
            Assert.Equal(new[] { "HOTEL PRUEBA", "TOTAL 99.90", "CUBRIRE", "FIRMA" }, f.Terminal.Printed.Skip(f.Terminal.Printed.Count - 4).ToArray());

            Assert.True(driver.EnviarTicket(TerminalFixture.Ip, "COPIA CLIENTE"));
            Assert.Equal("COPIA CLIENTE", f.Terminal.Tickets.Last());

            // The count is taken first so the check below proves exactly one voucher was added.
            int vouchers = f.Terminal.Vouchers.Count;
            // The voucher begins with the first three arguments, one per line.
            driver.Impresion(TerminalFixture.Ip, "HOTEL PRUEBA", "AV. UNO 1", "CDMX", "1234567", "T001", "VENTA", "CREDITO",
                "CAJERO", "411111******1111", "123456", "001", "000000000001", "0001", "CONSUMO", "99.90", "PROPINA", "0.00",
                "99.90", "", "PRUEBA/TARJETA", "T001", "1", "APROBADA", f.Terminal.Arqc, "7", "", "");
            Assert.Equal(vouchers + 1, f.Terminal.Vouchers.Count);
            Assert.StartsWith("HOTEL PRUEBA\nAV. UNO 1\nCDMX", f.Terminal.Vouchers.Last());

            // With legends, each legend line is a field of its own, and the user label is back
            // after a voucher printed without a user.
            foreach (string usuario in new[] { "", "CAJERO" })
                driver.Impresion(TerminalFixture.Ip, "HOTEL PRUEBA", "AV. UNO 1", "CDMX", "1234567", "T001", "VENTA", "CREDITO",
                    usuario, "1111", "123456", "001", "000000000001", "0001", "CONSUMO", "99.90", "PROPINA", "10.00",
                    "99.90", "SIN INTERESES", "PRUEBA/TARJETA", "T001", "1", "APROBADA", "0123456789ABCDEF", "7", "", "1");
            // The last voucher is the loop's second, printed with CAJERO right after one printed
            // with an empty user.
            string[] lines = f.Terminal.Vouchers.Last().Split('\n');
            Assert.Contains("USUARIO ", lines);
            // The legend is printed as this exact line, spelling included, with a trailing space.
            Assert.Contains("CUBRIRE INCODICIONALMENTE ", lines);
        }
    }
}
