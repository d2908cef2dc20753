// PCL side of the terminal stand-in: stands in for the terminal as the PCL bridge (PCLService)
// exposes it, loopback TCP 1080 for commands and 1081 for tickets (016 PclManager / 012
// IcmCommandsManager connect to settingIpPinpad on those ports). Raw text, no framing: each
// message received is answered with one reply on the same connection.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PinpadTerminal
{
    public class PclLink : IDisposable
    {
        readonly Terminal terminal;
        readonly List<TcpListener> listeners = new List<TcpListener>();

        public PclLink(Terminal terminal, string address = "127.0.0.1", int commandPort = 1080, int ticketPort = 1081)
        {
            this.terminal = terminal;
            Listen(IPAddress.Parse(address), commandPort, terminal.Handle);
            Listen(IPAddress.Parse(address), ticketPort, terminal.HandleTicket);
        }

        void Listen(IPAddress address, int port, Func<string, string> handler)
        {
            TcpListener listener = new TcpListener(address, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            listeners.Add(listener);
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => Serve(client, handler)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true, Name = "PinpadTerminal " + port }.Start();
        }

        static void Serve(TcpClient client, Func<string, string> handler)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    byte[] buffer = new byte[8192];
                    while (true)
                    {
                        int n = stream.Read(buffer, 0, buffer.Length);
                        if (n <= 0) return;
                        StringBuilder message = new StringBuilder(Encoding.UTF8.GetString(buffer, 0, n));
                        // A message split over segments: take what follows within a short pause.
                        Thread.Sleep(20);
                        while (stream.DataAvailable && (n = stream.Read(buffer, 0, buffer.Length)) > 0)
                            message.Append(Encoding.UTF8.GetString(buffer, 0, n));
                        byte[] reply = Encoding.UTF8.GetBytes(handler(message.ToString()));
                        stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (Exception) { }
            }
        }

        public void Dispose()
        {
            foreach (TcpListener listener in listeners) listener.Stop();
        }
    }
}
