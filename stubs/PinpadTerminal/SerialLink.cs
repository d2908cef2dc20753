// Serial line of the terminal stand-in (stands in for the pinpad's RS-232 / USB-serial port that
// 017 Pinpad.Pinpad opens as puertoCom). A pseudo-terminal: its slave side (/dev/pts/N, or the
// symlink given) is the port name. Framing as the driver writes it: ENQ is answered with ACK;
// STX payload ETX LRC is answered with ACK, then STX reply ETX LRC (LRC = XOR of reply + ETX).
// Firmware packets (STX "CA9" + 2-byte length + binary data + ETX + LRC) are read by length.
// Answers the driver left unread are dropped at its next request. Mono's SerialPort needs
// native/libptyioctl.so preloaded to open a pty.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace PinpadTerminal
{
    public class SerialLink : IDisposable
    {
        const byte STX = 2, ETX = 3, ENQ = 5, ACK = 6;

        [StructLayout(LayoutKind.Sequential)]
        struct PollFd { public int fd; public short events; public short revents; }

        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] static extern int symlink(string target, string path);
        [DllImport("libc", SetLastError = true)] static extern int tcflush(int fd, int queue);
        [DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern int poll([In, Out] PollFd[] fds, uint nfds, int timeout);

        readonly Terminal terminal;
        readonly int master, slave;
        readonly Thread reader;
        readonly string link;
        volatile bool stop;

        /// <summary>Device path to use as puertoCom.</summary>
        public string PortName { get; private set; }

        public SerialLink(Terminal terminal, string link = null)
        {
            this.terminal = terminal;
            master = posix_openpt(2 | 0x100); // O_RDWR | O_NOCTTY
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
                throw new IOException("No pseudo-terminal: errno " + Marshal.GetLastWin32Error());
            PortName = Marshal.PtrToStringAnsi(ptsname(master));
            // Holding the slave open keeps the line up (and its settings) between the driver's opens.
            slave = open(PortName, 2 | 0x100);
            if (link != null)
            {
                if (File.Exists(link)) File.Delete(link);
                if (symlink(PortName, link) != 0)
                    throw new IOException("No symlink " + link + ": errno " + Marshal.GetLastWin32Error());
                this.link = link;
                PortName = link;
            }
            reader = new Thread(Run) { IsBackground = true, Name = "PinpadTerminal serial" };
            reader.Start();
        }

        int ReadByte()
        {
            byte[] one = new byte[1];
            PollFd[] fds = { new PollFd { fd = master, events = 1 } };
            while (!stop)
            {
                if (poll(fds, 1, 200) > 0 && (fds[0].revents & 1) != 0 && (long)read(master, one, (IntPtr)1) == 1)
                    return one[0];
                if (fds[0].revents != 0 && (fds[0].revents & 1) == 0)
                    Thread.Sleep(50); // hang-up without data: wait for the driver to open again
            }
            return -1;
        }

        void Send(byte[] data)
        {
            write(master, data, (IntPtr)data.Length);
        }

        void Reply(string payload)
        {
            byte[] body = Encoding.ASCII.GetBytes(payload);
            byte[] frame = new byte[body.Length + 3];
            frame[0] = STX;
            Buffer.BlockCopy(body, 0, frame, 1, body.Length);
            frame[body.Length + 1] = ETX;
            byte lrc = ETX;
            foreach (byte b in body) lrc ^= b;
            frame[body.Length + 2] = lrc;
            Send(new[] { ACK });
            Send(frame);
        }

        void Run()
        {
            while (!stop)
            {
                int b = ReadByte();
                // A new request makes any answer the driver left unread stale: drop it, as a real
                // port does when the driver closes it (TCIFLUSH on the line's input queue).
                if (b == ENQ || b == STX)
                    tcflush(slave, 0);
                if (b == ENQ)
                {
                    Send(new[] { ACK });
                }
                else if (b == STX)
                {
                    List<byte> payload = new List<byte>();
                    int c;
                    while ((c = ReadByte()) >= 0 && c != ETX)
                    {
                        payload.Add((byte)c);
                        if (payload.Count == 3 && Encoding.ASCII.GetString(payload.ToArray()) == "CA9")
                        {
                            int length = (ReadByte() << 8) | ReadByte();
                            byte[] data = new byte[length];
                            for (int i = 0; i < length; i++) data[i] = (byte)ReadByte();
                            ReadByte(); // ETX
                            ReadByte(); // LRC
                            Reply(terminal.FirmwarePacket(data));
                            payload = null;
                            break;
                        }
                    }
                    if (payload == null || c < 0)
                        continue;
                    ReadByte(); // LRC
                    Reply(terminal.Handle(Encoding.ASCII.GetString(payload.ToArray())));
                }
            }
        }

        public void Dispose()
        {
            stop = true;
            reader.Join(1000);
            close(slave);
            close(master);
            if (link != null && File.Exists(link)) File.Delete(link);
        }
    }
}
