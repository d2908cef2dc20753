using System.ServiceProcess;
using Jalsanix.Payments.Providers.Evo.Services;

namespace Jalsanix.Payments.Configurator.Evo.Services;

/// <summary>
/// Status of a Windows service by name. Where the service does not exist, or the host has no
/// service control manager (Mono on Linux), Status is null, which the forms show as not installed.
/// </summary>
internal static class WindowsServices
{
    public static ServiceActionResult GetStatus(string serviceName)
    {
        try
        {
            using var sc = new ServiceController(serviceName);
            return ServiceActionResult.Ok(sc.DisplayName, sc.Status);
        }
        catch (Exception ex)
        {
            return ServiceActionResult.Fail(ex.Message, null);
        }
    }

    public static bool IsInstalled(string serviceName) => GetStatus(serviceName).Status.HasValue;

    public static ServiceActionResult Start(string serviceName)
    {
        using var sm = new WindowsServiceManager(serviceName);
        return sm.StartService();
    }

    public static ServiceActionResult Stop(string serviceName)
    {
        using var sm = new WindowsServiceManager(serviceName);
        return sm.StopService();
    }

    /// <summary>
    /// Runs a command line program and waits for it; false if it cannot start or exits non-zero.
    /// </summary>
    public static bool Run(string fileName, string arguments)
    {
        try
        {
            using var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = Path.GetDirectoryName(fileName) ?? ""
            });
            if (process == null) return false;
            process.WaitForExit();
            return process.ExitCode == 0;
        }
        catch
        {
            return false;
        }
    }
}
