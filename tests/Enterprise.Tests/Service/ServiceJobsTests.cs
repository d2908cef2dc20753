using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Hangfire;
using Hangfire.Storage;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Data.SqlClient;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Jalsanix.Payments.Abstractions.Interfaces;
using Jalsanix.Payments.Abstractions.Models;
using Jalsanix.Payments.Service.Hubs;
using Jalsanix.Payments.Service.Interfaces;
using Xunit;

namespace Enterprise.Tests.Service;

/// <summary>One test per job of the payments service, through its own pipeline.</summary>
[Collection("Service")]
public class ServiceJobsTests(ServiceFixture f)
{
    [Fact]
    public async Task Startup_seeds_bootstrap_admin_and_login_refresh_revoke_rotate_tokens()
    {
        var tokens = await f.LoginOkAsync(ServiceFixture.AdminUser, ServiceFixture.AdminPassword);
        Assert.Equal("admin", tokens.GetProperty("role").GetString());
        var refresh = tokens.GetProperty("refreshToken").GetString();

        var r1 = await f.Client.PostAsJsonAsync("/api/v1/auth/refresh", new { token = refresh });
        Assert.Equal(HttpStatusCode.OK, r1.StatusCode);
        var rotated = await r1.Content.ReadFromJsonAsync<JsonElement>();
        // The used refresh token is spent.
        Assert.Equal(HttpStatusCode.Unauthorized, (await f.Client.PostAsJsonAsync("/api/v1/auth/refresh", new { token = refresh })).StatusCode);

        var me = f.NewClient(rotated.GetProperty("accessToken").GetString());
        var revoke = await me.PostAsJsonAsync("/api/v1/auth/revoke", new { refreshToken = rotated.GetProperty("refreshToken").GetString() });
        Assert.Equal(HttpStatusCode.OK, revoke.StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await f.Client.PostAsJsonAsync("/api/v1/auth/refresh", new { token = rotated.GetProperty("refreshToken").GetString() })).StatusCode);
    }

    [Fact]
    public async Task Users_are_administered_end_to_end()
    {
        var admin = await f.AdminClientAsync();
        var name = ServiceFixture.Unique("u");
        var id = await f.CreateUserAsync(admin, name, "FirstPass#1");

        var list = await admin.GetFromJsonAsync<JsonElement>("/api/v1/auth/users?take=1000");
        Assert.Contains(list.EnumerateArray(), u => u.GetProperty("userId").GetInt32() == id);
        Assert.Equal(name, (await admin.GetFromJsonAsync<JsonElement>($"/api/v1/auth/users/{id}")).GetProperty("username").GetString());
        Assert.Equal(HttpStatusCode.OK, (await admin.PatchAsJsonAsync($"/api/v1/auth/users/{id}", new { firstName = "Ana" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsJsonAsync($"/api/v1/auth/users/{id}/role", new { role = "moderator" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsJsonAsync($"/api/v1/auth/users/{id}/password", new { newPassword = "SecondPass#2" })).StatusCode);

        // The user itself: me, own profile and own password.
        var user = f.NewClient((await f.LoginOkAsync(name, "SecondPass#2")).GetProperty("accessToken").GetString());
        var me = await user.GetFromJsonAsync<JsonElement>("/api/v1/auth/users/me");
        Assert.Equal("Ana", me.GetProperty("firstName").GetString());
        Assert.Equal("moderator", me.GetProperty("role").GetString());
        Assert.Equal(HttpStatusCode.OK, (await user.PatchAsJsonAsync("/api/v1/auth/users/me", new { lastName = "Paz" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await user.PutAsJsonAsync("/api/v1/auth/users/me/password", new { currentPassword = "SecondPass#2", newPassword = "ThirdPass#3" })).StatusCode);

        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync($"/api/v1/auth/users/{id}/revoke", new { reason = "test" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsync($"/api/v1/auth/users/{id}/active?active=false", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await f.LoginAsync(name, "ThirdPass#3")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsync($"/api/v1/auth/users/{id}/active?active=true", null)).StatusCode);
        await f.LoginOkAsync(name, "ThirdPass#3");
        Assert.Equal(HttpStatusCode.OK, (await admin.DeleteAsync($"/api/v1/auth/users/{id}")).StatusCode);
        Assert.False((await admin.GetFromJsonAsync<JsonElement>($"/api/v1/auth/users/{id}")).GetProperty("isActive").GetBoolean());
    }

    [Fact]
    public async Task Evo_mock_sale_runs_through_hangfire_job_and_is_polled_by_id_and_key()
    {
        var client = f.NewClient(apiKey: true);
        var key = ServiceFixture.Unique("evo-");
        var req = new HttpRequestMessage(HttpMethod.Post, "/api/v1/evo/payments")
        {
            Content = JsonContent.Create(new { amount = 125.50m, tip = 0m, pos = "E" + key[^6..], cashier = "01", account = "1001", isMock = true, mockCommand = "SUCCESS" })
        };
        req.Headers.Add("Idempotency-Key", key);
        var created = await client.SendAsync(req);
        Assert.Equal(HttpStatusCode.Accepted, created.StatusCode);
        var body = await created.Content.ReadFromJsonAsync<JsonElement>();
        var statusUrl = body.GetProperty("statusUrl").GetString();

        var final = await ServiceFixture.WaitForAsync(
            () => client.GetFromJsonAsync<JsonElement>(statusUrl),
            s => s.GetProperty("statusCode").GetInt32() >= 100, 60);
        Assert.Equal("Approved", final.GetProperty("status").GetString());

        var byKey = await client.GetFromJsonAsync<JsonElement>($"/api/v1/payments/idempotency/{key}");
        Assert.Equal(body.GetProperty("paymentId").GetGuid(), byKey.GetProperty("paymentId").GetGuid());

        var meta = await client.PatchAsJsonAsync($"/api/v1/evo/payments/{body.GetProperty("paymentId").GetGuid()}/metadata", new { folio = "F-77", accountPtr = 77L });
        Assert.Equal(HttpStatusCode.OK, meta.StatusCode);
    }

    [Fact]
    public async Task Maintenance_version_update_conn_and_configuration()
    {
        Assert.Equal(HttpStatusCode.OK, (await f.Client.GetAsync("/api/v1/maintenance/version")).StatusCode);
        var client = f.NewClient(apiKey: true);
        // The update server offers only the running version: nothing to install.
        Assert.Equal(HttpStatusCode.NoContent, (await client.GetAsync("/api/v1/maintenance/update")).StatusCode);
        var conn = await client.GetStringAsync("/api/v1/maintenance/conn");
        Assert.Contains("User ID=postgres", conn);
        Assert.DoesNotContain("Password", conn);
        var reload = await client.PostAsync("/api/v1/maintenance/configuration", null);
        Assert.Contains("Configuration Reloaded!!", await reload.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Public_docs_health_and_dashboards_answer()
    {
        Assert.Contains("\"AppHealthCheck\":{", await f.Client.GetStringAsync("/health"));
        Assert.Equal(HttpStatusCode.OK, (await f.Client.GetAsync("/ping")).StatusCode);
        Assert.Contains("/api/v1/auth/login", await f.Client.GetStringAsync("/openapi/v1.json"));
        Assert.Equal(HttpStatusCode.OK, (await f.Client.GetAsync("/scalar/")).StatusCode);
        Assert.Equal("/scalar", (await f.Client.GetAsync("/")).Headers.Location!.OriginalString);
        var apiKey = f.NewClient(apiKey: true);
        Assert.Equal("/test-signalr.html", (await apiKey.GetAsync("/api/v1/intro")).Headers.Location!.OriginalString);
        Assert.Equal("/docs/index.html", (await apiKey.GetAsync("/api/v1/manual")).Headers.Location!.OriginalString);
        Assert.Contains("Healthcheck API", await apiKey.GetStringAsync("/ui"));
        var admin = await f.AdminClientAsync();
        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/hangfire")).StatusCode);
    }

    [Fact]
    public async Task OrdersHub_accepts_api_key_and_broadcaster_reaches_subscribed_display()
    {
        var hub = new HubConnectionBuilder()
            .WithUrl(new Uri(f.Factory.Server.BaseAddress, "stream/orders?access_token=" + ServiceFixture.ApiKey), o =>
            {
                o.HttpMessageHandlerFactory = _ => f.Factory.Server.CreateHandler();
                o.Transports = HttpTransportType.LongPolling;
            })
            .Build();
        var received = new TaskCompletionSource<string>();
        hub.On<JsonElement>("OrderChanged", p => received.TrySetResult(p.GetProperty("order").GetString()!));
        await hub.StartAsync();
        await hub.InvokeAsync("SubscribeToDisplay", "D-1");

        var broadcaster = f.Factory.Services.GetRequiredService<TransactionHubBroadcaster>();
        Assert.True(await broadcaster.BroadcastAsync("D-1", new { order = "A-17" }));
        Assert.Equal("A-17", await received.Task.WaitAsync(TimeSpan.FromSeconds(20)));
        await hub.DisposeAsync();
    }

    [Fact]
    public async Task Requests_are_written_to_the_audit_log()
    {
        var path = "/api/v1/payments/idempotency/" + ServiceFixture.Unique("audit-");
        await f.NewClient(apiKey: true).GetAsync(path);

        using var conn = new SqlConnection("Server=localhost;Database=BDAuth_Pdv;User ID=postgres;Password=postgres;TrustServerCertificate=True;");
        await conn.OpenAsync();
        var count = await ServiceFixture.WaitForAsync(async () =>
        {
            using var cmd = new SqlCommand("SELECT COUNT(*) FROM AuditLog WHERE EndpointPath = @p AND UserId = 2 AND Action = 'GET_FAIL'", conn);
            cmd.Parameters.AddWithValue("@p", path);
            return Convert.ToInt32(await cmd.ExecuteScalarAsync());
        }, c => c > 0, 15);
        Assert.Equal(1, count);
    }

    [Fact]
    public async Task Recurring_reaper_and_cleanup_jobs_run_and_cleanup_deletes_old_logs()
    {
        var oldLog = Path.Combine(f.DataPath, "Logs", "old.log");
        File.WriteAllText(oldLog, "x");
        File.SetLastWriteTime(oldLog, DateTime.Now.AddDays(-40));
        var storage = f.Factory.Services.GetRequiredService<JobStorage>();
        var manager = f.Factory.Services.GetRequiredService<IRecurringJobManager>();

        foreach (var id in new[] { "PaymentReaper", "ClipPaymentReaper", "CleanupLogs" })
        {
            manager.Trigger(id);
            var state = await ServiceFixture.WaitForAsync(() =>
            {
                using var c = storage.GetConnection();
                var job = c.GetRecurringJobs([id]).Single();
                return Task.FromResult(job.LastJobId == null ? null : c.GetStateData(job.LastJobId)?.Name);
            }, s => s is "Succeeded" or "Failed" or "Deleted", 30);
            Assert.Equal("Succeeded", state);
        }
        Assert.False(File.Exists(oldLog));
    }

    [Fact]
    public async Task Sql_notifier_enables_the_broker_and_reschedules_itself_after_the_pdv_close()
    {
        const string server = "Server=localhost;User ID=postgres;Password=postgres;TrustServerCertificate=True;";
        using (var master = new SqlConnection(server))
        {
            master.Open();
            if (new SqlCommand("SELECT DB_ID('BdPdv')", master).ExecuteScalar() is null or DBNull)
                new SqlCommand("CREATE DATABASE [BdPdv]", master).ExecuteNonQuery();
        }
        using (var pdv = new SqlConnection(server + "Database=BdPdv;"))
        {
            pdv.Open();
            new SqlCommand("IF OBJECT_ID('PdvPrm', 'U') IS NULL CREATE TABLE PdvPrm (PdvPrm_HorCie NVARCHAR(5) NOT NULL);", pdv).ExecuteNonQuery();
            new SqlCommand("IF NOT EXISTS (SELECT 1 FROM PdvPrm) INSERT INTO PdvPrm (PdvPrm_HorCie) VALUES ('23:00');", pdv).ExecuteNonQuery();
        }

        var storage = f.Factory.Services.GetRequiredService<JobStorage>();
        var jobId = f.Factory.Services.GetRequiredService<IBackgroundJobClient>().Enqueue<ICleanupLogsHangfire>(j => j.RunSqlNotifier(""));
        var state = await ServiceFixture.WaitForAsync(() =>
        {
            using var c = storage.GetConnection();
            return Task.FromResult(c.GetStateData(jobId)?.Name);
        }, s => s is "Succeeded" or "Failed" or "Deleted", 30);
        Assert.Equal("Succeeded", state);

        using var conn = storage.GetConnection();
        var recurring = conn.GetRecurringJobs(["EnsureBrokerDb"]).Single();
        Assert.False(recurring.Removed);
        using var check = new SqlConnection(server);
        check.Open();
        var cmd = new SqlCommand("SELECT is_broker_enabled FROM sys.databases WHERE name = @n", check);
        cmd.Parameters.AddWithValue("@n", "BdPdv");
        Assert.True(Convert.ToBoolean(cmd.ExecuteScalar()));
    }

    [Fact]
    public async Task Clip_payment_runs_through_the_job_to_the_clip_api_and_is_read_cancelled_and_device_checked()
    {
        await using var clipApi = ClipApi.ClipApiProgram.Build(["--urls", "http://127.0.0.1:0", "--ClipApi:ApiKey=svc-key", "--ClipApi:ApiSecret=svc-secret", "--ClipApi:PendingSeconds=4"]);
        await clipApi.StartAsync();
        var baseUrl = clipApi.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        using (var scope = f.Factory.Services.CreateScope())
            Assert.True(await scope.ServiceProvider.GetRequiredService<IClipPaymentsOperations>().SaveClipConfigAsync(new ClipPaymentConfig
            {
                PosCode = "61", SerialNumberPos = "SN-61", ApiBaseUrl = baseUrl, ApiKey = "svc-key", ApiSecret = "svc-secret",
                PollingIntervalSeconds = 1, PollingTimeoutSeconds = 30
            }));
        var client = f.NewClient(apiKey: true);
        async Task<JsonElement> Create(string key, decimal amount)
        {
            var req = new HttpRequestMessage(HttpMethod.Post, "/api/v1/clip/payments") { Content = JsonContent.Create(new { pos = "61", reference = key, amount }) };
            req.Headers.Add("Idempotency-Key", key);
            var r = await client.SendAsync(req);
            Assert.Equal(HttpStatusCode.Accepted, r.StatusCode);
            return await r.Content.ReadFromJsonAsync<JsonElement>();
        }

        var key = ServiceFixture.Unique("clip-");
        var created = await Create(key, 99m);
        var statusUrl = created.GetProperty("statusUrl").GetString();
        var final = await ServiceFixture.WaitForAsync(() => client.GetFromJsonAsync<JsonElement>(statusUrl),
            s => s.GetProperty("statusCode").GetInt32() >= 100, 40);
        Assert.Equal("Approved", final.GetProperty("status").GetString());
        Assert.Equal(created.GetProperty("paymentId").GetGuid(),
            (await client.GetFromJsonAsync<JsonElement>($"/api/v1/clip/payments/idempotency/{key}")).GetProperty("paymentId").GetGuid());
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/v1/clip/devices/status?pos=61")).StatusCode);

        // A second payment is cancelled at the pin-pad while still pending.
        var second = await Create(ServiceFixture.Unique("clip-"), 15m);
        // The job asks the Clip API for the pin-pad request; its id shows up in the status.
        var pending = await ServiceFixture.WaitForAsync(() => client.GetFromJsonAsync<JsonElement>(second.GetProperty("statusUrl").GetString()),
            s => !string.IsNullOrEmpty(s.GetProperty("pinpadRequestId").GetString()), 20);
        var cancel = await client.DeleteAsync("/api/v1/clip/payments/" + pending.GetProperty("pinpadRequestId").GetString());
        Assert.Equal(HttpStatusCode.OK, cancel.StatusCode);
    }
}
