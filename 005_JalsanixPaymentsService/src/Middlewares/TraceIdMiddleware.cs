/*
 * Middleware that replaces each request's TraceIdentifier with a new GUID and returns it in the
 * x-trace-id response header before calling the rest of the pipeline. Later logging, such as the
 * hub's, then uses the same id the client receives.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jalsanix.Payments.Service.Middlewares;

public class TraceIdMiddleware
{
    private readonly RequestDelegate _next;

    public TraceIdMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    [SuppressMessage("Usage", "CA1508:Avoid dead conditional code", Justification = "Conditional code appears dead but is in fact reachable.")]
    public async Task InvokeAsync(HttpContext context)
    {
        context.TraceIdentifier = Guid.NewGuid().ToString();

        var traceId = context.TraceIdentifier;
        context.Response.Headers["x-trace-id"] = traceId;

        await _next.Invoke(context);
    }
}
