/*
 * Drives the pinpad one command per call. Most methods open a TCP session through the injected
 * IPclManager, build the request from the Utilities format table and hand the bytes to
 * SendCommand. They then close the session and return SendCommand's result, passing its response
 * and status text out. A static flag shared by all instances makes the constructor call the
 * manager's StartCommunication until one call succeeds, and the instance field result holds
 * whichever connect or disconnect step ran last. CE6 skips the open and close steps, while
 * SendTicket and PrintTicket use text ticket framing instead of a Utilities byte message.
 */
using IcmPcl.Strings;
using System;
using System.Linq;

namespace IcmPcl
{
    public class IcmCommandsManager
    {
        /// <summary>
        /// Static, so once any instance's StartCommunication succeeds, later instances skip it even
        /// when given a different IPclManager. A false result leaves it unset, so the next
        /// constructor tries again.
        /// </summary>
        static bool pclManagerStarted;
        static bool bridgeStarted;
        IPclManager pclManager;
        /// <summary>
        /// Overwritten by the constructor, StartCommunication and StopTcpCommunication, so it
        /// reflects only the most recent of those steps and never a command's outcome.
        /// </summary>
        bool result = true;

        #region Public methods       

        public IcmCommandsManager(IPclManager pclManager)
        {
            this.pclManager = pclManager;
            if(!pclManagerStarted)
            {
                result = pclManager.StartCommunication();
                pclManagerStarted = result;
            }
        }

        /// <summary>
        /// Requires the server to report ready, otherwise it throws. It then tries the TCP connect
        /// up to twice; if both attempts fail, it calls EndTCPCommunication before returning false.
        /// The command methods below ignore this return value, so only the exception keeps them
        /// from sending.
        /// </summary>
        public bool StartCommunication(string settingIpPinpad, int port = 1080)
        {
            result = pclManager.GetServerStatus();
            if (result)
            {
                result = pclManager.StartTCPCommunication(settingIpPinpad, port);
            }
            else
            {
                throw new Exception("Error al iniciar bridge con Pinpad");
            }
            // A single retry of the same connect: a failure on the first attempt followed by a
            // success still returns true.
            if (!result)
            {
                result = pclManager.StartTCPCommunication(settingIpPinpad, port);
            }
            if (!result)
            {
                pclManager.EndTCPCommunication();
            }
            return result;
        }

        public bool StopTcpCommunication()
        {
            result = pclManager.EndTCPCommunication();
            return result;
        }

        /// <summary>
        /// With the format "CC0{0}", the request text is "CC0030", sent as UTF-8.
        /// </summary>
        public bool CC0(string settingIpPinpad, out string response, out string statusMessage)
        {
            StartCommunication(settingIpPinpad);
            statusMessage = Messages.ResourceManager.GetString("Error_Unexpected");
            byte[] message = Utilities.CreateMessage(Command.CC0, "030");
            bool returnValue = pclManager.SendCommand(message, out response, out statusMessage);
            StopTcpCommunication();
            return returnValue;
        }

        public bool CC1(string settingIpPinpad, string amount, string cashback, string currency,
            string transacionType, out string response, out string statusMessage)
        {
            StartCommunication(settingIpPinpad);
            statusMessage = Messages.ResourceManager.GetString("Error_Unexpected");
            // Fields are concatenated with no separators, in this order: a 12-digit local
            // timestamp in yyMMddHHmmss order, transaction type, amount, cashback, a literal 0,
            // currency and the fixed trailing digits. Callers must pass each value at the width
            // the device expects, since nothing here pads or checks them.
            byte[] message = Utilities.CreateMessage(Command.CC1, DateTime.Now.ToString("yyMMddHHmmss"),
               transacionType, amount, cashback, currency,"12111111");
            bool returnValue = pclManager.SendCommand(message, out response, out statusMessage);
            StopTcpCommunication();
            return returnValue;
        }

        /// <summary>
        /// B5 and B6 default to empty, so a plain call sends "CC4" followed by resp alone.
        /// ReceiveTimeout is the only parameter in this class that overrides the manager's default
        /// wait.
        /// </summary>
        public bool CC4(string settingIpPinpad, string resp, out string response, out string statusMessage, string B5 = "", string B6 = "", int ReceiveTimeout = 90000)
        {
            StartCommunication(settingIpPinpad);
            statusMessage = Messages.ResourceManager.GetString("Error_Unexpected");
            byte[] message = Utilities.CreateMessage(Command.CC4, resp, B5, B6);
            bool returnValue = pclManager.SendCommand(message, out response, out statusMessage, ReceiveTimeout);
            StopTcpCommunication();
            return returnValue;
        }

        public bool CE1(string settingIpPinpad, string amount, string cashback, string currency,
            string transacionType, out string response, out string statusMessage)
        {
            StartCommunication(settingIpPinpad);
            statusMessage = Messages.ResourceManager.GetString("Error_Unexpected");
            // Packs the same values as CC1, but the CE1 format inserts its own literal zeros and
            // fixed tail and takes no extra parameter.
            byte[] message = Utilities.CreateMessage(Command.CE1, DateTime.Now.ToString("yyMMddHHmmss"),
               transacionType, amount, cashback, currency);
            bool returnValue = pclManager.SendCommand(message, out response, out statusMessage);
            StopTcpCommunication();
            return returnValue;
        }

        public bool CE4(string settingIpPinpad, string resp, out string response, out string statusMessage, string Q8 = "", string Q9 = "")
        {
            StartCommunication(settingIpPinpad);
            statusMessage = Messages.ResourceManager.GetString("Error_Unexpected");
            // Parts are joined by '!', so with the empty defaults the text is "CE4" + resp + "!!".
            // A '!' inside resp would shift the fields.
            byte[] message = Utilities.CreateMessage(Command.CE4, resp, Q8, Q9);
            bool returnValue = pclManager.SendCommand(message, out response, out statusMessage);
            StopTcpCommunication();
            return returnValue;
        }

        /// <summary>
        /// Does not open or close the TCP session, so it only reaches the pinpad when a session is
        /// already open from an earlier StartCommunication.
        /// </summary>
        public bool CE6(out string response, out string statusMessage)
        {
            statusMessage = Messages.ResourceManager.GetString("Error_Unexpected");
            byte[] message = Utilities.CreateMessage(Command.CE6);
            return pclManager.SendCommand(message, out response, out statusMessage);
        }

        public bool CC6(string settingIpPinpad, out string response, out string statusMessage)
        {
            StartCommunication(settingIpPinpad);
            statusMessage = Messages.ResourceManager.GetString("Error_Unexpected");
            byte[] message = Utilities.CreateMessage(Command.CC6);
            bool returnValue = pclManager.SendCommand(message, out response, out statusMessage);
            StopTcpCommunication();
            return returnValue;
        }

        public bool CA0(string settingIpPinpad, string activate, out string response, out string statusMessage)
        {
            StartCommunication(settingIpPinpad);
            statusMessage = Messages.ResourceManager.GetString("Error_Unexpected");
            byte[] message = Utilities.CreateMessage(Command.CA0, activate);
            bool returnValue = pclManager.SendCommand(message, out response, out statusMessage);
            StopTcpCommunication();
            return returnValue;
        }

        public bool CA1(string settingIpPinpad, out string response, out string statusMessage)
        {
            StartCommunication(settingIpPinpad);
            statusMessage = Messages.ResourceManager.GetString("Error_Unexpected");
            byte[] message = Utilities.CreateMessage(Command.CA1);
            bool returnValue = pclManager.SendCommand(message, out response, out statusMessage);
            StopTcpCommunication();
            return returnValue;
        }

        public bool CA2(string settingIpPinpad, string tokenEX, out string response, out string statusMessage)
        {
            StartCommunication(settingIpPinpad);
            statusMessage = Messages.ResourceManager.GetString("Error_Unexpected");
            byte[] message = Utilities.CreateMessage(Command.CA2, tokenEX);
            bool returnValue = pclManager.SendCommand(message, out response, out statusMessage);
            StopTcpCommunication();
            return returnValue;
        }

        public bool CA5(string settingIpPinpad, string tokenET, out string response, out string statusMessage)
        {
            StartCommunication(settingIpPinpad);
            statusMessage = Messages.ResourceManager.GetString("Error_Unexpected");
            byte[] message = Utilities.CreateMessage(Command.CA5, tokenET);
            bool returnValue = pclManager.SendCommand(message, out response, out statusMessage);
            StopTcpCommunication();
            return returnValue;
        }

        public bool CA6(string settingIpPinpad, out string response, out string statusMessage)
        {
            StartCommunication(settingIpPinpad);
            statusMessage = Messages.ResourceManager.GetString("Error_Unexpected");
            byte[] message = Utilities.CreateMessage(Command.CA6);
            bool returnValue = pclManager.SendCommand(message, out response, out statusMessage);
            StopTcpCommunication();
            return returnValue;
        }

        public bool CA8(string settingIpPinpad, out string response, out string statusMessage)
        {
            StartCommunication(settingIpPinpad);
            statusMessage = Messages.ResourceManager.GetString("Error_Unexpected");
            byte[] message = Utilities.CreateMessage(Command.CA8);
            bool returnValue = pclManager.SendCommand(message, out response, out statusMessage);
            StopTcpCommunication();
            return returnValue;
        }

        /// <summary>
        /// One firmware packet: the CA9 format with longitud, followed by datos as raw bytes.
        /// </summary>
        public bool CA9(string settingIpPinpad, string longitud, byte[] datos, out string response, out string statusMessage)
        {
            StartCommunication(settingIpPinpad);
            statusMessage = Messages.ResourceManager.GetString("Error_Unexpected");
            // The empty second argument fills the format's {1}, leaving "CA9" plus longitud as
            // UTF-8. Then datos is appended unencoded; a null datos makes Concat throw before
            // anything is sent.
            byte[] message = Utilities.CreateMessage(Command.CA9, longitud, "").Concat(datos).ToArray();
            bool returnValue = pclManager.SendCommand(message, out response, out statusMessage);
            StopTcpCommunication();
            return returnValue;
        }

        public bool Custom(string settingIpPinpad, string data, out string response, out string statusMessage)
        {
            StartCommunication(settingIpPinpad);
            statusMessage = Messages.ResourceManager.GetString("Error_Unexpected");
            // The CUSTOM format is just "{0}", so data goes out verbatim as UTF-8 and must already
            // carry its own command code.
            byte[] message = Utilities.CreateMessage(Command.CUSTOM, data);
            bool returnValue = pclManager.SendCommand(message, out response, out statusMessage);
            StopTcpCommunication();
            return returnValue;
        }

        public bool SendTicket(string settingIpPinpad, string ticket, out string commandMessage, out string response, out string statusMessage)
        {
            // Tickets go to port 1081, not the default 1080 that the other commands use.
            StartCommunication(settingIpPinpad, 1081);
            statusMessage = Messages.ResourceManager.GetString("Error_Unexpected");
            commandMessage = Utilities.CreateStringMessage(Command.Ticket, "060", ticket);
            // The +1 counts the '|' added next but not the length digits themselves: a
            // 40-character body becomes "41|" plus the body. The count is in characters, so it
            // differs from the UTF-8 byte count when the ticket holds non-ASCII text.
            int totalLength = commandMessage.Length + 1;
            commandMessage = string.Format("{0}|{1}", totalLength, commandMessage);
            bool returnValue = pclManager.SendCommand(System.Text.Encoding.UTF8.GetBytes(commandMessage), out response, out statusMessage);
            StopTcpCommunication();
            return returnValue;
        }

        /// <summary>
        /// Needs at least two elements, since indexes 0 and 1 are read directly; an array with
        /// fewer throws IndexOutOfRangeException.
        /// </summary>
        public bool PrintTicket(string settingIpPinpad, string[] ticket, out string commandMessage)
        {
            StartCommunication(settingIpPinpad, 1080);
            var uno = ticket[0];
            var dos = ticket[1];

            var todo = ticket[0];
            todo += ticket[1];
            // The framed text of both parts joined is returned in commandMessage, while the device
            // receives the two elements raw through sendReceive below.
            commandMessage = Utilities.CreateStringMessage(Command.Ticket, "060", todo);
            int totalLength = commandMessage.Length + 1;
            commandMessage = string.Format("{0}|{1}", totalLength, commandMessage);
            bool returnValuefirst = pclManager.sendReceive(uno, false, false);
            // Only this second send decides the return value.
            bool returnValue = pclManager.sendReceive(dos, false, false);
            StopTcpCommunication();
            return returnValue;
        }
        #endregion
    }
}
