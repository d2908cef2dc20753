/*
 * Starts external programs as child processes for tests, each in its own temporary folder when
 * asked. It can start a virtual X display, run a program and wait for it with a 60 second limit,
 * or start a Mono server in the background and wait until its TCP port accepts connections. The
 * display is shared through the process-wide DISPLAY variable, which every child started
 * afterwards inherits, so EnsureDisplay has to run before any program that needs a display.
 * FreePort picks a port to pass to StartMono.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Enterprise.Tests.Tools
{
    /// <summary>Runs the tools' programs out of process (they end with Environment.Exit) in scratch folders.</summary>
    static class ToolRun
    {
        /// <summary>
        /// Working directory used by Run when the caller passes none.
        /// </summary>
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        static Process xvfb;
        static readonly object displayLock = new object();

        public static string NewFolder(string name)
        {
            // Adds the first 8 hex digits of a GUID with no dashes, so NewFolder("a") gives
            // something like tools-a-3f2c9a1b under the temp path and separate calls get separate
            // folders.
            var dir = Path.Combine(Path.GetTempPath(), "tools-" + name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>011 calls Application.EnableVisualStyles, which needs an X display: start Xvfb when none is set.</summary>
        public static void EnsureDisplay()
        {
            // The check and the start happen under one lock, so two concurrent callers cannot both
            // start Xvfb.
            lock (displayLock)
            {
                if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"))) StartXvfb();
            }
        }

        static void StartXvfb()
        {
            // Xvfb lives until the test process ends and closes the shell's standard input.
            xvfb = Process.Start(new ProcessStartInfo("sh", "-c \"Xvfb -displayfd 1 -nolisten tcp & x=$!; cat >/dev/null; kill $x\"")
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true });
            // With -displayfd 1, Xvfb writes the display number it picked to standard output.
            // ReadLine waits for that line, and a reply of "99" becomes ":99" in DISPLAY.
            Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine().Trim());
        }

        public static int Run(string file, string args, string workDir = null)
        {
            var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, WorkingDirectory = workDir ?? Bin };
            // Asks Mono to map file paths without regard to case.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(psi))
            {
                // After 60000 ms the child is killed and a TimeoutException names the command
                // line; otherwise its exit code is returned.
                if (!p.WaitForExit(60000)) { p.Kill(); throw new TimeoutException(file + " " + args); }
                return p.ExitCode;
            }
        }

        /// <summary>Starts a Mono program in the background and waits until it listens on the port.</summary>
        public static Process StartMono(string exe, string args, string workDir, int port)
        {
            // The exe path is quoted so that a path with spaces reaches mono as a single argument.
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args) { UseShellExecute = false, WorkingDirectory = workDir };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["LANG"] = "es_MX.UTF-8";
            var p = Process.Start(psi);
            for (var i = 0; i < 100 && !p.HasExited; i++, System.Threading.Thread.Sleep(100))
                try { using (new System.Net.Sockets.TcpClient("127.0.0.1", port)) return p; }
                catch (System.Net.Sockets.SocketException) { }
            // Kill can throw when the process has already exited; that error is ignored so the
            // TimeoutException below is the one the caller sees.
            try { p.Kill(); } catch (Exception) { }
            throw new TimeoutException(exe + " does not listen on " + port);
        }

        public static int FreePort()
        {
            // Port 0 lets the OS choose a free port. The listener is stopped before returning, so
            // the caller can bind that port.
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            var port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static int Mono(string exe, string args = "", string workDir = null) => Run("mono", "\"" + exe + "\" " + args, workDir);
    }
}
