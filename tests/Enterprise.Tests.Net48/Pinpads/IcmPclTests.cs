/*
 * Checks the ICM PCL layer in three ways. The static Utilities formatters and parser are compared
 * against literal expected strings. IcmCommandsManager is driven over RecordingPclManager, so each
 * outgoing message and TCP port can be read back in call order. The ticket helpers and the integer
 * extension methods are checked last. Only the command test touches static state: the
 * pclManagerStarted flag, which it clears before use.
 */
using System;
using System.Collections.Generic;
using System.Text;
using IcmPcl;
using IcmPcl.TicketUtilities;
using Xunit;

namespace Pinpads
{
    public class IcmPclTests
    {
        /// <summary>Records what IcmCommandsManager hands to its transport.</summary>
        class RecordingPclManager : IPclManager
        {
            /// <summary>
            /// GetServerStatus returns this, so a test can set it false to make starting the bridge
            /// fail.
            /// </summary>
            public bool serverUp = true;
            /// <summary>
            /// Both send methods append here, so indices count messages across all commands in call
            /// order; byte messages are decoded as UTF-8 first.
            /// </summary>
            public List<string> sent = new List<string>();
            /// <summary>
            /// Every port passed to StartTCPCommunication is kept, including the default 1080.
            /// </summary>
            public List<int> ports = new List<int>();
            public bool sendReceive(string message, bool isOnlySend, bool keepSocket) { sent.Add(message); return true; }
            public bool SendCommand(byte[] message, out string response, out string statusMessage, int ReceiveTimeout = 90000)
            {
                sent.Add(Encoding.UTF8.GetString(message));
                // The reply and status are fixed, so the out values the caller receives can be
                // compared directly.
                response = "REPLY";
                statusMessage = "OK";
                return true;
            }
            public bool StartCommunication() { return true; }
            public bool StopCommunication() { return true; }
            public bool StartTCPCommunication(string settingIpPinpad, int port = 1080) { ports.Add(port); return true; }
            public bool EndTCPCommunication() { return true; }
            public int AddDynamicBridge(int port, int direction) { return 0; }
            public bool GetServerStatus() { return serverUp; }
        }

        [Fact]
        public void RequestFormats()
        {
            // The expected text holds digits that no argument supplies (090 after the command
            // name, a 0 before 484), so CreateStringMessage adds them itself for CC1; the fields
            // otherwise follow one another with no separator.
            Assert.Equal("CC1090" + "240315143005" + "04" + "000000010000" + "000000000000" + "0" + "484" + "12111111",
                Utilities.CreateStringMessage(Command.CC1, "240315143005", "04", "000000010000", "000000000000", "484", "12111111"));
            // For CE4 the first argument follows the name directly, and each later one is preceded
            // by !.
            Assert.Equal("CE41!Q8!Q9", Utilities.CreateStringMessage(Command.CE4, "1", "Q8", "Q9"));
            Assert.Equal("CC0030", Encoding.UTF8.GetString(Utilities.CreateMessage(Command.CC0, "030")));
            // CC4 given only this single argument is expected to fail with FormatException.
            Assert.Throws<FormatException>(() => Utilities.CreateStringMessage(Command.CC4, "0"));
            // A three-digit decimal length prefix: 5 characters give 005.
            Assert.Equal("005ABCDE", Utilities.GenerateTag("ABCDE"));
            // The length goes out in hex, padded to the requested width: 26 is 0x1A, so 001A.
            Assert.Equal("001A", Utilities.HexStringLength(new string('x', 26), 4));
            // Each pair of hex digits becomes one byte; an odd count such as 3 throws a plain
            // Exception, the exact type Assert.Throws requires.
            Assert.Equal(new byte[] { 0x01, 0x2C }, Utilities.StringToByteArrayFastest("012C"));
            Assert.Throws<Exception>(() => Utilities.StringToByteArrayFastest("123"));
        }

        [Fact]
        public void ParseResponseReadsTaggedFields()
        {
            Dictionary<PCLTags, string> tags;
            string status;
            // The expected values fit a layout of tag name, three-digit length, then value: RET,
            // 002, 00; then, after the 0x1C separator, pan, 004, 4111, which is matched to PAN
            // despite the lower case.
            Assert.True(Utilities.ParseResponse("HDR00RET00200\u001cpan0044111", out tags, out status));
            Assert.Equal("00", tags[PCLTags.RET]);
            Assert.Equal("4111", tags[PCLTags.PAN]);
            // An unknown tag name makes the whole parse fail and leaves tags null rather than
            // partly filled.
            Assert.False(Utilities.ParseResponse("HDR00XYZ00200", out tags, out status));
            Assert.Null(tags);
        }

        [Fact]
        public void CommandsGoThroughTransport()
        {
            RecordingPclManager pcl = new RecordingPclManager();
            IcmCommandsManager icm = new IcmCommandsManager(pcl);
            // The bridge is started once per process: let the PCL driver tests start the real one.
            typeof(IcmCommandsManager).GetField("pclManagerStarted", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            string response, status, command;

            Assert.True(icm.CA0("127.0.0.1", "1", out response, out status));
            Assert.Equal("CA01", pcl.sent[0]);
            Assert.Equal("REPLY", response);

            Assert.True(icm.SendTicket("127.0.0.1", "HOLA", out command, out response, out status));
            Assert.Equal("38|REQUEST:MSH|TIMEOUT:060|TXT_TCKT:HOLA", pcl.sent[1]);
            // These two entries are every StartTCPCommunication call that CA0 and SendTicket made
            // between them.
            Assert.Equal(new[] { 1080, 1081 }, pcl.ports.ToArray());

            Assert.True(icm.PrintTicket("127.0.0.1", new[] { "uno", "dos" }, out command));
            // PrintTicket sends each line as a message of its own, at indices 2 and 3.
            Assert.Equal(new[] { "uno", "dos" }, pcl.sent.GetRange(2, 2).ToArray());

            Assert.True(icm.CA9("127.0.0.1", "03", Encoding.ASCII.GetBytes("ABC"), out response, out status));
            Assert.Equal("CA903ABC", pcl.sent[4]);

            pcl.serverUp = false;
            // With GetServerStatus false, CA8 throws a plain Exception with this message instead
            // of returning false.
            Exception e = Assert.Throws<Exception>(() => icm.CA8("127.0.0.1", out response, out status));
            Assert.Equal("Error al iniciar bridge con Pinpad", e.Message);
        }

        [Fact]
        public void TicketUtilities()
        {
            TicketData data = new TicketData();
            data[TicketFields.AUTHCODE] = "123";
            data[TicketFields.PAN] = "4111";
            data[TicketFields.HOST_MESSAGE] = "APROBADA";
            // Each set field appears as KEY=value between & signs; with none set, only a single &
            // is left.
            Assert.Equal("&AUTHCODE=123&PAN=4111&HOST_MESSAGE=APROBADA&", IcmPcl.TicketUtilities.TicketUtilities.GetTicketData(data));
            Assert.Equal("&", IcmPcl.TicketUtilities.TicketUtilities.GetTicketData(new TicketData()));

            Assert.Equal("Reimpresión", 14.transaccionesToString());
            // A code with no name gives an empty string, while transaccionesToService falls back
            // to PAYMENT for 99.
            Assert.Equal("", 3.transaccionesToString());
            Assert.Equal("REFUND", 6.transaccionesToService());
            Assert.Equal("CANCELLATION", 7.transaccionesToService());
            Assert.Equal("PAYMENT", 99.transaccionesToService());
        }
    }
}
