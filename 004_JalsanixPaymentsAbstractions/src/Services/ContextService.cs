/*
 * Gathers per-request context for logging and data access: trace id, path with query, IP, HTTP
 * method, user identity from claims, and database settings from configuration. SetContext fills it
 * from the current HttpContext. SetManualContext fills it with fixed system values for work
 * outside a request, so logs can still tie back to the original request's id. Callers read the
 * public properties after one of these has run.
 */
using Jalsanix.Payments.Abstractions.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using System.Linq;

namespace Jalsanix.Payments.Abstractions.Services;

public class ContextService : IContextService
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ILogger<ContextService> _logger;
    private readonly IConfiguration _configuration;
    private readonly PublicVariables _publicVariables;

    public string Guid { get; set; } = null!;
    public string Path { get; set; } = null!;
    public string? Ip { get; set; }
    public string? Method { get; set; }
    public string? User { get; set; }
    public string? Role { get; set; }
    public int Userid { get; set; }
    public string? MsSqlConn { get; set; } = null!;
    public string? PaymentsDbName { get; set; } = null!;
    public string? AuthDbName { get; set; } = null!;

    public ContextService(
        IHttpContextAccessor httpContextAccessor,
        ILogger<ContextService> logger,
        IConfiguration configuration,
        PublicVariables publicVariables)
    {
        _httpContextAccessor = httpContextAccessor;
        _logger = logger;
        _configuration = configuration;
        _publicVariables = publicVariables;
    }
    /// <summary>
    /// Must run inside a request: HttpContext is dereferenced before the try block, so without one
    /// it throws rather than logging.
    /// </summary>
    public void SetContext()
    {
        // Traer el Guid del log
        Guid = _httpContextAccessor.HttpContext!.TraceIdentifier;
        // Traer el path
        Path = _httpContextAccessor.HttpContext.Request.Path
               + _httpContextAccessor.HttpContext.Request.QueryString;
        // Traer el ip
        Ip = _httpContextAccessor.HttpContext.Connection.RemoteIpAddress?.MapToIPv4()?.ToString();
        // Traer el method
        Method = _httpContextAccessor.HttpContext.Request.Method;
        // Anonymous defaults that stay in place when the request carries no claims.
        User = "anonymous@email.com";
        Role = "users";
        Userid = 0;
        // Connection String
        MsSqlConn = _configuration.GetConnectionString("MSSqlConnection");
        MsSqlConn = _configuration["ConnectionStrings:MSSqlConnection"];
        PaymentsDbName = _configuration["PaymentsDbName"];
        AuthDbName = _configuration["AuthDbName"];

        // With ShowIpLogs off, the IP is blanked after being read, so nothing downstream sees it.
        if (!_publicVariables.ShowIpLogs)
        {
            Ip = string.Empty;
        }

        try
        {
            // No claims at all means the anonymous defaults are kept and the method returns here.
            if (!_httpContextAccessor.HttpContext!.User.Claims.Any())
            {
                return;
            }
            // Once any claim exists, User and Role are overwritten, and each becomes null if its
            // specific claim is absent.
            User = _httpContextAccessor.HttpContext.User.Claims
                .FirstOrDefault(c => c.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name")
                ?.Value;
            Role = _httpContextAccessor.HttpContext.User.Claims
                .FirstOrDefault(c => c.Type == "http://schemas.microsoft.com/ws/2008/06/identity/claims/role")
                ?.Value;

            // A missing userid claim converts to 0. A non-numeric one throws, which the catch
            // logs, leaving User and Role already set.
            Userid = Convert.ToInt32(_httpContextAccessor.HttpContext.User.Claims
                .FirstOrDefault(c => c.Type == "userid")
                ?.Value);
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "Error SetContext {Guid}", Guid);
        }
    }

    // para uso exclusivo de procesos fuera de una request
    // para generar un log asociado a la request original
    public void SetManualContext(string msSqlConn, string paymentsDbName, string authDbName, string ip = "127.0.0.1", string path = "/background", string? guid = null)
    {
        // Passing the original request's TraceIdentifier keeps the logs linked; otherwise a new
        // Guid is generated.
        Guid = guid ?? System.Guid.NewGuid().ToString();
        Path = path;
        Ip = ip;
        Method = "BACKGROUND";
        User = "system@localhost";
        Role = "system";
        // -1 marks system work, distinct from the anonymous 0 set by SetContext.
        Userid = -1;
        MsSqlConn = msSqlConn;
        PaymentsDbName = paymentsDbName;
        AuthDbName = authDbName;
    }
}
