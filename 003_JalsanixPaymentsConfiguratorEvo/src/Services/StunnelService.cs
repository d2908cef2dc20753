using System.IO.Compression;
using Jalsanix.Payments.Providers.Evo.Services;

namespace Jalsanix.Payments.Configurator.Evo.Services;

/// <summary>
/// The two Windows services of the Evo tunnel: stunnel ("Stunnel", the name the Evo provider
/// restarts) and the relay (caltaZoService.exe, the program Start_Stop_Stunnel drives with
/// -install/-start/-stop). Both are installed from the StunnelRelay.zip package into the
/// RelaySinPantallas folder, where the provider expects StunnelIC2\stunnel.conf.
/// </summary>
public class StunnelService
{
    public const string StunnelServiceName = "Stunnel";
    public const string RelayServiceName = "caltaZoService";
    private const string InstallDir = @"C:\SF Systems\RelaySinPantallas";

    public ServiceActionResult GetStunnelStatus() => WindowsServices.GetStatus(StunnelServiceName);

    public ServiceActionResult GetRelayStatus() => WindowsServices.GetStatus(RelayServiceName);

    /// <summary>
    /// Installed means both services are registered.
    /// </summary>
    public bool IsInstalled() => WindowsServices.IsInstalled(StunnelServiceName) && WindowsServices.IsInstalled(RelayServiceName);

    /// <summary>
    /// Unpacks the package over the install folder and registers both services with their own
    /// -install switch. False when the zip is missing or a step fails.
    /// </summary>
    public bool InstallRelayFromZip(string zipPath)
    {
        try
        {
            if (!File.Exists(zipPath)) return false;

            using (var zip = ZipFile.OpenRead(zipPath))
            {
                foreach (var entry in zip.Entries)
                {
                    var target = Path.Combine(InstallDir, entry.FullName);
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                    entry.ExtractToFile(target, true);
                }
            }

            bool relay = WindowsServices.Run(Path.Combine(InstallDir, "caltaZoService.exe"), "-install -quiet");
            bool stunnel = WindowsServices.Run(Path.Combine(InstallDir, "StunnelIC2", "stunnel.exe"), "-install -quiet");
            return relay && stunnel && IsInstalled();
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Starts the relay first, then stunnel, which forwards to it.
    /// </summary>
    public ServiceActionResult Start()
    {
        var relay = WindowsServices.Start(RelayServiceName);
        if (!relay.Success) return relay;
        return WindowsServices.Start(StunnelServiceName);
    }

    public ServiceActionResult Stop()
    {
        var stunnel = WindowsServices.Stop(StunnelServiceName);
        var relay = WindowsServices.Stop(RelayServiceName);
        return stunnel.Success ? relay : stunnel;
    }
}
