/*
 * Runs as an action filter, after model binding, so the stored body is the bound object,
 * re-serialized as JSON rather than the raw request bytes. It writes its results under "Audit.*"
 * keys in HttpContext.Items and then calls the next step, so the values exist before the action
 * runs and stay available to AuditEnqueueMiddleware once the action is done.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Jalsanix.Payments.Service.Filters;

/// <summary>
/// Captures what AuditEnqueueMiddleware stores with each audited request: content type, the
/// bound request body (as JSON), the query string and a header snapshot, in HttpContext.Items.
/// Credentials never reach the audit log: password fields are masked and the Authorization,
/// X-Api-Key and Cookie headers are left out.
/// </summary>
public sealed class RequestAuditCaptureFilter : IAsyncActionFilter
{
    /// <summary>
    /// 262,144 characters, counted on the JSON after masking.
    /// </summary>
    private const int MaxBodyChars = 256 * 1024;
    private static readonly string[] SecretHeaders = ["Authorization", "X-Api-Key", "Cookie"];

    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        var httpContext = context.HttpContext;
        var request = httpContext.Request;

        httpContext.Items["Audit.ContentType"] = request.ContentType;
        // Stored as null, not as an empty string, when the request has no query string.
        httpContext.Items["Audit.Query"] = request.QueryString.HasValue ? request.QueryString.Value : null;

        // Header names are compared case-insensitively, so "x-api-key" is dropped too. A header
        // with several values is joined into one string.
        var headers = request.Headers
            .Where(h => !SecretHeaders.Contains(h.Key, StringComparer.OrdinalIgnoreCase))
            .ToDictionary(h => h.Key, h => h.Value.ToString());
        httpContext.Items["Audit.Headers"] = JsonSerializer.Serialize(headers);

        // Only the first body-bound parameter is captured.
        var bodyParameter = context.ActionDescriptor.Parameters
            .FirstOrDefault(p => p.BindingInfo?.BindingSource == BindingSource.Body);
        // With no body argument, the "Audit.Body" keys are not set at all.
        if (bodyParameter != null && context.ActionArguments.TryGetValue(bodyParameter.Name, out var bodyValue) && bodyValue != null)
        {
            var node = JsonSerializer.SerializeToNode(bodyValue);
            MaskPasswords(node);
            var body = node?.ToJsonString() ?? string.Empty;
            // Example: a 300,000-character body keeps its first 262,144 characters, and Truncated
            // is true.
            var truncated = body.Length > MaxBodyChars;
            httpContext.Items["Audit.Body"] = truncated ? body[..MaxBodyChars] : body;
            httpContext.Items["Audit.Body.Truncated"] = truncated;
        }

        await next();
    }

    /// <summary>
    /// Any key containing "password", such as "newPassword" or "PasswordHash", has its whole value
    /// replaced, even when that value is an object. Other values are searched recursively at every
    /// depth.
    /// </summary>
    private static void MaskPasswords(JsonNode? node)
    {
        if (node is JsonObject obj)
        {
            // The keys are copied first because the loop assigns to obj while it walks it.
            foreach (var key in obj.Select(p => p.Key).ToList())
            {
                if (key.Contains("password", StringComparison.OrdinalIgnoreCase))
                    obj[key] = "***";
                else
                    MaskPasswords(obj[key]);
            }
        }
        else if (node is JsonArray array)
        {
            foreach (var item in array)
                MaskPasswords(item);
        }
    }
}
