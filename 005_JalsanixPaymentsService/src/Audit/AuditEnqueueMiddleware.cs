/*
 * Audits HTTP requests. Unless the current AuditOptions exclude a request, it runs the rest of the
 * pipeline first, then builds an AuditEvent and offers it to IAuditQueue. Exclusion can come from
 * the root path, path prefixes, HEAD, user-agent substrings or NoAuditAttribute. The event uses
 * the final status code, the connection, the route, and values that other components stored in
 * HttpContext.Items under "Audit.*" keys. The API key handler sets the "Audit.Override*" keys it
 * reads. Downstream exceptions are still recorded as failures and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Jalsanix.Payments.Service.Audit;

public sealed class AuditEnqueueMiddleware : IMiddleware
{
    private readonly IAuditQueue _queue;
    /// <summary>
    /// A monitor rather than a snapshot, so each request reads CurrentValue and sees option changes
    /// without a restart.
    /// </summary>
    private readonly IOptionsMonitor<AuditOptions> _options;
    private readonly ILogger<AuditEnqueueMiddleware> _logger;

    public AuditEnqueueMiddleware(
        IAuditQueue queue,
        IOptionsMonitor<AuditOptions> options,
        ILogger<AuditEnqueueMiddleware> logger)
    {
        _queue = queue;
        _options = options;
        _logger = logger;
    }

    public async Task InvokeAsync(HttpContext context, RequestDelegate next)
    {
        // Evaluamos exclusión por path/metadata/method antes de correr el pipeline
        if (ShouldSkip(context))
        {
            // Excluded requests still run the full pipeline; they just produce no audit event.
            await next(context);
            return;
        }

        try
        {
            // The rest of the pipeline must run before Enqueue, so the final status code and any
            // Items set downstream (for example the API key overrides) are visible.
            await next(context);

            // Auditar el resultado según el código HTTP
            var success = context.Response.StatusCode < 400;
            // Success is any status below 400: 399 is logged as "_OK", while 400 and 404 are
            // logged as "_FAIL".
            Enqueue(context, success);
        }
        catch (Exception ex)
        {
            // Si aquí quieres 500 auditado:
            if (!context.Response.HasStarted)
                context.Response.StatusCode = StatusCodes.Status500InternalServerError;

            // If the response had already started, the status could not be changed to 500, so the
            // event records whatever status was already sent.
            Enqueue(context, success: false);

            _logger.LogError(ex, "Error processing request for auditing.");
            // Rethrowing with a bare throw keeps the stack trace for outer exception handlers.
            throw;
        }
    }

    private bool ShouldSkip(HttpContext context)
    {
        // Falls back to default options when the monitor yields null.
        var options = _options.CurrentValue ?? new AuditOptions();

        var request = context.Request;

        // 1) Exclusión por Path (o /)
        var path = request.Path.Value ?? string.Empty;

        // Exact, ordinal match, so only "/" itself is skipped here and "/api" is not.
        if (options.IgnoreRootPath && path.Equals("/", StringComparison.Ordinal))
        {
            return true;
        }

        if (options.IgnorePaths is { Length: > 0 })
        {
            foreach (var prefix in options.IgnorePaths)
            {
                // Blank entries in IgnorePaths are ignored.
                if (string.IsNullOrWhiteSpace(prefix))
                    continue;

                // Si en la lista pusieras "/" de forma explícita, lo tratamos igual: solo exacto
                if (prefix == "/")
                {
                    // Listing "/" only takes effect together with IgnoreRootPath; it is never used
                    // as a prefix, because every path starts with "/".
                    if (options.IgnoreRootPath && path.Equals("/", StringComparison.Ordinal))
                        return true;

                    continue;
                }

                // A plain, case-insensitive string prefix, not segment-aware, so "/health" also
                // matches "/healthz" and "/HEALTH/ready".
                if (path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
        }

        // 2) Exclusión por método HEAD (opcional)
        if (options.IgnoreHead && request.Method.Equals("HEAD", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // 3) Exclusión por UserAgent
        var userAgent = request.Headers.UserAgent.ToString();
        // A request with no User-Agent header never matches. Otherwise any non-blank list entry
        // contained in the header (case-insensitive) skips auditing.
        if (!string.IsNullOrWhiteSpace(userAgent) &&
            options.IgnoreUserAgents.Any(ua => !string.IsNullOrWhiteSpace(ua) &&
                                               userAgent.Contains(ua, StringComparison.OrdinalIgnoreCase)))
        {
            return true;
        }

        // 4) Exclusión por metadata (endpoint con [NoAudit])
        var endpoint = context.GetEndpoint();
        // The endpoint is null when routing matched nothing, and such requests are audited.
        if (endpoint?.Metadata.GetMetadata<NoAuditAttribute>() != null)
            return true;

        return false;
    }

    private void Enqueue(HttpContext context, bool success)
    {
        var endpointName = GetEndpointName(context);
        var path = context.Request.Path.Value ?? string.Empty;
        // The action combines the upper-cased method with the outcome, for example "POST_OK" or
        // "GET_FAIL".
        var method = context.Request.Method.ToUpperInvariant();

        var action = success ? $"{method}_OK" : $"{method}_FAIL";

        // "Unknown" is used when the connection has no remote address.
        var ip = context.Connection.RemoteIpAddress?.ToString() ?? "Unknown";
        var ua = context.Request.Headers.UserAgent.ToString();

        // Missing keys, or values that are not strings, give null; the truncated flag is true only
        // when the stored value is the boolean true.
        var contentType = context.Items.TryGetValue("Audit.ContentType", out var ct) ? ct as string : null;
        var body = context.Items.TryGetValue("Audit.Body", out var b) ? b as string : null;
        var truncated = context.Items.TryGetValue("Audit.Body.Truncated", out var t) && t is true;

        var query = context.Items.TryGetValue("Audit.Query", out var q) ? q as string : null;

        // Headers snapshot (si existe)
        var headersJson = context.Items.TryGetValue("Audit.Headers", out var h) ? h as string : null;

        // 1) Username: primero el override, luego el token
        string? attemptedUsername =
            (context.Items.TryGetValue("Audit.OverrideAttemptedUsername", out var un) ? un?.ToString() : null);

        // The override wins; the Name claim and then Identity.Name are used only when the override
        // is absent or blank.
        if (string.IsNullOrWhiteSpace(attemptedUsername))
        {
            attemptedUsername = context.User
                ?.FindFirst(ClaimTypes.Name)
                ?.Value
                ?? context.User?.Identity?.Name;
        }

        // Blank names become null; others are trimmed and cut to 100 characters.
        attemptedUsername = NormalizeUsername(attemptedUsername);

        // 2) UserId: override primary, token fallback
        int? userId = null;

        // A) Override explícito (e.g. API Key sets "Audit.OverrideUserId" = 2)
        if (context.Items.TryGetValue("Audit.OverrideUserId", out var overrideUserIdObj))
        {
            // The override is accepted as an int or a numeric string; any other type is ignored,
            // leaving the token path to fill userId.
            if (overrideUserIdObj is int intVal)
                userId = intVal;
            else if (overrideUserIdObj is string strVal && int.TryParse(strVal, out var parsed))
                userId = parsed;
        }

        // On endpoints that allow anonymous access, the user id is never taken from the token,
        // even if the caller is authenticated.
        var isAnonymous = context.GetEndpoint()?.Metadata.GetMetadata<IAllowAnonymous>() != null;

        // B) From Token (if not overridden and not anonymous)
        if (userId is null && !isAnonymous)
        {
            var sub = context.User.FindFirst(ClaimTypes.NameIdentifier);

            // A NameIdentifier claim that isn't an integer, such as a GUID, leaves userId null.
            if (sub is not null && int.TryParse(sub.Value, out var idFromToken))
            {
                 userId = idFromToken;
            }
        }

        var routeValuesJson = GetRouteValuesJson(context);

        var evt = new AuditEvent(
            UserId: userId,
            Action: action,
            Endpoint: endpointName,
            Path: path,
            Ip: ip,
            Success: success,
            UserAgent: ua,
            StatusCode: context.Response.StatusCode,
            RequestBody: body,
            RequestBodyTruncated: truncated,
            RequestContentType: contentType,
            RequestQuery: query,
            RequestHeadersJson: headersJson,
            RouteValuesJson: routeValuesJson,
            AttemptedUsername: attemptedUsername,
            CreatedAtUtc: DateTime.UtcNow
        );

        // A false result means the event is lost; it is only logged at Debug level.
        if (!_queue.TryEnqueue(evt))
        {
            _logger.LogDebug("Audit queue is full; dropping event for {Endpoint}.", endpointName);
        }
    }


    private static string GetEndpointName(HttpContext context)
    {
        // Prefers the route template, for example "api/v1/payments/{paymentId}", so all payments
        // share one name; without a RouteEndpoint it uses the raw path.
        var endpoint = context.GetEndpoint() as RouteEndpoint;

        var name = endpoint?.RoutePattern?.RawText;

        if (!string.IsNullOrWhiteSpace(name))
            return name;

        return context.Request.Path.Value ?? string.Empty;
    }

    private static string? GetRouteValuesJson(HttpContext context)
    {
        // Returns null, not "{}", when there are no route values.
        if (context.Request.RouteValues is null || context.Request.RouteValues.Count == 0)
            return null;

        var dictionary = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);

        foreach (var (key, value) in context.Request.RouteValues)
        {
            if (string.IsNullOrWhiteSpace(key))
                continue;

            // Keys are compared case-insensitively, so keys that differ only in case collapse into
            // one and the last one wins. Values are stored as their ToString text.
            dictionary[key] = value?.ToString();
        }

        if (dictionary.Count == 0) return null;

        return JsonSerializer.Serialize(dictionary);
    }

    private static string? NormalizeUsername(string? s)
    {
        if (string.IsNullOrWhiteSpace(s))
            return null;

        s = s.Trim();
        // For example, a 120-character name keeps its first 100 characters.
        if (s.Length > 100)
            s = s.Substring(0, 100);

        return s;
    }

    private static string? TryGetUsernameFromClaims(ClaimsPrincipal? user)
    {
        if (user?.Identity?.IsAuthenticated != true)
            return null;

        // Ordena: unique_name (estándar JWT), luego name, luego identificadores variados
        var username =
            user.FindFirst("unique_name")?.Value
            ?? user.FindFirst(ClaimTypes.Name)?.Value
            ?? user.FindFirst("name")?.Value
            ?? user.Identity?.Name
            ?? user.FindFirst("preferred_username")?.Value
            ?? user.FindFirst("username")?.Value;

        if (!string.IsNullOrWhiteSpace(username))
            return username;

        return null;
    }
}
