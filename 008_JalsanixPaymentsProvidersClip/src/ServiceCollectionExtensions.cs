using Microsoft.Extensions.DependencyInjection;

using Jalsanix.Payments.Providers.Clip.Interfaces;
using Jalsanix.Payments.Providers.Clip.Services;

namespace Jalsanix.Payments.Providers.Clip;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the Clip provider and its HttpClient; it needs IClipPaymentsOperations from the
    /// Clip SQL Server infrastructure (AddClipInfrastructureDapper).
    /// </summary>
    public static IServiceCollection AddPaymentProviderServices(this IServiceCollection services)
    {
        services.AddHttpClient(ClipPaymentsProvider.HttpClientName);
        services.AddScoped<IClipPaymentsProvider, ClipPaymentsProvider>();

        return services;
    }
}
