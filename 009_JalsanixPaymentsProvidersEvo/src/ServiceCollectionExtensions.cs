using Microsoft.Extensions.DependencyInjection;

using Jalsanix.Payments.Providers.Evo.Interfaces;
using Jalsanix.Payments.Providers.Evo.Services;

namespace Jalsanix.Payments.Providers.Evo
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the Evo provider; it needs IDbPaymentsOperations and IDataEncryptionService
        /// from the SQL Server infrastructure (AddPaymentsSqlServer).
        /// </summary>
        public static IServiceCollection AddProviders(this IServiceCollection services)
        {
            services.AddScoped<IEvoPaymentsProvider, EvoPaymentsProvider>();

            return services;
        }
    }
}
