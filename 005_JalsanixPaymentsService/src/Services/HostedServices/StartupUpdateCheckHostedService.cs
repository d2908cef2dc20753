/*
 * Runs one update check when the host starts and logs the text it returns. Any failure is logged
 * and swallowed rather than rethrown, so StartAsync still completes and host startup goes on.
 */
using Jalsanix.Payments.Service.Interfaces;

namespace Jalsanix.Payments.Service.Services.HostedServices;

public class StartupUpdateCheckHostedService(
    IServiceProvider serviceProvider,
    ILogger<StartupUpdateCheckHostedService> logger) : IHostedService
{
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Resolving through a created scope lets scoped dependencies be used from this hosted
            // service, and the scope is disposed when the try block ends.
            using var scope = serviceProvider.CreateScope();
            var updateApp = scope.ServiceProvider.GetRequiredService<IUpdateApp>();
            var updateResult = await updateApp.CheckUpdate(false, true);
            
            logger.LogInformation(updateResult);
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "Error al ejecutar la verificación de actualización al inicio");
        }
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
