namespace Jalsanix.Payments.Service.Interfaces;

/// <summary>
/// The authentication settings the service runs with (JWT issuer/audience and signing secret,
/// the API key), read once at startup.
/// </summary>
public interface IAppAuthConfigService
{
    string JwtIssuer { get; }
    string JwtAudience { get; }
    string JwtSecret { get; }
    string ApiKey { get; }
}
