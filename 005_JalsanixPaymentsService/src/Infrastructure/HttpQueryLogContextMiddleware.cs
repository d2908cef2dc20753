using Serilog.Context;

namespace Jalsanix.Payments.Service.Infrastructure;

/// <summary>
/// Pushes the request's query parameters into the Serilog LogContext as "QueryParameters", so
/// every event logged while the request runs carries them.
/// </summary>
public class HttpQueryLogContextMiddleware
{
    private readonly RequestDelegate _next;

    public HttpQueryLogContextMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        if (context.Request.Query.Count == 0)
        {
            await _next(context);
            return;
        }

        // access_token may carry the API key or a JWT, so its value is not logged.
        var parameters = context.Request.Query.ToDictionary(
            q => q.Key,
            q => q.Key.Equals("access_token", StringComparison.OrdinalIgnoreCase) ? "***" : q.Value.ToString());

        using (LogContext.PushProperty("QueryParameters", parameters, destructureObjects: true))
        {
            await _next(context);
        }
    }
}
