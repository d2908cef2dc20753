/*
 * Groups service maintenance endpoints behind the BothAuth policy, with output caching turned off.
 * They report the build version, check for an update that can shut the process down, return the
 * connection string for inspection and reload configuration. Only the version endpoint allows
 * anonymous callers. The update endpoint decides whether to exit from the message text that
 * IUpdateApp returns.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Jalsanix.Payments.Abstractions;
using Jalsanix.Payments.Abstractions.Interfaces;
using Jalsanix.Payments.Service.Interfaces;
using Jalsanix.Payments.Service.Services;
using System.Threading.Tasks;
using Microsoft.AspNetCore.OutputCaching;
using Serilog;
using System.IO;
using Microsoft.Data.SqlClient;

namespace Jalsanix.Payments.Service.Controllers.v1;

[Route("api/v1/maintenance")]
[ApiController]
[Authorize(Policy = "BothAuth")]
[Produces("application/json")]
[ProducesResponseType(400)]
[ProducesResponseType(401)]
[ProducesResponseType(403)]
[OutputCache(PolicyName = "NoCache")]
public class MaintenanceController : ControllerBase
{
    private readonly ILogger<MaintenanceController> _logger;
    private readonly IConfiguration _configuration;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly PublicVariables _publicVariables;
    /// <summary>
    /// Supplies the SQL Server connection string read by ReadConn.
    /// </summary>
    private readonly IContextService _contextService;
    /// <summary>
    /// Performs the update check; the message it returns drives GetUpdateAsync.
    /// </summary>
    private readonly IUpdateApp _updateApp;

    public MaintenanceController(ILogger<MaintenanceController> logger, IConfiguration configuration, IHttpContextAccessor httpContextAccessor, PublicVariables publicVariables, IContextService contextService, IUpdateApp updateApp)
    {
        _logger = logger;
        _configuration = configuration;
        _httpContextAccessor = httpContextAccessor;
        _publicVariables = publicVariables;
        _contextService = contextService;
        _updateApp = updateApp;
    }

    [HttpGet("version", Name = "Estado del Servicio")]
    [ProducesResponseType(typeof(string), 200)]
    [AllowAnonymous]
    public Task<IActionResult> GetState()
    {
        // GetBuildVersionData returns the version and the build joined by '|'. Both parts must be
        // present, or the [1] index throws; for example, "a|b" gives "Version: a  build: b".
        var version = new BuildVersion().GetBuildVersionData();
        var response = "Version: " + version.Split('|')[0] + "  build: " + version.Split('|')[1];
        return Task.FromResult<IActionResult>(Ok(response));
    }

    [HttpGet("update", Name = "Revisar actualizaciones al servicio")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(204)]
    public async Task<IActionResult> GetUpdateAsync([FromQuery] bool force = false)
    {
        var result = await _updateApp.CheckUpdate(force);
        // An empty or whitespace result means no update and yields 204; any other text is returned
        // with 200.
        if (string.IsNullOrWhiteSpace(result))
        {
            return NoContent();
        }
        var okResult = Ok(result);
        // Only a message that starts with this prefix triggers shutdown, and the match is
        // culture-sensitive and case-sensitive.
        if (result.StartsWith("Actualizando a version"))
        {
            // The shutdown runs fire-and-forget so this request can still return its 200. The 500
            // ms delay gives that response time to be sent before the process exits.
            _ = Task.Run(async () =>
            {
                await Task.Delay(500);
                var appName = _configuration["AppName"] ?? Path.GetFileNameWithoutExtension(Environment.ProcessPath);
                _logger.LogInformation(@"////===-===-=== Closing {AppName} v{Version} {BuildDate} ===-===-===\\\\", appName, new BuildVersion().GetBuildVersionData().Split('|')[0], new BuildVersion().GetBuildVersionData().Split('|')[1]);
                // Serilog is flushed before Environment.Exit so the closing log line is written.
                // Exit code 1 ends the whole process, not just this request.
                await Log.CloseAndFlushAsync();
                Environment.Exit(1); });
        }

        return okResult;
    }

    /// <summary>
    /// Hidden from API explorer output, but still routable and still subject to BothAuth.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = true)]
    [HttpGet("conn")]
    [ProducesResponseType(typeof(string), 200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> ReadConn()
    {
        // The string is parsed so the Password key can be dropped before it is returned. TrimEnd
        // followed by ';' makes the result end in exactly one semicolon.
        var connBuilder = new SqlConnectionStringBuilder(_contextService.MsSqlConn);
        connBuilder.Remove("Password");
        string conn = $"{connBuilder.ConnectionString.TrimEnd(';')};";
        if (conn is not null)
        {
            return Ok(conn);
        }
        return NotFound();
    }

    [HttpPost("configuration")]
    [Produces("application/json")]
    [ProducesResponseType(200)]
    public async Task<IActionResult> ConfigurationReloadAsync()
    {
        // Reload only happens when the injected configuration is the root; otherwise the endpoint
        // still reports success.
        if (_configuration is IConfigurationRoot { } configRoot)
        {
            configRoot.Reload();
        }        
        return Ok(new ValueResponse<string>("Configuration Reloaded!!"));
    }
}
