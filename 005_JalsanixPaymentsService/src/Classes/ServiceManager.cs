using Jalsanix.Payments.Service.Interfaces;
using System.Diagnostics;

namespace Jalsanix.Payments.Service.Classes;

/// <summary>
/// Registers and controls this Windows service through sc.exe. Every method does nothing, or exits
/// with code 2, unless it runs in an interactive session.
/// </summary>
public class ServiceManager : IServiceManager
{
    private readonly ILogger<ServiceManager> _logger;

    public ServiceManager(ILogger<ServiceManager> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Installs a service with the specified name and binary path, optionally closing the application after
    /// installation.
    /// </summary>
    /// <remarks>On Windows, this method must be run with administrative privileges. The method only
    /// executes if called in an interactive session; otherwise, it does nothing unless the application is exited.
    /// Service installation and any errors are logged. If closes is true, the application will exit after
    /// installation.</remarks>
    /// <param name="name">The name of the service to install. Cannot be null or empty.</param>
    /// <param name="binpath">The file system path to the executable that implements the service. Cannot be null or empty.</param>
    /// <param name="closes">true to exit the application after the service is installed; otherwise, false. Defaults to true.</param>
    public void Install(string name, string binpath, bool closes = true)
    {
        // A process running as a service is not interactive, so it cannot register or control
        // itself through this path.
        if (Environment.UserInteractive)
        {
            using (var service = new Process())
            {
                service.StartInfo.FileName = "sc.exe";
                service.StartInfo.ArgumentList.Add("create");
                // ArgumentList quotes each item separately, so a path with spaces reaches sc.exe
                // as a single value. A null name or path becomes an empty argument.
                service.StartInfo.ArgumentList.Add(name ?? string.Empty);
                // sc.exe expects each option name with a trailing "=" and its value as the next
                // separate argument.
                service.StartInfo.ArgumentList.Add("binpath=");
                service.StartInfo.ArgumentList.Add(binpath ?? string.Empty);
                service.StartInfo.ArgumentList.Add("start=");
                service.StartInfo.ArgumentList.Add("auto");
                service.StartInfo.ArgumentList.Add("DisplayName=");
                service.StartInfo.ArgumentList.Add("Jalsanix Payments Pdv Api");
                // Verb applies only when UseShellExecute is true. Here it has no effect, so the
                // process must already be elevated.
                service.StartInfo.Verb = "runas";
                service.StartInfo.UseShellExecute = false;
                service.StartInfo.RedirectStandardOutput = true;
                service.StartInfo.RedirectStandardError = true;
                _logger.LogInformation("Arguments: " + string.Join(" ", service.StartInfo.ArgumentList));
                service.Start();
                // Standard output is read to the end before standard error. A large amount of
                // error output could fill its pipe while output is still being read.
                string output = service.StandardOutput.ReadToEnd();
                string error = service.StandardError.ReadToEnd();
                service.WaitForExit();
                // Text on standard error is logged. A nonzero exit code is a failure, and sc.exe
                // writes its reason to standard output.
                if (!string.IsNullOrEmpty(error))
                {
                    _logger.LogCritical("Error: " + error);
                }
                if (service.ExitCode != 0)
                {
                    _logger.LogCritical("Error: " + output);
                    if (closes)
                    {
                        Environment.Exit(service.ExitCode);
                    }
                    return;
                }
            }

            _logger.LogInformation("Service Registered.");

            if (closes)
            {
                // Exit code 0 after a successful service action, sc.exe's own code after a failed
                // one, and 2 when the session is not interactive, so calling scripts can tell them apart.
                Environment.Exit(0);
            }
        }
        else
        {
            if (closes)
            {
                Environment.Exit(2);
            }
        }
    }

    /// <summary>
    /// Starts the specified Windows service and optionally closes the application after the service is started.
    /// </summary>
    /// <remarks>This method uses the "sc.exe" command-line tool to start the service, which requires
    /// administrative privileges. The method only executes if the application is run in an interactive session. If the
    /// service start operation fails, the method logs an error message.</remarks>
    /// <param name="name">The name of the service to start. Cannot be null or empty.</param>
    /// <param name="closes">If <see langword="true"/>, the application exits after attempting to start the service; otherwise, the
    /// application continues running. The default is <see langword="true"/>.</param>
    public void Start(string name, bool closes = true)
    {
        // Follows the same pattern as Install: it runs only when the session is interactive, and
        // it logs "Started" only if sc.exe succeeded.
        if (Environment.UserInteractive)
        {
            using (var service = new Process())
            {
                service.StartInfo.FileName = "sc.exe";
                service.StartInfo.ArgumentList.Add("start");
                service.StartInfo.ArgumentList.Add(name ?? string.Empty);
                service.StartInfo.Verb = "runas";
                service.StartInfo.UseShellExecute = false;
                service.StartInfo.RedirectStandardOutput = true;
                service.StartInfo.RedirectStandardError = true;
                service.Start();
                string output = service.StandardOutput.ReadToEnd();
                string error = service.StandardError.ReadToEnd();
                service.WaitForExit();
                if (!string.IsNullOrEmpty(error))
                {
                    _logger.LogCritical("Error: " + error);
                }
                if (service.ExitCode != 0)
                {
                    _logger.LogCritical("Error: " + output);
                    if (closes)
                    {
                        Environment.Exit(service.ExitCode);
                    }
                    return;
                }
            }
            _logger.LogInformation("Service Started.");
            if (closes)
            {
                Environment.Exit(0);
            }
        }
        else
        {
            if (closes)
            {
                Environment.Exit(2);
            }
        }

    }

    /// <summary>
    /// Stops the specified Windows service and optionally closes the application after the service has stopped.
    /// </summary>
    /// <remarks>This method uses the "sc.exe" command-line tool to stop the service and requires
    /// administrative privileges. The method only executes if the application is run in an interactive session. If the
    /// service stop operation fails, an error message is logged. After the service is stopped, the application can
    /// optionally be terminated.</remarks>
    /// <param name="name">The name of the service to stop. Cannot be null or empty.</param>
    /// <param name="closes">true to exit the application after the service is stopped; otherwise, false. Defaults to true.</param>
    public void Stop(string name, bool closes = true)
    {
        // Follows the same flow as Start, using sc.exe stop.
        if (Environment.UserInteractive)
        {
            using (var service = new Process())
            {
                service.StartInfo.FileName = "sc.exe";
                service.StartInfo.ArgumentList.Add("stop");
                service.StartInfo.ArgumentList.Add(name ?? string.Empty);
                service.StartInfo.Verb = "runas";
                service.StartInfo.UseShellExecute = false;
                service.StartInfo.RedirectStandardOutput = true;
                service.StartInfo.RedirectStandardError = true;
                service.Start();
                string output = service.StandardOutput.ReadToEnd();
                string error = service.StandardError.ReadToEnd();
                service.WaitForExit();
                if (!string.IsNullOrEmpty(error))
                {
                    _logger.LogCritical("Error: " + error);
                }
                if (service.ExitCode != 0)
                {
                    _logger.LogCritical("Error: " + output);
                    if (closes)
                    {
                        Environment.Exit(service.ExitCode);
                    }
                    return;
                }
            }
            _logger.LogInformation("Service Stopped.");
            if (closes)
            {
                Environment.Exit(0);
            }
        }
        else
        {
            if (closes)
            {
                Environment.Exit(2);
            }
        }
    }

    /// <summary>
    /// Removes a Windows service with the specified name and optionally exits the application after removal.
    /// </summary>
    /// <remarks>This method uses the "sc.exe" command-line utility to remove the service and requires
    /// administrative privileges. The method only executes if the application is run in an interactive session. If the
    /// service removal fails, an error message is logged. The process is terminated after removal if the closes
    /// parameter is set to true.</remarks>
    /// <param name="name">The name of the service to remove. Cannot be null or empty.</param>
    /// <param name="closes">true to exit the application after the service is removed; otherwise, false. Defaults to true.</param>
    public void Remove(string name, bool closes = true)
    {
        // Follows the same flow as Start, using sc.exe delete.
        if (Environment.UserInteractive)
        {
            using (var service = new Process())
            {
                service.StartInfo.FileName = "sc.exe";
                service.StartInfo.ArgumentList.Add("delete");
                service.StartInfo.ArgumentList.Add(name ?? string.Empty);
                service.StartInfo.Verb = "runas";
                service.StartInfo.UseShellExecute = false;
                service.StartInfo.RedirectStandardOutput = true;
                service.StartInfo.RedirectStandardError = true;
                service.Start();
                string output = service.StandardOutput.ReadToEnd();
                string error = service.StandardError.ReadToEnd();
                service.WaitForExit();
                if (!string.IsNullOrEmpty(error))
                {
                    _logger.LogCritical("Error: " + error);
                }
                if (service.ExitCode != 0)
                {
                    _logger.LogCritical("Error: " + output);
                    if (closes)
                    {
                        Environment.Exit(service.ExitCode);
                    }
                    return;
                }
            }
            _logger.LogInformation("Service Deleted.");
            if (closes)
            {
                Environment.Exit(0);
            }
        }
        else
        {
            if (closes)
            {
                Environment.Exit(2);
            }
        }
    }
}
