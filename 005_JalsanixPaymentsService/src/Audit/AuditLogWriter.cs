using Jalsanix.Payments.Service.Interfaces;

namespace Jalsanix.Payments.Service.Audit;

/// <summary>
/// Single reader of the audit queue: writes each event through IAuthService.AuditLogWithPayload
/// in its own scope, so the request never waits for the database.
/// </summary>
public sealed class AuditLogWriter : BackgroundService
{
    private readonly IAuditQueue _queue;
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<AuditLogWriter> _logger;

    public AuditLogWriter(IAuditQueue queue, IServiceScopeFactory scopeFactory, ILogger<AuditLogWriter> logger)
    {
        _queue = queue;
        _scopeFactory = scopeFactory;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            await foreach (var evt in _queue.Reader.ReadAllAsync(stoppingToken))
            {
                try
                {
                    using var scope = _scopeFactory.CreateScope();
                    var authService = scope.ServiceProvider.GetRequiredService<IAuthService>();
                    await authService.AuditLogWithPayload(
                        evt.UserId, evt.Action, evt.Endpoint, evt.Ip, evt.Success, evt.UserAgent, evt.StatusCode,
                        evt.Path, evt.RequestBody, evt.RequestBodyTruncated, evt.RequestContentType, evt.RequestQuery,
                        evt.RequestHeadersJson, evt.RouteValuesJson, evt.AttemptedUsername);
                }
                catch (Exception ex)
                {
                    // A failed write loses this entry only; the reader goes on with the next.
                    _logger.LogError(ex, "Error writing audit entry for {Endpoint}.", evt.Endpoint);
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
    }
}
