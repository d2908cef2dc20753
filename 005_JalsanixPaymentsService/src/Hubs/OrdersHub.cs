/*
 * SignalR hub that admits a connection only when its access_token query value matches the
 * configured Authentication:ApiKey. Once admitted, a client can join, leave or switch display
 * groups, so messages can be addressed per display. A static dictionary tracks which connection
 * ids subscribe to each display id; it is static because hub instances are created per call.
 * HasListeners and GetConnectedDisplayIds read this dictionary from outside the hub. The
 * subscribe, unsubscribe and switch methods lock a set while they change it, and a display entry
 * is removed once its set is empty.
 */
using Microsoft.AspNetCore.SignalR;
using Jalsanix.Payments.Abstractions.Interfaces;
using System.Collections.Concurrent;

namespace Jalsanix.Payments.Service.Hubs;

public class OrdersHub : Hub
{
    private readonly ILogger<OrdersHub> _logger;
    private readonly IConfiguration _configuration;

    // Track display subscriptions: displayId -> Set of connectionIds
    private static readonly ConcurrentDictionary<string, HashSet<string>> _displayGroups = new();

    public OrdersHub(ILogger<OrdersHub> logger, IConfiguration configuration)
    {
        _logger = logger;
        _configuration = configuration;
    }

    /// <summary>
    /// The key is checked before base.OnConnectedAsync runs. A rejected connection is aborted and
    /// the method returns early.
    /// </summary>
    public override async Task OnConnectedAsync()
    {
        var httpContext = Context.GetHttpContext();
        if (httpContext == null)
        {
            _logger.LogWarning("Connection rejected: missing HTTP context. ConnectionId: {ConnectionId}", Context.ConnectionId);
            Context.Abort();
            return;
        }

        // A missing parameter yields an empty string, which the blank check rejects. If
        // Authentication:ApiKey is unset, configuredKey is null, so no connection is accepted.
        var apiKeyQuery = httpContext.Request.Query["access_token"].ToString();
        var configuredKey = _configuration.GetValue<string>("Authentication:ApiKey");
        var clientIp = httpContext.Connection.RemoteIpAddress?.ToString();
        var userAgent = httpContext.Request.Headers["User-Agent"].ToString();
        var traceId = httpContext.TraceIdentifier;

        if (string.IsNullOrWhiteSpace(apiKeyQuery) || apiKeyQuery != configuredKey)
        {
            _logger.LogWarning("Connection rejected: invalid or missing API Key. IP: {ClientIp}, TraceId: {TraceId}, UA: {UserAgent}, ConnectionId: {ConnectionId}",
                clientIp, traceId, userAgent, Context.ConnectionId);
            Context.Abort();
            return;
        }

        // Simple logging No subscription to group
        _logger.LogInformation("Client connected. IP: {ClientIp}, TraceId: {TraceId}, UA: {UserAgent}, ConnectionId: {ConnectionId}",
            clientIp, traceId, userAgent, Context.ConnectionId);

        await base.OnConnectedAsync();
    }

    /// <summary>
    /// The scan stops at the first display whose set held this connection, and that display's entry
    /// is dropped once it is empty. SignalR itself removes the connection from its groups on
    /// disconnect.
    /// </summary>
    public override async Task OnDisconnectedAsync(Exception? exception)
    {
        // Clean up subscriptions
        foreach (var kvp in _displayGroups)
        {
            if (kvp.Value.Remove(Context.ConnectionId))
            {
                if (kvp.Value.Count == 0)
                {
                    _displayGroups.TryRemove(kvp.Key, out _);
                }
                break;
            }
        }

        // The HTTP context may be absent here, so each logged field can be null.
        var httpContext = Context.GetHttpContext();
        var clientIp = httpContext?.Connection.RemoteIpAddress?.ToString();
        var userAgent = httpContext?.Request.Headers["User-Agent"].ToString();
        var traceId = httpContext?.TraceIdentifier;

        _logger.LogInformation("Client disconnected. IP: {ClientIp}, TraceId: {TraceId}, UA: {UserAgent}, ConnectionId: {ConnectionId}, Reason: {Reason}",
            clientIp, traceId, userAgent, Context.ConnectionId, exception?.Message ?? "Normal closure");

        await base.OnDisconnectedAsync(exception);
    }

    /// <summary>
    /// Subscribe to a specific display to receive scoped order updates.
    /// </summary>
    public async Task SubscribeToDisplay(string displayId)
    {
        await Groups.AddToGroupAsync(Context.ConnectionId, displayId);

        // A new display gets a fresh set holding this connection; for an existing display, the id
        // is added under the set's lock. Example: c1 and then c2 subscribing to "d1" leaves d1
        // mapped to {c1, c2}. A repeat by c1 changes nothing, because the collection is a set.
        _displayGroups.AddOrUpdate(
            displayId,
            _ => new HashSet<string> { Context.ConnectionId },
            (_, hashSet) =>
            {
                lock (hashSet)
                {
                    hashSet.Add(Context.ConnectionId);
                    return hashSet;
                }
            });

        var httpContext = Context.GetHttpContext();
        var remoteIp = httpContext?.Connection.RemoteIpAddress?.ToString() ?? "unknown";
        var userAgent = httpContext?.Request.Headers["User-Agent"].FirstOrDefault() ?? "unknown";
        // With no HTTP context, a new GUID is logged as the trace id.
        var traceId = httpContext?.TraceIdentifier ?? Guid.NewGuid().ToString();

        await Groups.AddToGroupAsync(Context.ConnectionId, displayId);
        _logger.LogInformation("Subscribed to display {DisplayId} at {Time}. IP: {ClientIp}, TraceId: {TraceId}, UA: {UserAgent}, ConnectionId: {ConnectionId}",
            displayId, DateTime.UtcNow, remoteIp, traceId, userAgent, Context.ConnectionId);
    }

    /// <summary>
    /// Unsubscribe from a display's order updates.
    /// </summary>
    public async Task UnsubscribeFromDisplay(string displayId)
    {
        // The connection leaves the SignalR group first and the tracking set second. Removing the
        // last connection drops the display key, so HasListeners returns false and
        // GetConnectedDisplayIds no longer lists it.
        await Groups.RemoveFromGroupAsync(Context.ConnectionId, displayId);

        if (_displayGroups.TryGetValue(displayId, out var hashSet))
        {
            lock (hashSet)
            {
                hashSet.Remove(Context.ConnectionId);
                if (hashSet.Count == 0)
                {
                    _displayGroups.TryRemove(displayId, out _);
                }
            }
        }

        var httpContext = Context.GetHttpContext();
        var remoteIp = httpContext?.Connection.RemoteIpAddress?.ToString() ?? "unknown";
        var userAgent = httpContext?.Request.Headers["User-Agent"].FirstOrDefault() ?? "unknown";
        var traceId = httpContext?.TraceIdentifier ?? Guid.NewGuid().ToString();

        await Groups.RemoveFromGroupAsync(Context.ConnectionId, displayId);
        _logger.LogInformation("Unsubscribed from display {DisplayId} at {Time}. IP: {ClientIp}, TraceId: {TraceId}, UA: {UserAgent}, ConnectionId: {ConnectionId}",
            displayId, DateTime.UtcNow, remoteIp, traceId, userAgent, Context.ConnectionId);
    }

    /// <summary>
    /// Switch display subscription (unsubscribe from old, subscribe to new) in a single call.
    /// </summary>
    public async Task SwitchDisplay(string oldDisplayId, string newDisplayId)
    {
        // Combines an unsubscribe and a subscribe in one client call. Group membership moves
        // first. Then the old set loses the connection, and its key is dropped if the set is
        // empty, and the new set gains the connection.
        await Groups.RemoveFromGroupAsync(Context.ConnectionId, oldDisplayId);
        await Groups.AddToGroupAsync(Context.ConnectionId, newDisplayId);

        if (_displayGroups.TryGetValue(oldDisplayId, out var oldSet))
        {
            lock (oldSet)
            {
                oldSet.Remove(Context.ConnectionId);
                if (oldSet.Count == 0)
                {
                    _displayGroups.TryRemove(oldDisplayId, out _);
                }
            }
        }

        _displayGroups.AddOrUpdate(
            newDisplayId,
            _ => new HashSet<string> { Context.ConnectionId },
            (_, hashSet) =>
            {
                lock (hashSet)
                {
                    hashSet.Add(Context.ConnectionId);
                    return hashSet;
                }
            });

        var httpContext = Context.GetHttpContext();
        var remoteIp = httpContext?.Connection.RemoteIpAddress?.ToString() ?? "unknown";
        var userAgent = httpContext?.Request.Headers["User-Agent"].FirstOrDefault() ?? "unknown";
        var traceId = httpContext?.TraceIdentifier ?? Guid.NewGuid().ToString();

        await Groups.RemoveFromGroupAsync(Context.ConnectionId, oldDisplayId);
        await Groups.AddToGroupAsync(Context.ConnectionId, newDisplayId);
        _logger.LogInformation("Switched from display {OldDisplayId} to {NewDisplayId} at {Time}. IP: {ClientIp}, TraceId: {TraceId}, UA: {UserAgent}, ConnectionId: {ConnectionId}",
            oldDisplayId, newDisplayId, DateTime.UtcNow, remoteIp, traceId, userAgent, Context.ConnectionId);
    }

    /// <summary>
    /// Check if a display has any active subscribers.
    /// </summary>
    public static bool HasListeners(string displayId)
    {
        // Returns false both when the display has no entry and when its set is empty.
        return _displayGroups.TryGetValue(displayId, out var hashSet) && hashSet.Count > 0;
    }

    /// <summary>
    /// Get all connected display IDs.
    /// </summary>
    public static IEnumerable<string> GetConnectedDisplayIds()
    {
        // ConcurrentDictionary.Keys returns a copy taken at call time, so later subscriptions do
        // not change the returned collection.
        return _displayGroups.Keys;
    }
}
