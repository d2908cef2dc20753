/*
 * Health check with no probes that always reports Healthy, showing only that the process can
 * answer.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace Jalsanix.Payments.Service.Health;

public class AppHealthCheck : IHealthCheck
{
    public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context,
        CancellationToken cancellationToken = new())
    {
        return Task.FromResult(HealthCheckResult.Healthy());
    }
}
