using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Jalsanix.Payments.Configurator.Clip.Services;
using Jalsanix.Payments.Configurator.Evo.Services;
using Jalsanix.Payments.Infrastructure.SqlServer;
using Jalsanix.Payments.Providers.Evo;

namespace Jalsanix.Payments.Configurator.Evo;

public static class Program
{
    /// <summary>
    /// Main window: FrmConfiguracion, which opens every other form through the service provider.
    /// </summary>
    [STAThread]
    public static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        using var provider = ConfigureServices(new ServiceCollection(), BuildConfiguration()).BuildServiceProvider();
        Application.Run(provider.GetRequiredService<FrmConfiguracion>());
    }

    /// <summary>
    /// The configurator lives in a sub-folder of the payments service, so the service's
    /// appsettings.json one folder up gives RootDataPath, Client and Site; an appsettings.json beside
    /// the program and environment variables come on top. FrmConfiguracion writes the connection
    /// strings into this configuration at run time.
    /// </summary>
    public static IConfiguration BuildConfiguration()
    {
        return new ConfigurationBuilder()
            .AddJsonFile(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "appsettings.json")), optional: true)
            .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), optional: true)
            .AddEnvironmentVariables()
            .Build();
    }

    public static IServiceCollection ConfigureServices(IServiceCollection services, IConfiguration configuration)
    {
        services.AddSingleton(configuration);
        services.AddLogging();
        services.AddPaymentsSqlServer(configuration);
        services.AddProviders();

        services.AddSingleton<ConfiguratorEvoAppService>();
        services.AddSingleton<EvoActionsService>();
        services.AddSingleton<StunnelService>();
        services.AddSingleton<JalsanixService>();
        services.AddSingleton<UpdateApp>();
        services.AddSingleton<BackendApiService>();
        services.AddSingleton<ClipConfiguratorAppService>();

        services.AddTransient<FrmConfiguracion>();
        services.AddTransient<FrmLabels>();
        services.AddTransient<FrmPruebas>();
        services.AddTransient<FrmServiceConfig>();
        services.AddTransient<FrmTransactionLogs>();
        services.AddTransient<FrmBackendTester>();
        return services;
    }
}
