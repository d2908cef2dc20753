namespace Jalsanix.Payments.Service.Models;

/// <summary>
/// 401 result with a short JSON error message, for minimal-API filters.
/// </summary>
public class UnauthorizedHttpObjectResult : IResult
{
    private readonly string _message;

    public UnauthorizedHttpObjectResult(string message)
    {
        _message = message;
    }

    public Task ExecuteAsync(HttpContext httpContext)
    {
        httpContext.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return httpContext.Response.WriteAsJsonAsync(new { error = _message });
    }
}
