using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Enterprise.Tests.Service;

/// <summary>The rules the jobs rest on: scheme selection, policies, lockout, idempotency, maintenance mode.</summary>
[Collection("Service")]
public class ServiceRulesTests(ServiceFixture f)
{
    [Fact]
    public async Task Smart_scheme_takes_jwt_or_api_key_from_header_bearer_or_query()
    {
        const string conn = "/api/v1/maintenance/conn";
        Assert.Equal(HttpStatusCode.Unauthorized, (await f.Client.GetAsync(conn)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await f.NewClient(apiKey: true).GetAsync(conn)).StatusCode);
        // The API key is also accepted as a bearer token, while a wrong bearer value gets 401
        // below.
        Assert.Equal(HttpStatusCode.OK, (await f.NewClient(bearer: ServiceFixture.ApiKey).GetAsync(conn)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await f.Client.GetAsync(conn + "?access_token=" + ServiceFixture.ApiKey)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await f.NewClient(bearer: "not-the-key").GetAsync(conn)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await (await f.AdminClientAsync()).GetAsync(conn)).StatusCode);
    }

    [Fact]
    public async Task Policies_keep_api_key_off_jwt_only_routes_and_users_off_admin_routes()
    {
        var apiKey = f.NewClient(apiKey: true);
        Assert.Equal(HttpStatusCode.Unauthorized, (await apiKey.GetAsync("/api/v1/auth/users/me")).StatusCode);
        // The dashboard may answer with a redirect or an error code, so only OK is ruled out.
        Assert.NotEqual(HttpStatusCode.OK, (await apiKey.GetAsync("/hangfire")).StatusCode);

        var admin = await f.AdminClientAsync();
        var name = ServiceFixture.Unique("p");
        var id = await f.CreateUserAsync(admin, name, "PlainPass#1");
        var user = f.NewClient((await f.LoginOkAsync(name, "PlainPass#1")).GetProperty("accessToken").GetString());
        Assert.Equal(HttpStatusCode.Forbidden, (await user.GetAsync("/api/v1/auth/users")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await user.GetAsync("/hangfire")).StatusCode);
        // A plain user may read itself but not others; a moderator may read others.
        Assert.Equal(HttpStatusCode.OK, (await user.GetAsync($"/api/v1/auth/users/{id}")).StatusCode);
        // User 1 is taken to be the administrator here and at the password check below.
        Assert.Equal(HttpStatusCode.Forbidden, (await user.GetAsync("/api/v1/auth/users/1")).StatusCode);
        await admin.PutAsJsonAsync($"/api/v1/auth/users/{id}/role", new { role = "moderator" });
        // Logging in again means the moderator checks use a token issued after the role change.
        var mod = f.NewClient((await f.LoginOkAsync(name, "PlainPass#1")).GetProperty("accessToken").GetString());
        Assert.Equal(HttpStatusCode.OK, (await mod.GetAsync("/api/v1/auth/users/1")).StatusCode);
        // A moderator may not set an administrator's password.
        Assert.Equal(HttpStatusCode.Forbidden, (await mod.PutAsJsonAsync("/api/v1/auth/users/1/password", new { newPassword = "TakenOver#1" })).StatusCode);
    }

    [Fact]
    public async Task Five_wrong_passwords_lock_the_account_until_an_admin_resets_it()
    {
        var admin = await f.AdminClientAsync();
        var name = ServiceFixture.Unique("l");
        var id = await f.CreateUserAsync(admin, name, "RightPass#1");
        for (var i = 0; i < 5; i++)
            Assert.Equal(HttpStatusCode.Unauthorized, (await f.LoginAsync(name, "wrong")).StatusCode);
        // The right password is still refused, so the account is locked, not just the earlier
        // attempts failing.
        Assert.Equal(HttpStatusCode.Unauthorized, (await f.LoginAsync(name, "RightPass#1")).StatusCode);

        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsync($"/api/v1/auth/users/{id}/reset-lockout", null)).StatusCode);
        await f.LoginOkAsync(name, "RightPass#1");
    }

    [Fact]
    public async Task Same_idempotency_key_returns_the_same_evo_payment()
    {
        var client = f.NewClient(apiKey: true);
        var key = ServiceFixture.Unique("idem-");
        async Task<JsonElement> Send()
        {
            var req = new HttpRequestMessage(HttpMethod.Post, "/api/v1/evo/payments")
            {
                Content = JsonContent.Create(new { amount = 10m, tip = 0m, pos = "I" + key[^6..], cashier = "01", account = "7", isMock = true, mockCommand = "FAIL_FUNDS" })
            };
            req.Headers.Add("Idempotency-Key", key);
            var r = await client.SendAsync(req);
            Assert.Equal(HttpStatusCode.Accepted, r.StatusCode);
            return await r.Content.ReadFromJsonAsync<JsonElement>();
        }
        var first = await Send();
        var second = await Send();
        // Both sends must answer 202 with the same paymentId; a second payment under one key would
        // give a new id.
        Assert.Equal(first.GetProperty("paymentId").GetGuid(), second.GetProperty("paymentId").GetGuid());
    }

    [Fact]
    public async Task Maintenance_mode_answers_503_to_every_request()
    {
        var config = f.Factory.Services.GetRequiredService<IConfiguration>();
        config["MaintenanceMode"] = "true";
        try
        {
            Assert.Equal(HttpStatusCode.ServiceUnavailable, (await f.Client.GetAsync("/api/v1/maintenance/version")).StatusCode);
        }
        finally
        {
            // Resetting in finally matters because the fixture is shared by the whole "Service"
            // collection; a flag left at "true" would turn every later test into a 503.
            config["MaintenanceMode"] = "false";
        }
        // The OK after the reset shows the flag is read on each request rather than once at
        // startup.
        Assert.Equal(HttpStatusCode.OK, (await f.Client.GetAsync("/api/v1/maintenance/version")).StatusCode);
    }
}
