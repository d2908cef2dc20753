/*
 * Holds the configuration section path and request header name for API-key authentication.
 */
namespace Jalsanix.Payments.Service.Authentication;

public static class AuthConstants
{
    public const string ApiKeySectionName = "Authentication:ApiKey";
    public const string ApiKeyHeaderName  = "X-Api-Key";
}
