using Jalsanix.Payments.Providers.Evo.Services;

namespace Jalsanix.Payments.Configurator.Evo.Services;

/// <summary>
/// The payments service (005) as the Windows service "WebApiPayments". The configurator is
/// installed in a sub-folder of the service folder, so the service program is one folder up.
/// </summary>
public class JalsanixService
{
    private const string ServiceName = "WebApiPayments";
    private const string DisplayName = "Jalsanix Payments Pdv Api";

    public string GetServiceName() => ServiceName;

    public ServiceActionResult GetStatus() => WindowsServices.GetStatus(ServiceName);

    public bool IsInstalled() => WindowsServices.IsInstalled(ServiceName);

    /// <summary>
    /// Registers the service with sc.exe (automatic start), as the service's own ServiceManager
    /// does. False when the service program is not found or sc.exe fails.
    /// </summary>
    public bool Install()
    {
        var exePath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "Jalsanix.Payments.Service.exe"));
        if (!File.Exists(exePath)) return false;

        return WindowsServices.Run("sc.exe", $"create {ServiceName} binpath= \"{exePath}\" start= auto DisplayName= \"{DisplayName}\"")
               && IsInstalled();
    }

    public ServiceActionResult Start() => WindowsServices.Start(ServiceName);

    public ServiceActionResult Stop() => WindowsServices.Stop(ServiceName);
}
