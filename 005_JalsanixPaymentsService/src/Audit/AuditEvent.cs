namespace Jalsanix.Payments.Service.Audit;

/// <summary>
/// One audited request, as AuditEnqueueMiddleware builds it. The fields follow the arguments of
/// IAuthService.AuditLogWithPayload, which writes it.
/// </summary>
public sealed record AuditEvent(
    int? UserId,
    string Action,
    string Endpoint,
    string Path,
    string Ip,
    bool Success,
    string? UserAgent,
    int StatusCode,
    string? RequestBody,
    bool RequestBodyTruncated,
    string? RequestContentType,
    string? RequestQuery,
    string? RequestHeadersJson,
    string? RouteValuesJson,
    string? AttemptedUsername,
    DateTime CreatedAtUtc);
