/*
 * Checks the getToken rules of the serial Pinpad.Pinpad and of PclPinpad on fixed replies. It then
 * uses the shared Terminal for a swipe read, a host decline and a read with no card. The
 * constructor resets the card and contactless flag as the other collection tests do.
 */
using IngenicoPCLPinPad.Pinpad;
using PinpadCommonData;
using Xunit;

namespace Pinpads
{
    /// <summary>The reply-parsing rules the drivers' getters rest on.</summary>
    [Collection("PinpadTerminal")]
    public class ReplyParsingTests
    {
        readonly TerminalFixture f;

        public ReplyParsingTests(TerminalFixture fixture)
        {
            f = fixture;
            f.Terminal.Card = new PinpadTerminal.Card();
            f.Terminal.Contactless = true;
        }

        [Fact]
        public void GetTokenRules()
        {
            // Each token is "!" then a two-letter tag, a five-digit length, a space and the value;
            // the Q1 segment here is 12 characters, under 20, which is where PCL stops before
            // reaching B2.
            string reply = "CC100! Q100003 abc! B200012 0123456789AB! CZ00004 12345678901234567890123456789XYZ";
            IPinpad serial = new Pinpad.Pinpad();
            IPinpad pcl = new PclPinpad();
            // Header kept: tag, 5-digit length, separator, then the value of that length.
            Assert.Equal(" B200012 0123456789AB", serial.getToken(reply, " B2"));
            // PCL stops at the first segment shorter than 20 characters, and reads CZ as 29 characters.
            Assert.Equal("", pcl.getToken(reply, " B2"));
            // PCL returns 29 value characters after the CZ header whatever its length field says:
            // the declared 00004 is ignored and the XYZ past the 29th character is dropped.
            Assert.Equal(" CZ00004 12345678901234567890123456789", pcl.getToken("CC100! CZ00004 12345678901234567890123456789XYZ", " CZ"));
            // A length field that is not all digits, 000x2, makes the serial driver return an
            // empty string.
            Assert.Equal("", serial.getToken("CC100! B2000x2 0123456789AB", " B2"));
        }

        [Fact]
        public void SwipeReadHasNoChipData()
        {
            PclPinpad driver = new PclPinpad();
            IPinpad pinpad = driver;
            f.Terminal.Card.Mode = "swipe";
            string read = pinpad.LeerTarjeta(TerminalFixture.Ip, "5.00", "0", "484", "04");
            Assert.Equal("1", pinpad.getinput(read));
            Assert.Equal("4111111111111111=28122010000000000000", pinpad.getTrackii(read));
            Assert.Equal("PRUEBA/TARJETA", pinpad.getTracki(read).Trim());
            // With no chip data, getAID returns 26 and the raw reply carries no B2 token.
            Assert.Equal("26", pinpad.getAID(read));
            Assert.DoesNotContain("! B2", pinpad.gettramax(read));
            // The card gives no cryptogram for a swipe: the driver answers approved by itself.
            Assert.Equal("001", pinpad.Respuesta(TerminalFixture.Ip, "0", "", ""));
            // Without a cryptogram no TC is kept.
            Assert.Equal("", driver.getTC());
        }

        [Fact]
        public void HostDeclineAndNoCard()
        {
            IPinpad pinpad = new PclPinpad();
            // The read result is not used; the read only has to come before Respuesta.
            pinpad.LeerTarjeta(TerminalFixture.Ip, "5.00", "0", "484", "04");
            // Host answer 2 gives 000 from the driver, and the terminal records host answer 1 and
            // card decision 000.
            Assert.Equal("000", pinpad.Respuesta(TerminalFixture.Ip, "2", "", ""));
            Assert.Equal("1", f.Terminal.HostAnswer);
            Assert.Equal("000", f.Terminal.CardDecision);

            f.Terminal.Card = null;
            // With no card on the terminal, the read returns 10.
            Assert.Equal("10", pinpad.LeerTarjeta(TerminalFixture.Ip, "5.00", "0", "484", "04"));
        }
    }
}
