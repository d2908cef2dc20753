/*
 * Wraps a native service library and a utility library behind IPclManager, and talks to the device
 * over one TCP socket held in the field s. StartCommunication starts the native service, polls its
 * status with a timer, then adds two dynamic bridges on ports 1080 and 1081. StartTCPCommunication
 * replaces s with a newly connected socket. sendReceive and SendCommand write to that socket and
 * read into the shared bytesRecv buffer, and EndTCPCommunication shuts it down. Sends made before
 * a successful connect throw inside their try blocks and come back as false.
 */
namespace WindowsPclManager
{
    using IcmPcl;
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading.Tasks;
    using System.Timers;

    public class PclManager : IPclManager
    {
        /// <summary>
        /// Starts unconnected; StartTCPCommunication swaps in a fresh connected socket on every
        /// call.
        /// </summary>
        private Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        /// <summary>
        /// Shared 1024-byte receive buffer; each receive overwrites it, so the text of a reply must
        /// be read from it before the next call.
        /// </summary>
        private byte[] bytesRecv = new byte[0x400];
        private TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();
        /// <summary>
        /// These sizes match the SizeConst values of szPort (7), Address (13) and szName (248) in
        /// the marshalled classes below.
        /// </summary>
        public const int PORT_SIZE = 7;
        public const int ADDRESS_SIZE = 13;
        public const int MAX_NAME_SIZE = 248;
        private bool retCode;

        [DllImport("PCLService.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool startPclService();
        [DllImport("PCLService.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool stopPclService();
        [DllImport("PCLService.dll", CallingConvention=CallingConvention.Cdecl)]
        public static extern bool serverStatus([MarshalAs(UnmanagedType.LPStr)] StringBuilder result);
        [DllImport("PCLService.dll", CallingConvention=CallingConvention.Cdecl)]
        public static extern bool doUpdate(ref uint result);
        [DllImport("PCLService.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern bool tmsReadParam(StringBuilder addr, uint addrSize, StringBuilder port, uint portSize, StringBuilder identifier, uint identifierSize, [In, Out] tms_ssl_parameter_t ssl_profiles, StringBuilder result);
        [DllImport("PCLService.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern bool tmsWriteParam(string addr, string port, string identifier, string ssl_profile, string result);
        [DllImport("PCLService.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern bool getFullSerialNumber(StringBuilder fullSN, uint fullSNSize);
        [DllImport("PCLService.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int addDynamicBridge(int port, int direction);
        [DllImport("PclUtilities.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern int getUSBDevices([In, Out] USB_COMPANION_INFO pCompanions, ref int pdwSize, ref int pdwEntries);
        [DllImport("PclUtilities.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern bool activateUSBDevice(string pCom);
        [DllImport("PclUtilities.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern int getPairedDevices([In, Out] BLUETOOTH_COMPANION_INFO pCompanions, ref int pdwSize, ref int pdwEntries);

        /// <summary>
        /// Returns true when Send reports more than zero bytes written, and false on any exception;
        /// what is received is not part of the result.
        /// </summary>
        public bool sendReceive(string message, bool isOnlySend, bool keepSocket)
        {
            bool flag = false;
            try
            {
                if (this.s.Send(Encoding.ASCII.GetBytes(message)) > 0)
                    flag = true;
                if (!isOnlySend)
                {
                    // 30000 ms, so a reply that does not arrive in 30 s throws and the method
                    // returns false.
                    this.s.ReceiveTimeout = 0x7530;
                    // Fills the buffer with spaces first, so bytes past the end of a short reply
                    // stay as spaces instead of holding the previous reply.
                    this.bytesRecv = Encoding.ASCII.GetBytes(new string(' ', 0x400));
                    int num = 0;
                    num = this.s.Receive(this.bytesRecv);
                }
            }
            catch (Exception exception)
            {
                flag = false;
                Console.WriteLine("Unexpected exception : {0}", exception.ToString());
            }
            return flag;
        }

        /// <summary>
        /// message must hold at least three bytes: the default response is built outside the try,
        /// and a shorter array throws to the caller.
        /// </summary>
        public bool SendCommand(byte[] message, out string response, out string statusMessage, int ReceiveTimeout = 90000)
        {
            statusMessage = "";
            // The default is the first three bytes plus "97"; for a message starting with "C00" it
            // is "C0097". It is kept when the receive returns 0 bytes.
            response = Encoding.UTF8.GetString(new byte[] { message[0], message[1], message[2] }) + "97";
            try
            {
                s.Send(message);
                s.ReceiveTimeout = ReceiveTimeout;
                int num = this.s.Receive(this.bytesRecv);
                if (num > 0)
                {
                    string responsesText = Encoding.UTF8.GetString(this.bytesRecv, 0, num);
                    response = responsesText;
                    statusMessage = "OK";
                }
                // Returns true when the send and receive do not throw, even when no bytes arrived;
                // statusMessage is "OK" only when data was read.
                return true;
            }
            catch (Exception exception)
            {
                statusMessage = "";
                Console.WriteLine("Unexpected exception : {0}", exception.ToString());
            }
            return false;
        }

        /// <summary>
        /// Polls serverStatus every 300 ms on a timer thread. The poll stops on the first non-empty
        /// reply or on the 20th try, which is about 6 s. The 60 s wait is an outer limit.
        /// </summary>
        public bool GetServerStatus() {
            // A fresh source is made on each call because a TaskCompletionSource can be completed
            // only once.
            taskCompletionSource = new TaskCompletionSource<bool>();
            bool status = false;
            int retries = 0;
            Timer timer = new Timer(300);
            timer.Elapsed += (s, e) => {
                StringBuilder stringBuilderResult = new StringBuilder(10);
                // status is a captured local written from the timer thread; after the wait, the
                // caller returns whatever value it holds.
                status = PclManager.serverStatus(stringBuilderResult);
                Console.WriteLine(string.Format("Actual Server Status : {0}", status));
                retries++;

                if (stringBuilderResult.Length > 0)
                {
                    timer.Stop();
                    taskCompletionSource.SetResult(status);
                }
                if (retries == 20)
                {
                    timer.Stop();
                    taskCompletionSource.SetResult(status);
                }
            };
            timer.Start();
            // The return value of Wait is ignored; after 60 s the method returns the last polled
            // status.
            taskCompletionSource.Task.Wait(60000); // 60s
            Console.WriteLine(string.Format("Completed with Status : {0}", status));
            return status;
        }

        /// <summary>
        /// If startPclService returns false, the method returns false at once, with no polling and
        /// no bridges.
        /// </summary>
        public bool StartCommunication()
        {
            taskCompletionSource = new TaskCompletionSource<bool>();
            bool status = false;
            status = startPclService();
            int retries = 0;
            if (status)
            {
                Timer timer = new Timer(300);
                timer.Elapsed += (s, e) =>
                {
                    StringBuilder stringBuilderResult = new StringBuilder(10);
                    status = PclManager.serverStatus(stringBuilderResult);
                    Console.WriteLine(string.Format("Actual Server Status : {0}", status));
                    retries++;

                    if (stringBuilderResult.Length > 0)
                    {
                        timer.Stop();
                        taskCompletionSource.SetResult(status);
                    }
                    if (retries == 20)
                    {
                        timer.Stop();
                        taskCompletionSource.SetResult(status);
                    }
                };
                timer.Start();
                taskCompletionSource.Task.Wait(60000); // 60s
                Console.WriteLine(string.Format("Completed with Status : {0}", status));
                // The bridges are added whatever the final status is. Their return codes are
                // ignored.
                AddDynamicBridge(1080, 0);
                AddDynamicBridge(1081, 0);
            }
            return status;
        }

        /// <summary>
        /// The second argument is passed as the native direction parameter.
        /// </summary>
        public int AddDynamicBridge(int port, int address)
        {
            return addDynamicBridge(port, address);
        }

        public bool StopCommunication()
        {
            return stopPclService();
        }

        /// <summary>
        /// IPAddress.Parse runs before the try, so a malformed address string throws to the caller
        /// instead of returning false.
        /// </summary>
        public bool StartTCPCommunication(string settingIpPinpad, int port = 1080)
        {
            Console.WriteLine(string.Format("Open Port: {0}", port));
            Pinpad.settings settings = new Pinpad.settings();
            IPEndPoint remoteEP = new IPEndPoint(IPAddress.Parse(settingIpPinpad), port);
            // The previous socket in s is replaced without being closed here.
            this.s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                // Connect blocks until it connects or fails; any failure is logged and turns into
                // false.
                this.s.Connect(remoteEP);
                Console.WriteLine("Socket connected to {0}", this.s.RemoteEndPoint.ToString());
                return true;
            }
            catch (ArgumentNullException exception)
            {
                Console.WriteLine("ArgumentNullException : {0}", exception.ToString());
            }
            catch (SocketException exception2)
            {
                Console.WriteLine("SocketException : {0}", exception2.ToString());
            }
            catch (Exception exception3)
            {
                Console.WriteLine("Unexpected exception : {0}", exception3.ToString());
            }
            return false;
        }

        public bool ActivatePclPort(string port)
        {
            bool result = activateUSBDevice(port);
            Console.WriteLine(string.Format("Activated port {0}: {1}", port, result));
            return result;
        }

        /// <summary>
        /// Returns true both after a clean shutdown and after an exception, so callers cannot tell
        /// the two apart.
        /// </summary>
        public bool EndTCPCommunication()
        {
            try
            {
                this.s.Shutdown(SocketShutdown.Both);
                this.s.Close();
                return true;
            }
            catch (Exception exception)
            {
                Console.WriteLine("Unexpected exception : {0}", exception.ToString());
            }
            return true;
        }

        /// <summary>
        /// Sequential layout matches the native struct field by field; the two strings are inline
        /// buffers of 240 and 12 characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class tms_ssl_parameter_t
        {
            public uint nb_ssl_profile;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0xf0)]
            public string ssl_profiles;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=12)]
            public string current_ssl_profile;
        }

        /// <summary>
        /// Passed to getUSBDevices, which reports buffer size and entry count through its ref
        /// arguments. CharSet.Auto sets how the inline strings are marshalled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
        public class USB_COMPANION_INFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=7)]
            public string szPort;
            public bool fActivated;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0xf8)]
            public string szName;
        }

        /// <summary>
        /// Same layout pattern as USB_COMPANION_INFO, with a 13-character inline Address in place
        /// of the port.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
        public class BLUETOOTH_COMPANION_INFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=13)]
            public string Address;
            public bool fActivated;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0xf8)]
            public string szName;
        }
    }

}
