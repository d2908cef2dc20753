/*
 * Registers a CORS policy named "CorsPolicy" that admits one configured front-end origin with any
 * header, any method and credentials.
 */
namespace Jalsanix.Payments.Service.Extensions;

public static class ServiceExtensions
{
    public static void ConfigureCors(this IServiceCollection services, IConfiguration configuration)
    {
        // With no FrontendOrigin setting, a local development origin is used. A concrete origin is
        // required because credentials cannot be combined with a wildcard origin.
        var frontendOrigin = configuration["FrontendOrigin"] ?? "http://localhost:8080";
        services.AddCors(options =>
        {
            options.AddPolicy("CorsPolicy", builder =>
                builder.WithOrigins(frontendOrigin)
                .AllowAnyHeader()
                .AllowAnyMethod()
                .AllowCredentials()); // Required for SignalR
        });
    }
}
