using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Jalsanix.Payments.Abstractions.Interfaces;
using Jalsanix.Payments.Infrastructure.SqlServer;
using Jalsanix.Payments.Infrastructure.SqlServer.Clip.Dapper;
using Jalsanix.Payments.Providers.Clip;
using Jalsanix.Payments.Providers.Evo;
using Xunit;

namespace Enterprise.Tests.Providers;

/// <summary>
/// The services as 005's Program.cs registers them, on fresh payments/auth databases (PostgreSQL
/// through stubs/SqlServer), brought up once by IDbSchemaInitializer.InitializeAsync.
/// </summary>
public sealed class PaymentsDbFixture : IAsyncLifetime
{
    public string PaymentsDbName { get; } = "BDPayments_Prov_" + Guid.NewGuid().ToString("N")[..8];
    public IConfiguration Configuration { get; private set; } = null!;
    public ServiceProvider Services { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        Configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionStrings:Payments"] = "Server=127.0.0.1;User ID=postgres;Password=postgres;TrustServerCertificate=True;",
            ["PaymentsDbName"] = PaymentsDbName,
            ["AuthDbName"] = PaymentsDbName.Replace("BDPayments", "BDAuth"),
            ["DbPath"] = Path.GetTempPath(),
            ["EvoPayments:EnableMock"] = "true"
        }).Build();

        var services = new ServiceCollection().AddLogging().AddSingleton(Configuration);
        services.AddProviders();
        services.AddPaymentProviderServices();
        services.AddClipInfrastructureDapper(Configuration);
        services.AddPaymentsSqlServer(Configuration);
        Services = services.BuildServiceProvider();

        using var scope = Services.CreateScope();
        Assert.True(await scope.ServiceProvider.GetRequiredService<IDbSchemaInitializer>().InitializeAsync());
    }

    public async Task DisposeAsync()
    {
        await Services.DisposeAsync();
        // The two databases live in the local PostgreSQL behind stubs/SqlServer; drop them there.
        Npgsql.NpgsqlConnection.ClearAllPools();
        await using var pg = new Npgsql.NpgsqlConnection("Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres;Database=postgres");
        await pg.OpenAsync();
        foreach (var db in new[] { PaymentsDbName, PaymentsDbName.Replace("BDPayments", "BDAuth") })
            await new Npgsql.NpgsqlCommand($"DROP DATABASE IF EXISTS \"{db}\" WITH (FORCE)", pg).ExecuteNonQueryAsync();
    }
}

[CollectionDefinition("ProvidersDb")]
public sealed class ProvidersDbCollection : ICollectionFixture<PaymentsDbFixture> { }
