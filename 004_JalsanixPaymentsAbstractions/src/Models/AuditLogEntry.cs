/*
 * A plain record of one audited request: the caller, the action and endpoint, the source IP and
 * whether it succeeded, plus optional request details such as the body, headers, query and route
 * values.
 */
namespace Jalsanix.Payments.Abstractions.Models;

public class AuditLogEntry
{
    public int? UserId          { get; set; }
    public string Action        { get; set; } = string.Empty;
    public string Endpoint      { get; set; } = string.Empty;
    public string Ip            { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to true, so an entry counts as successful unless the caller sets it to false.
    /// </summary>
    public bool Success         { get; set; } = true;

    public string? UserAgent        { get; set; }
    public int? StatusCode          { get; set; }
    public string? EndpointPath     { get; set; }
    public string? RequestBody      { get; set; }
    public byte[]? BodyBlob         { get; set; }
    public bool IsCompressed        { get; set; }
    public bool RequestBodyTruncated { get; set; }
    public string? ContentType      { get; set; }
    public string? RequestQuery     { get; set; }
    public string? RequestHeaders   { get; set; }
    public string? RouteValues      { get; set; }
    public string? AttemptedUsername { get; set; }
}
