// Stand-in for the card terminal: starts its serial line (pseudo-terminal) and its PCL ports
// (loopback 1080 / 1081) and runs until stdin closes. Options: --mode chip|swipe|contactless,
// --pan N, --name TEXT, --link PATH (symlink to the pty, for puertoCom), --address IP.
using System;

namespace PinpadTerminal
{
    class Program
    {
        static int Main(string[] args)
        {
            Terminal terminal = new Terminal();
            string link = null, address = "127.0.0.1";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--mode": terminal.Card.Mode = args[i + 1]; break;
                    case "--pan": terminal.Card.Pan = args[i + 1]; break;
                    case "--name": terminal.Card.Name = args[i + 1]; break;
                    case "--link": link = args[i + 1]; break;
                    case "--address": address = args[i + 1]; break;
                    default: Console.Error.WriteLine("Opcion desconocida " + args[i]); return 2;
                }
            }
            using (SerialLink serial = new SerialLink(terminal, link))
            using (new PclLink(terminal, address))
            {
                Console.WriteLine("SERIAL " + serial.PortName);
                Console.WriteLine("PCL " + address + ":1080 (comandos) :1081 (tickets)");
                while (Console.ReadLine() != null) { }
                Console.WriteLine("Impreso: " + string.Join(" / ", terminal.Printed) + "; vouchers " + terminal.Vouchers.Count + "; tickets " + terminal.Tickets.Count);
            }
            return 0;
        }
    }
}
