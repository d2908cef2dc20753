/*
 * Registers the SQL Server payments services in the dependency injection container and returns the
 * same collection so calls can be chained.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Jalsanix.Payments.Abstractions.Interfaces;
using Jalsanix.Payments.Infrastructure.SqlServer.Classes;
using Jalsanix.Payments.Infrastructure.SqlServer.Services;

namespace Jalsanix.Payments.Infrastructure.SqlServer;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddPaymentsSqlServer(this IServiceCollection services, IConfiguration configuration)
    {
        // The operations and auth repository are scoped, so each scope gets its own instance.
        services.AddScoped<IDbPaymentsOperations, DbPaymentsOperations>();
        services.AddScoped<IAuthRepository, SqlAuthRepository>();
        // TryAdd: 006 (AddClipInfrastructureDapper) puts its own initializer, which also brings up clip, in its place.
        services.TryAddScoped<IDbSchemaInitializer, DbSchemaInitializer>();
        // Registered as a singleton, so the key it loads from the database is cached once per
        // process.
        services.AddSingleton<IDataEncryptionService, DataEncryptionService>();


        return services;
    }
}
