/*
 * Registers string localization with a resource folder taken from configuration, so resources can
 * move without code changes.
 */
namespace Jalsanix.Payments.Service.Resources.Localization;

public static class LocalizationExtensions
{
    /// <summary>
    /// Localization services; resources live under "Resources" (Localization:ResourcesPath).
    /// </summary>
    public static IServiceCollection AddApplicationLocalization(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddLocalization(options => options.ResourcesPath = configuration["Localization:ResourcesPath"] ?? "Resources");
        return services;
    }
}
