/*
 * Runs Start_Stop_Stunnel.exe under Mono with each mode argument. Beside it sit a copy of
 * caltaZoService.exe and a stunnel.conf for one client tunnel on a free local port. The service
 * writes the switches it receives to caltaZoService.log. The test compares them in order, joined
 * by '|', and checks whether the tunnel's accept port takes connections.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Enterprise.Tests.Tools
{
    public class StartStopStunnelTests
    {
        /// <summary>
        /// An empty mode runs the full stop, uninstall, install and start cycle. '-Install' with a
        /// capital letter runs nothing, so the modes are matched case-sensitively.
        /// </summary>
        [Theory]
        [InlineData("", "-stop -quiet|-uninstall -quiet|-install -quiet|-start -quiet", true)]
        [InlineData("-uninstall", "-stop -quiet|-uninstall -quiet", false)]
        [InlineData("-restart", "-stop -quiet|-start -quiet", false)]   // not installed: -start refuses
        [InlineData("-install", "-install -quiet|-start -quiet", true)]
        [InlineData("-Install", "", false)]
        public void Each_mode_runs_the_service_switches_in_order(string mode, string calls, bool tunnelUp)
        {
            var dir = ToolRun.NewFolder("sss");
            File.Copy(Path.Combine(ToolRun.Bin, "Start_Stop_Stunnel.exe"), Path.Combine(dir, "Start_Stop_Stunnel.exe"));
            var service = Path.Combine(dir, "caltaZoService.exe");
            File.Copy(Path.Combine(ToolRun.Bin, "caltaZoService", "caltaZoService.exe"), service);
            // The copied service has to be executable, both for the tool and for the -stop call in
            // the finally block.
            ToolRun.Run("chmod", "+x \"" + service + "\"");
            var port = ToolRun.FreePort();
            // The connect target is a second free port with nothing behind it, so only whether the
            // accept side listens is tested.
            File.WriteAllText(Path.Combine(dir, "stunnel.conf"), "foreground = yes\npid =\n[gpay]\nclient = yes\n" +
                "accept = 127.0.0.1:" + port + "\nconnect = 127.0.0.1:" + ToolRun.FreePort() + "\n");
            try
            {
                Assert.Equal(0, ToolRun.Mono(Path.Combine(dir, "Start_Stop_Stunnel.exe"), mode));
                var log = Path.Combine(dir, "caltaZoService.log");
                // Each log line starts with a 20-character prefix that Substring(20) drops. With
                // no log there were no calls, which compares equal to the empty expected string.
                var lines = File.Exists(log) ? File.ReadAllLines(log).Select(l => l.Substring(20)) : new string[0];
                Assert.Equal(calls, string.Join("|", lines));
                Assert.Equal(tunnelUp, Listening(port));
            }
            finally
            {
                // Runs even after a failed assertion, so no tunnel is left running when the folder
                // is deleted.
                ToolRun.Run(service, "-stop");
                Directory.Delete(dir, true);
            }
        }

        static bool Listening(int port)
        {
            // A refused connection throws SocketException, which counts as not listening.
            try { using (new TcpClient("127.0.0.1", port)) return true; }
            catch (SocketException) { return false; }
        }
    }
}
