/*
 * Reads the four values once in the constructor. The class is registered as a singleton, so
 * changes need a restart, and a missing key leaves null.
 */
namespace Jalsanix.Payments.Service.Services;

public class AppAuthConfigService : Interfaces.IAppAuthConfigService
{
    public AppAuthConfigService(IConfiguration configuration)
    {
        JwtIssuer = configuration["Jwt:Issuer"];
        JwtAudience = configuration["Jwt:Audience"];
        JwtSecret = configuration["Jwt:ApiSecret"];
        ApiKey = configuration["Authentication:ApiKey"];
    }

    public string JwtIssuer { get; }
    public string JwtAudience { get; }
    public string JwtSecret { get; }
    public string ApiKey { get; }
}
