/*
 * Drives an executable that sits in the same directory as this program's own assembly, running it
 * with switch pairs such as "-stop -quiet" to stop, uninstall, install and start it. With no
 * arguments it runs all four steps in that order; a first argument of -uninstall, -restart or
 * -install runs the matching subset. Each child process is waited on before the next starts, so
 * the steps never overlap.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Start_Stop_Stunnel {
    class Program {
        /// <summary>
        /// Appended straight onto the directory path, which Path.GetDirectoryName returns without a
        /// trailing separator, so the leading backslash is what joins them.
        /// </summary>
        private static string stunnelName = "\\caltaZoService.exe";

        static void Main(string[] args) {
            // With no arguments this runs a full cycle of stop, uninstall, install, then start.
            if (args.Length == 0)
            {
                ProcessStartInfo psi = new ProcessStartInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + stunnelName) { UseShellExecute = true, WindowStyle = ProcessWindowStyle.Hidden, Arguments = "-stop -quiet" };
                Process pr = Process.Start(psi);
                // Waiting here keeps the order: the uninstall step starts only after the stop step
                // has exited.
                pr.WaitForExit();
                psi = new ProcessStartInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + stunnelName) { UseShellExecute = true, WindowStyle = ProcessWindowStyle.Hidden, Arguments = "-uninstall -quiet" };
                pr = Process.Start(psi);
                pr.WaitForExit();
                 // Unlike the stop and uninstall steps, this step and the start step set no
                 // WindowStyle, so their windows are not hidden.
                 psi = new ProcessStartInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + stunnelName) { UseShellExecute = true, Arguments = "-install -quiet" };
                pr = Process.Start(psi);
                pr.WaitForExit();
                psi = new ProcessStartInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + stunnelName) { UseShellExecute = true, Arguments = "-start -quiet" };
                pr = Process.Start(psi);
                pr.WaitForExit();
            }
            else
            {
                // Only args[0] is read, matched exactly and case-sensitively, and any further
                // arguments are ignored. The three checks use distinct strings, so at most one
                // branch runs, and an unrecognised value runs nothing.
                if (args[0].Equals("-uninstall"))
                { 
                    Console.WriteLine("uninstall");
                    ProcessStartInfo psi = new ProcessStartInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + stunnelName) { UseShellExecute = true, WindowStyle = ProcessWindowStyle.Hidden, Arguments = "-stop -quiet" };
                    Process pr = Process.Start(psi);
                    pr.WaitForExit();
                    psi = new ProcessStartInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + stunnelName) { UseShellExecute = true, WindowStyle = ProcessWindowStyle.Hidden, Arguments = "-uninstall -quiet" };
                    pr = Process.Start(psi);
                    pr.WaitForExit();
                
                }
                // Restart stops and starts without uninstalling or reinstalling.
                if (args[0].Equals("-restart"))
                {
                    Console.WriteLine("restart");
                    ProcessStartInfo psi = new ProcessStartInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + stunnelName) { UseShellExecute = true, WindowStyle = ProcessWindowStyle.Hidden, Arguments = "-stop -quiet" };
                    Process pr = Process.Start(psi);
                    pr.WaitForExit();
                    psi = new ProcessStartInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + stunnelName) { UseShellExecute = true, WindowStyle = ProcessWindowStyle.Hidden, Arguments = "-start -quiet" };
                    pr = Process.Start(psi);
                    pr.WaitForExit();
                }
                // Install is followed by start, with no stop or uninstall run first.
                if (args[0].Equals("-install"))
                {
                    Console.WriteLine("install");
                    ProcessStartInfo psi = new ProcessStartInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + stunnelName) { UseShellExecute = true, WindowStyle = ProcessWindowStyle.Hidden, Arguments = "-install -quiet" };
                    Process pr = Process.Start(psi);
                    pr.WaitForExit();
                    psi = new ProcessStartInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + stunnelName) { UseShellExecute = true, WindowStyle = ProcessWindowStyle.Hidden,Arguments = "-start -quiet" };
                    pr = Process.Start(psi);
                    pr.WaitForExit();
                }
            }

            // The exit code is always 0, because the child processes' exit codes are never read.
            Environment.Exit(0);
        }
    }
}
