/*
 * Registers the Dapper-backed Clip payment services with a dependency injection container, as
 * scoped payment operations and schema initializers plus one singleton encryption service, and
 * returns the same collection so calls can chain.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

using Jalsanix.Payments.Abstractions.Interfaces;
using Jalsanix.Payments.Infrastructure.SqlServer.Classes;
using Jalsanix.Payments.Infrastructure.SqlServer.Clip.Classes;
using Jalsanix.Payments.Infrastructure.SqlServer.Services;

namespace Jalsanix.Payments.Infrastructure.SqlServer.Clip.Dapper
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddClipInfrastructureDapper(
            this IServiceCollection services,
            IConfiguration configuration)
        {
            services.AddScoped<IClipPaymentsOperations, ClipDbPaymentsOperations>();
            services.AddScoped<IClipDbSchemaInitializer, ClipDbSchemaInitializer>();
            // The service's schema initializer: payments and auth (007's DbSchemaInitializer), then clip.
            services.AddScoped<DbSchemaInitializer>();
            // Resolving IDbSchemaInitializer yields a ClipDbSchemaInitializer, but as a separate
            // registration, so within one scope it is a different instance from the
            // IClipDbSchemaInitializer one.
            services.AddScoped<IDbSchemaInitializer, ClipDbSchemaInitializer>();
            
            // Singleton, so one encryption service is shared across all scopes.
            services.AddSingleton<IDataEncryptionService, DataEncryptionService>();

            return services;
        }
    }
}
