using Microsoft.Extensions.Options;

namespace Jalsanix.Payments.Service.Services;

/// <summary>
/// Settings of the reverse proxy in front of the service ("ReverseProxy" section).
/// </summary>
public class ReverseProxyOptions
{
    public string? ApiBasePath { get; set; }
    public string? ApiScheme { get; set; }
}

/// <summary>
/// Public address of the API as clients see it through the reverse proxy: the configured
/// scheme (else the request's), the request host and the configured base path.
/// </summary>
public class MyAppProxyService
{
    private readonly IOptionsMonitor<ReverseProxyOptions> _options;

    public MyAppProxyService(IOptionsMonitor<ReverseProxyOptions> options)
    {
        _options = options;
    }

    public string GetPublicBaseUrl(HttpRequest request)
    {
        var options = _options.CurrentValue;
        var scheme = string.IsNullOrWhiteSpace(options.ApiScheme) ? request.Scheme : options.ApiScheme;
        return $"{scheme}://{request.Host.Value}{options.ApiBasePath}";
    }
}
