/*
 * Wiring for the service host. AddApplicationServices registers the shared settings object, the
 * scoped and singleton services, the audit pipeline pieces and the Hangfire server. The two proxy
 * methods bind the reverse-proxy settings and add proxy singletons. ConfigureHangfireJobsAsync
 * runs once the app is built, because it needs the resolved Hangfire managers. It is also what
 * gives the server registered earlier its recurring jobs.
 */
using Hangfire;
using Jalsanix.Payments.Abstractions;
using Jalsanix.Payments.Abstractions.Interfaces;
using Jalsanix.Payments.Abstractions.Services;
using Jalsanix.Payments.Service.Audit;
using Jalsanix.Payments.Service.Classes;
using Jalsanix.Payments.Service.Interfaces;
using Jalsanix.Payments.Service.Jobs;
using Jalsanix.Payments.Service.Services;
using Jalsanix.Payments.Service.Services.HostedServices;

namespace Jalsanix.Payments.Service.Infrastructure;

public static class ApplicationServiceExtensions
{
    /// <summary>
    /// Registers what the controllers, filters, jobs and hosted services of the service take,
    /// and the Hangfire server that runs the jobs.
    /// </summary>
    public static IServiceCollection AddApplicationServices(this IServiceCollection services, IConfiguration configuration)
    {
        // Built lazily on first resolve and shared afterwards. Missing keys give null strings and
        // false or 0 for the typed values.
        services.AddSingleton(_ => new PublicVariables
        {
            MsSqlConnectionString = configuration.GetConnectionString("MSSqlConnection"),
            DbHangConnectionString = configuration.GetConnectionString("HangfireConnection"),
            DebugMode = configuration.GetValue<bool>("DebugMode"),
            Url = configuration["Url"],
            RootDataPath = configuration["RootDataPath"],
            ClientName = configuration["ClientName"],
            Client = configuration.GetValue<int>("Client"),
            Site = configuration.GetValue<int>("Site"),
            PaymentsDbName = configuration["PaymentsDbName"],
            AuthDbName = configuration["AuthDbName"],
            ShowIpLogs = configuration.GetValue<bool>("ShowIpRequestLogs"),
            AppVersion = typeof(ApplicationServiceExtensions).Assembly.GetName().Version?.ToString()
        });

        // Scoped services live per request or per created scope. AuditLogWriter creates its own
        // scope to get IAuthService.
        services.AddScoped<IContextService, ContextService>();
        services.AddScoped<IAuthService, AuthService>();
        services.AddScoped<IUpdateApp, UpdateApp>();
        services.AddScoped<ICleanupLogsHangfire, CleanupLogsHangfire>();
        services.AddScoped<IConfigurationService, ConfigurationService>();
        // These singletons live for the whole process and are shared by every request.
        services.AddSingleton<IServiceManager, ServiceManager>();
        services.AddSingleton<IAppAuthConfigService, AppAuthConfigService>();
        services.AddSingleton<ServiceBrokerEnsurer>();
        services.AddSingleton<SqlDependencyCoordinator>();

        // Registered as a service so the pipeline can resolve this middleware from the container.
        services.AddTransient<AuditEnqueueMiddleware>();
        // The only reader of the audit queue.
        services.AddHostedService<AuditLogWriter>();
        services.AddHostedService<StartupUpdateCheckHostedService>();

        // The server runs in this same process, so the jobs registered below execute here.
        services.AddHangfireServer();
        return services;
    }

    /// <summary>
    /// The reverse-proxy settings ("ReverseProxy" section) the proxy services read.
    /// </summary>
    public static IServiceCollection AddAppProxyServices(this IServiceCollection services)
    {
        // Binding happens when the options are first read, so values come from the configuration
        // as it stands then.
        services.AddOptions<ReverseProxyOptions>().BindConfiguration("ReverseProxy");
        return services;
    }

    /// <summary>
    /// Each call registers one proxy type as a singleton.
    /// </summary>
    public static IServiceCollection AddAppProxyService<TService>(this IServiceCollection services) where TService : class
    {
        services.AddSingleton<TService>();
        return services;
    }

    /// <summary>
    /// Registers the recurring jobs: payment and Clip payment timeout reapers (every minute), log
    /// cleanup (daily), and starts the SQL notifier once; it reschedules itself as "EnsureBrokerDb"
    /// after the PDV close time.
    /// </summary>
    public static async Task ConfigureHangfireJobsAsync(this WebApplication app)
    {
        // Makes the method return an unfinished task at once, so the caller is not held up while
        // jobs are registered.
        await Task.Yield();
        try
        {
            var recurringJobs = app.Services.GetRequiredService<IRecurringJobManager>();
            var backgroundJobs = app.Services.GetRequiredService<IBackgroundJobClient>();

            // AddOrUpdate keys the job by its id, so each restart updates "PaymentReaper" instead
            // of adding a copy.
            recurringJobs.AddOrUpdate<PaymentReaperJob>("PaymentReaper", job => job.CheckTimeouts(CancellationToken.None), Cron.Minutely());
            recurringJobs.AddOrUpdate<ClipPaymentReaperJob>("ClipPaymentReaper", job => job.CheckTimeouts(CancellationToken.None), Cron.Minutely());
            recurringJobs.AddOrUpdate<ICleanupLogsHangfire>("CleanupLogs", job => job.RunCleanup(), Cron.Daily());
            // A fire-and-forget job, enqueued again on every call of this method.
            backgroundJobs.Enqueue<ICleanupLogsHangfire>(job => job.RunSqlNotifier(""));
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed, so the app keeps starting without jobs.
            Serilog.Log.Error(ex, "Error configuring Hangfire jobs.");
        }
    }
}
