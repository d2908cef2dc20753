/*
 * Hangfire dashboard authorization filter that returns true for every request context.
 */
using Hangfire.Dashboard;

namespace Jalsanix.Payments.Service.Filters;

public class AllowAllAuthorizationFilter : IDashboardAuthorizationFilter
{
    public bool Authorize(DashboardContext context)
    {
        return true;
    }
}
