/*
 * Middleware that guards every path under /swagger with HTTP Basic authentication against the
 * Swagger:Username and Swagger:Password settings. Other paths pass straight through. Matching
 * credentials continue down the pipeline; anything else gets a 401 with a Basic challenge and goes
 * no further.
 */
using System.Net.Http.Headers;
using System.Text;

namespace Jalsanix.Payments.Service.Middlewares;

public class SwaggerBasicAuthMiddleware
{
    private readonly RequestDelegate next;
    private readonly IConfiguration _configuration;
    private readonly ILogger<SwaggerBasicAuthMiddleware> _logger;

    public SwaggerBasicAuthMiddleware(RequestDelegate next, IConfiguration configuration, ILogger<SwaggerBasicAuthMiddleware> logger)
    {
        this.next = next;
        _configuration = configuration;
        _logger = logger;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        // StartsWithSegments matches /swagger and /swagger/... but not /swaggerui.
        if (context.Request.Path.StartsWithSegments("/swagger"))
        {
            string? authHeader = context.Request.Headers["Authorization"];
            if (authHeader != null && authHeader.StartsWith("Basic "))
            {
                AuthenticationHeaderValue filteringScheme = AuthenticationHeaderValue.Parse(authHeader);
                // The parameter after "Basic " is the base64 form of "username:password"; for
                // example, "user:pass" splits into "user" and "pass".
                byte[] data = Convert.FromBase64String(filteringScheme.Parameter);
                string decodedUsernamePassword = Encoding.UTF8.GetString(data);
                string[] decodedStringSplit = decodedUsernamePassword.Split(':');
                string username = decodedStringSplit[0];
                string password = decodedStringSplit[1];


                string? expectedUsername = _configuration["Swagger:Username"];
                string? expectedPassword = _configuration["Swagger:Password"];
                // Both expected values must be set and non-empty; if either is missing, no
                // credentials are accepted. The comparison is ordinal and case-sensitive.
                if (!string.IsNullOrEmpty(expectedUsername) && !string.IsNullOrEmpty(expectedPassword)
                    && username.Equals(expectedUsername) && password.Equals(expectedPassword))
                {
                    await next(context).ConfigureAwait(false);
                    return;
                }
            }

            // The WWW-Authenticate header makes browsers show a login prompt.
            context.Response.Headers.WWWAuthenticate = "Basic";
            context.Response.StatusCode = 401;
        }
        else
        {
            await next(context).ConfigureAwait(false);
        }
    }
}
