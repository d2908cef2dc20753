/*
 * Authenticates requests against a single shared API key read from configuration on every call.
 * Configured IgnorePaths return NoResult before any key is read. Otherwise the key comes from the
 * X-Api-Key header, then an "Authorization: Bearer" value, then the access_token query value. No
 * key gives NoResult so other schemes can try, a mismatch gives Fail, and a match gives a fixed
 * system identity. On a match it also sets the "Audit.Override*" items that AuditEnqueueMiddleware
 * reads later in the same request.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;
using System.Security.Claims;
using System.Text.Encodings.Web;

namespace Jalsanix.Payments.Service.Authentication
{
    public class ApiKeyAuthenticationHandler : AuthenticationHandler<ApiKeyAuthenticationSchemeOptions>
    {
        private readonly IConfiguration _configuration;
        private readonly ILogger _logger;

        // Constructor compatible con .NET 10 + DI
        public ApiKeyAuthenticationHandler(
            IOptionsMonitor<ApiKeyAuthenticationSchemeOptions> options,
            ILoggerFactory logger,
            UrlEncoder encoder,
            ISystemClock clock,
            IConfiguration configuration)
            : base(options, logger, encoder, clock)
        {
            _configuration = configuration;
            _logger = logger.CreateLogger<ApiKeyAuthenticationHandler>();
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            // 0) Skip por paths configurados en appsettings
            //    "ApiKeyAuth": { "IgnorePaths": [ "/", "/health", "/openapi", "/scalar", "/stream" ] }
            var requestPath = Request.Path;

            // Read on each request, so config changes apply at once; a missing section gives an
            // empty list.
            var ignorePaths = _configuration
                                  .GetSection("ApiKeyAuth:IgnorePaths")
                                  .Get<string[]>() ?? Array.Empty<string>();

            foreach (var prefix in ignorePaths)
            {
                if (string.IsNullOrWhiteSpace(prefix))
                    continue;

                // Caso especial: root solo si es exactamente "/"
                if (prefix == "/")
                {
                    // "/" matches only the root itself; as a segment prefix it would match every
                    // path.
                    if (requestPath == "/")
                        return Task.FromResult(AuthenticateResult.NoResult());
                    continue;
                }

                // StartsWithSegments is segment-aware and case-insensitive: "/health" matches
                // "/health/ready" but not "/healthz".
                if (requestPath.StartsWithSegments(prefix))
                {
                    return Task.FromResult(AuthenticateResult.NoResult());
                }
            }

            // 1) Leer API Key desde headers/query
            string apiKey = null;

            // When an X-Api-Key header is present, even an empty one, Authorization and the query
            // string are not consulted, and an empty value then yields NoResult.
            if (Request.Headers.TryGetValue("X-Api-Key", out var headerKey))
            {
                apiKey = headerKey.ToString();
            }
            else if (Request.Headers.TryGetValue("Authorization", out var authHeader) &&
                     authHeader.ToString().StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                // Any Bearer value is taken as the key, so a Bearer token meant for another scheme
                // reaches the comparison and gets Fail from this handler instead of NoResult.
                apiKey = authHeader.ToString().Substring("Bearer ".Length).Trim();
            }
            else if (Request.Query.TryGetValue("access_token", out var queryKey))
            {
                apiKey = queryKey.ToString();
            }

            // Si no trae nada → dejar que otros esquemas (JWT, etc.) se encarguen
            if (string.IsNullOrWhiteSpace(apiKey))
            {
                return Task.FromResult(AuthenticateResult.NoResult());
            }

            // 2) Obtener key configurada
            var configuredKey = _configuration.GetValue<string>("Authentication:ApiKey");

            // 3) Validar
            if (string.IsNullOrEmpty(configuredKey) || !configuredKey.Equals(apiKey, StringComparison.Ordinal))
            {
                // With no configured key, every presented key fails.
                return Task.FromResult(AuthenticateResult.Fail("Invalid API Key"));
            }

            // 4) Overrides de usuario para auditoría
            Context.Items["Audit.OverrideAttemptedUsername"] = "apikeyuser";
            // Stored as an int, which matches the int branch of the override in
            // AuditEnqueueMiddleware.
            Context.Items["Audit.OverrideUserId"] = 2;

            // 5) Construir identidad de sistema
            var claims = new[]
            {
                new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier", "2"),
                new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", "apikeyuser"),
                new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", "system"),
                new Claim("userid", "2") // Redundante pero seguro
            };

            // Giving an authentication type makes Identity.IsAuthenticated true; the claims use
            // the standard ClaimTypes URIs for NameIdentifier, Name and Role.
            var identity = new ClaimsIdentity(claims, "ApiKey");
            var principal = new ClaimsPrincipal(identity);
            var ticket = new AuthenticationTicket(principal, "ApiKey");

            return Task.FromResult(AuthenticateResult.Success(ticket));
        }
    }
}
