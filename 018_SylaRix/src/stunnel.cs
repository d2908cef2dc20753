/*
 * Starts or stops the Windows service named stunnel by running batch files from a StunnelIC2
 * folder beside the executable, and acts only when the service's current state calls for it. Both
 * start and stop first query the service through sTunnelStatus, launch the matching script in a
 * hidden window, then block the calling thread for three seconds without checking what happened.
 */
using Pinpad;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.ServiceProcess;
using System.Diagnostics;

namespace sylaRix{
    class stunnel
    {
        internal static void start()
        {
            string status = sTunnelStatus();
            // Only the exact Stopped state triggers a start; Paused, pending or Not Available
            // states leave the service untouched.
            if (status == "Stopped")
            {
                string myPath = Path.GetDirectoryName(Application.ExecutablePath);
                ProcessStartInfo info = new ProcessStartInfo();
                info.WorkingDirectory = myPath + "\\StunnelIC2\\";
                info.FileName = myPath + "\\StunnelIC2\\start_stunnel_service.bat";
                info.UseShellExecute = true;
                info.WindowStyle = ProcessWindowStyle.Hidden;
                info.Arguments = "-start -quiet";
                Process.Start(info);
                // The script is not awaited, so this pause is the only delay, and the service may
                // still be starting when the method returns.
                Thread.Sleep(3000);
            }
        }

        internal static void stop()
        {
            string status = sTunnelStatus();
            if (status == "Running")
            {
                string myPath = Path.GetDirectoryName(Application.ExecutablePath);
                ProcessStartInfo info = new ProcessStartInfo();
                info.WorkingDirectory = myPath + "\\StunnelIC2\\";
                info.FileName = myPath + "\\StunnelIC2\\stop_stunnel_service.bat";
                info.UseShellExecute = true;
                info.WindowStyle = ProcessWindowStyle.Hidden;
                info.Arguments = "-stop -quiet";
                Process.Start(info);
                Thread.Sleep(3000);

            }
        }

        //Get the status of the service. We will consider only running and Stopped status
        private static string sTunnelStatus()
        {
            string result;
            try
            {
                // Any failure while opening or querying the service, such as it not being
                // installed, goes to the catch and yields Not Available.
                ServiceController sc = new ServiceController("stunnel");
                switch (sc.Status)
                {
                    case ServiceControllerStatus.Running:
                        result = "Running";
                        break;
                    case ServiceControllerStatus.Stopped:
                        result = "Stopped";
                        break;
                    case ServiceControllerStatus.Paused:
                        result = "Paused";
                        break;
                    case ServiceControllerStatus.StopPending:
                        result = "Stopping";
                        break;
                    case ServiceControllerStatus.StartPending:
                        result = "Starting";
                        break;
                    // Catches the remaining states, ContinuePending and PausePending.
                    default:
                        result = "Status Changing";
                        break;
                }
            }
            catch
            {
                result = "Not Available";
            }
            return result;
        }
    }
}
