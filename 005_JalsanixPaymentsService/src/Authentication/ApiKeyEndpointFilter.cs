/*
 * Endpoint filter that short-circuits with an unauthorized result unless the X-Api-Key header
 * equals the configured Authentication:ApiKey. Only the header is checked; Bearer and query keys
 * are not.
 */
using Jalsanix.Payments.Service.Models;

namespace Jalsanix.Payments.Service.Authentication;

public class ApiKeyEndpointFilter : IEndpointFilter
{
    private readonly IConfiguration _configuration;

    public ApiKeyEndpointFilter(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    public async ValueTask<object> InvokeAsync(
        EndpointFilterInvocationContext context,
        EndpointFilterDelegate next)
    {
        if (!context.HttpContext.Request.Headers.TryGetValue("X-Api-Key", out var key))
        {
            return new UnauthorizedHttpObjectResult("API Key missing");
        }

        string configuredKey = _configuration.GetValue<string>("Authentication:ApiKey");

        // A missing or empty configured key rejects every request.
        if (string.IsNullOrEmpty(configuredKey) || !configuredKey.Equals((string)key))
        {
            return new UnauthorizedHttpObjectResult("Invalid API Key");
        }

        return await next(context);
    }
}
