using Microsoft.AspNetCore.Authentication;

namespace Jalsanix.Payments.Service.Authentication;

/// <summary>
/// Options of the API key scheme; SchemeName is the name the "Smart" selector forwards to.
/// </summary>
public class ApiKeyAuthenticationSchemeOptions : AuthenticationSchemeOptions
{
    public const string SchemeName = "ApiKey";
}
