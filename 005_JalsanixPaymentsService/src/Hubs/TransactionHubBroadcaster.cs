using Microsoft.AspNetCore.SignalR;

namespace Jalsanix.Payments.Service.Hubs;

/// <summary>
/// Sends transaction/order changes to the OrdersHub clients subscribed to a display; displays
/// with no listener are skipped.
/// </summary>
public class TransactionHubBroadcaster
{
    private readonly IHubContext<OrdersHub> _hubContext;
    private readonly ILogger<TransactionHubBroadcaster> _logger;

    public TransactionHubBroadcaster(IHubContext<OrdersHub> hubContext, ILogger<TransactionHubBroadcaster> logger)
    {
        _hubContext = hubContext;
        _logger = logger;
    }

    public async Task<bool> BroadcastAsync(string displayId, object payload, CancellationToken cancellationToken = default)
    {
        if (!OrdersHub.HasListeners(displayId))
            return false;

        await _hubContext.Clients.Group(displayId).SendAsync("OrderChanged", payload, cancellationToken);
        _logger.LogDebug("Order change sent to display {DisplayId}.", displayId);
        return true;
    }
}
