using Hangfire.Dashboard;

namespace Jalsanix.Payments.Service.Filters;

/// <summary>
/// Replaces Hangfire's own dashboard check (local requests only): the dashboard endpoint is
/// guarded by the "ElevatedJwtOnly" policy, so here the request only has to be authenticated.
/// </summary>
public class DisableJwtAuthorizationFilter : IDashboardAuthorizationFilter
{
    public bool Authorize(DashboardContext context)
    {
        return context.GetHttpContext().User.Identity?.IsAuthenticated == true;
    }
}
