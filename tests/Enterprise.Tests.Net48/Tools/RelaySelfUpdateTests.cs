/*
 * Sets up a relay folder and a server folder, starts UpdateServer.exe and RelaySinPantallas.exe
 * under Mono on free ports, and sends ActualizaAppYDll to the relay over TCP. The relay's
 * AppConfig.xml comes from the build output, with the update host and port and its own socket
 * address pointed at those local ports. One request is sent while both sides hold the same files,
 * and one after the server manifest gains a new file. The files left in the relay folder show
 * which case the relay took.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace Enterprise.Tests.Tools
{
    /// <summary>
    /// 015's ActualizaAppYDll through the relay's socket, against the UpdateServer stand-in: downloads
    /// Updater.exe and CreateFileVersions.exe, runs 011 in the relay folder, compares with the server's
    /// versionFile.v and starts Updater.exe only when they differ.
    /// </summary>
    public class RelaySelfUpdateTests
    {
        [Fact]
        public void ActualizaAppYDll_starts_the_updater_only_when_the_server_manifest_differs()
        {
            ToolRun.EnsureDisplay();
            var relay = ToolRun.NewFolder("relay");
            var srvRoot = ToolRun.NewFolder("srv");
            // The served files sit at this nested path below the root that UpdateServer receives
            // as --UpdateRoot.
            var srv = Path.Combine(srvRoot, "update", "talrinex", "relaysinpantallas");
            Directory.CreateDirectory(srv);
            // Puts the relay and the build-output assemblies it references into both folders, so
            // both sides start with the same files.
            CopyWithReferences("RelaySinPantallas.exe", relay, srv);
            File.Copy(Path.Combine(ToolRun.Bin, "ConfigCVL.xml"), Path.Combine(relay, "ConfigCVL.xml"));
            foreach (var f in new[] { "Updater.exe", "CreateFileVersions.exe" })
                File.Copy(Path.Combine(ToolRun.Bin, f), Path.Combine(srv, f));
            Assert.Equal(0, ToolRun.Mono(Path.Combine(srv, "CreateFileVersions.exe"), "", srv));

            // srvPort serves UpdateServer's URL and the relay's update connection; relayPort is
            // where the relay listens for requests.
            int srvPort = ToolRun.FreePort(), relayPort = ToolRun.FreePort();
            var cfg = XDocument.Load(Path.Combine(ToolRun.Bin, "AppConfig.xml"));
            cfg.Root.SetElementValue("updateHostConex", "127.0.0.1");
            cfg.Root.SetElementValue("updatePortConex", srvPort.ToString());
            cfg.Root.SetElementValue("socketIp", "127.0.0.1");
            cfg.Root.SetElementValue("socketPort", relayPort.ToString());
            cfg.Save(Path.Combine(relay, "AppConfig.xml"));

            Process server = null, relayProcess = null;
            try
            {
                server = ToolRun.StartMono(Path.Combine(ToolRun.Bin, "UpdateServer.exe"),
                    "--UpdateRoot \"" + srvRoot + "\" --urls http://127.0.0.1:" + srvPort + "/", srvRoot, srvPort);
                relayProcess = ToolRun.StartMono(Path.Combine(relay, "RelaySinPantallas.exe"), "", relay, relayPort);

                // Same files on both sides: no update, the downloaded manifest stays.
                Assert.Equal("|Respuesta=|dcs_form=ActualizaAppYDll|", Send(relayPort, "|dcs_form=ActualizaAppYDll|"));
                // versionFileNew.v still being present marks the no-update case; the second
                // request below expects it gone.
                Assert.True(File.Exists(Path.Combine(relay, "versionFile.v")));
                Assert.True(File.Exists(Path.Combine(relay, "versionFileNew.v")));
                Assert.True(File.Exists(Path.Combine(relay, "Updater.exe")));

                // A file the relay lacks appears on the server: the relay starts Updater.exe.
                File.WriteAllText(Path.Combine(srv, "nuevo.txt"), "n");
                // Regenerating the server manifest adds a record for nuevo.txt, so it no longer
                // matches the relay's.
                Assert.Equal(0, ToolRun.Mono(Path.Combine(srv, "CreateFileVersions.exe"), "", srv));
                Assert.Equal("|Respuesta=|dcs_form=ActualizaAppYDll|", Send(relayPort, "|dcs_form=ActualizaAppYDll|"));
                Assert.False(File.Exists(Path.Combine(relay, "versionFileNew.v")));
                var log = Path.Combine(relay, "Updater.log");
                // Updater.exe runs as its own process, so its log is polled up to 100 times at 100
                // ms, about 10 seconds, before being read.
                for (var i = 0; i < 100 && !File.Exists(log); i++) Thread.Sleep(100);
                Assert.Contains("Updater started", File.ReadAllText(log));
            }
            finally
            {
                // Runs even when an assertion fails; it kills only processes that were started and
                // are still running.
                foreach (var p in new[] { relayProcess, server })
                    if (p != null && !p.HasExited) p.Kill();
            }
            // Reached only when every assertion passed, so a failing run leaves both folders on
            // disk.
            Directory.Delete(relay, true);
            Directory.Delete(srvRoot, true);
        }

        /// <summary>The relay program and the assemblies it loads (with their .config), as built beside the tests, into each folder.</summary>
        static void CopyWithReferences(string file, params string[] folders)
        {
            var path = Path.Combine(ToolRun.Bin, file);
            // When a folder already has the file, the method returns without visiting references.
            // That ends the recursion for assemblies already copied, including ones shared by
            // several references.
            foreach (var dir in folders)
                if (!File.Exists(Path.Combine(dir, file)))
                {
                    File.Copy(path, Path.Combine(dir, file));
                    if (File.Exists(path + ".config")) File.Copy(path + ".config", Path.Combine(dir, file + ".config"));
                }
                else return;
            // Only references that exist as a .dll in Bin are copied; any other reference is
            // skipped.
            foreach (var r in Assembly.ReflectionOnlyLoadFrom(path).GetReferencedAssemblies())
                if (File.Exists(Path.Combine(ToolRun.Bin, r.Name + ".dll")))
                    CopyWithReferences(r.Name + ".dll", folders);
        }

        static string Send(int port, string payload)
        {
            using (var c = new TcpClient("127.0.0.1", port))
            {
                var s = c.GetStream();
                // The frame is a four-digit, zero-padded total length that counts the prefix,
                // followed by the payload. The 27-character '|dcs_form=ActualizaAppYDll|' gets the
                // prefix '0031'. ISO-8859-1 uses one byte per character, so this length equals the
                // byte count.
                var req = Encoding.GetEncoding("ISO-8859-1").GetBytes((payload.Length + 4).ToString("D4") + payload);
                s.Write(req, 0, req.Length);
                s.ReadTimeout = 60000;
                var ms = new MemoryStream();
                // CopyTo reads until the relay closes the connection, so the whole reply is
                // returned, and the 60-second timeout bounds a stalled read.
                s.CopyTo(ms);
                return Encoding.GetEncoding("ISO-8859-1").GetString(ms.ToArray());
            }
        }
    }
}
