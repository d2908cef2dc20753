using System.Net;

namespace Jalsanix.Payments.Service.Infrastructure;

/// <summary>
/// Restricts API-key callers to the addresses in "ApiKeyAuth:IpWhitelist" (re-read per request).
/// A request counts as an API-key request as the "Smart" selector decides it: X-Api-Key, a
/// non-JWT Bearer value or a non-JWT access_token. An empty list allows every address; the
/// "ApiKeyAuth:IgnorePaths" prefixes are never checked. A caller outside the list gets 403.
/// </summary>
public class ApiKeyIpWhitelistMiddleware
{
    private readonly RequestDelegate _next;
    private readonly IConfiguration _configuration;
    private readonly ILogger<ApiKeyIpWhitelistMiddleware> _logger;

    public ApiKeyIpWhitelistMiddleware(RequestDelegate next, IConfiguration configuration, ILogger<ApiKeyIpWhitelistMiddleware> logger)
    {
        _next = next;
        _configuration = configuration;
        _logger = logger;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        var whitelist = _configuration.GetSection("ApiKeyAuth:IpWhitelist").Get<string[]>() ?? [];
        if (whitelist.Length == 0 || !IsApiKeyRequest(context.Request) || IsIgnoredPath(context.Request.Path))
        {
            await _next(context);
            return;
        }

        // RemoteIpAddress already holds the X-Forwarded-For client (UseForwardedHeaders runs first).
        var remote = context.Connection.RemoteIpAddress;
        var allowed = remote != null && whitelist.Any(entry =>
            IPAddress.TryParse(entry?.Trim(), out var ip) &&
            (ip.Equals(remote) || ip.MapToIPv6().Equals(remote.MapToIPv6())));

        if (!allowed)
        {
            _logger.LogWarning("API key request from {ClientIp} rejected: address not in whitelist.", remote?.ToString() ?? "unknown");
            context.Response.StatusCode = StatusCodes.Status403Forbidden;
            await context.Response.WriteAsync("Forbidden");
            return;
        }

        await _next(context);
    }

    private static bool IsApiKeyRequest(HttpRequest request)
    {
        var authHeader = request.Headers.Authorization.ToString();
        if (authHeader.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            return !authHeader["Bearer ".Length..].Trim().StartsWith("eyJ", StringComparison.Ordinal);

        if (request.Headers.ContainsKey("X-Api-Key"))
            return true;

        var token = request.Query["access_token"].ToString();
        return !string.IsNullOrWhiteSpace(token) && !token.StartsWith("eyJ", StringComparison.Ordinal);
    }

    private bool IsIgnoredPath(PathString path)
    {
        var ignorePaths = _configuration.GetSection("ApiKeyAuth:IgnorePaths").Get<string[]>() ?? [];
        return ignorePaths.Any(prefix => !string.IsNullOrWhiteSpace(prefix) &&
            (prefix == "/" ? path == "/" : path.StartsWithSegments(prefix)));
    }
}
