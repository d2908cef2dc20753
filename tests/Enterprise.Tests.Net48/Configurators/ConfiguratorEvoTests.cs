/*
 * Drives the Evo configurator's services end to end. Each test builds a fresh provider from
 * Program.ConfigureServices over in-memory settings. The database tests first create the payments
 * and auth databases through IDbSchemaInitializer, then use ConfiguratorEvoAppService. Together
 * the tests cover the local settings file, per-POS terminal rows, and a sale sent to a loopback
 * TCP listener that plays the relay and is then found in the transaction log. They also cover the
 * Windows service checks on a host without those services, and BackendApiService against an
 * HttpListener that records each request's method, path and key headers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Jalsanix.Payments.Abstractions.Interfaces;
using Jalsanix.Payments.Abstractions.Models;
using Jalsanix.Payments.Configurator.Clip.Services;
using Jalsanix.Payments.Configurator.Evo;
using Jalsanix.Payments.Configurator.Evo.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Configurators
{
    // The configurator's jobs through the services its forms call, wired as Program wires them.
    // PostgreSQL (scripts/pg-start.sh) backs the SQL Server stand-in; own database names keep other areas apart.
    public class ConfiguratorEvoTests
    {
        /// <summary>
        /// Each call gets its own GUID-named temp folder, so EvoCfg.dat starts absent, but the
        /// database names are fixed: the tests that share those databases stay apart by using
        /// different POS numbers (07, 50, 08).
        /// </summary>
        private static ServiceProvider Services()
        {
            var dir = Path.Combine(Path.GetTempPath(), "cfg-tests-" + Guid.NewGuid().ToString("N"));
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["LocalConfigPath"] = Path.Combine(dir, "EvoCfg.dat"),
                ["RootDataPath"] = dir,
                // What FrmConfiguracion.CheckAndInitDbAsync writes for the instance typed in "Instancia BDPdv".
                ["ConnectionStrings:Payments"] = "Server=127.0.0.1;uid=sa;pwd=YOUR_SA_PASSWORD;database=BDPayments_CfgTests;Connection Timeout=10;TrustServerCertificate=True",
                ["PaymentsDbName"] = "BDPayments_CfgTests",
                ["AuthDbName"] = "BDAuth_CfgTests",
            }).Build();
            // The caller owns the returned provider and disposes it through its using var.
            return Program.ConfigureServices(new ServiceCollection(), configuration).BuildServiceProvider();
        }

        /// <summary>
        /// Both Ensure calls must report success before the app service is resolved; the payments
        /// database is created before the auth one.
        /// </summary>
        private static async Task<ConfiguratorEvoAppService> InitDbAsync(ServiceProvider sp)
        {
            var init = sp.GetRequiredService<IDbSchemaInitializer>();
            Assert.True(await init.EnsurePaymentsDatabaseAsync());
            Assert.True(await init.EnsureAuthDatabaseAsync());
            return sp.GetRequiredService<ConfiguratorEvoAppService>();
        }

        [Fact]
        public void LocalConfig_SavedByGrabar_IsWhatTheNextStartLoads()
        {
            using var sp = Services();
            var app = sp.GetRequiredService<ConfiguratorEvoAppService>();
            // With no EvoCfg.dat yet in the fresh folder, the loaded settings carry Pos "01".
            Assert.Equal("01", app.LoadLocalConfig().Pos);
            app.SaveLocalConfig(new LocalConfig { Pos = "05", Employee = "99", TestEnv = 1, ServerSql = "srv", InitPort = 1, VtasPort = 2 });
            var c = app.LoadLocalConfig();
            // One tuple assertion checks that all six fields written by SaveLocalConfig come back
            // from the file.
            Assert.Equal(("05", "99", 1, "srv", 1, 2), (c.Pos, c.Employee, c.TestEnv, c.ServerSql, c.InitPort, c.VtasPort));
        }

        [Fact]
        public async Task InitDb_ThenTerminalConfig_IsSavedAndReadPerPos()
        {
            using var sp = Services();
            var app = await InitDbAsync(sp);
            Assert.True(await app.SaveRemoteConfigAsync(new EvoPaymentConfig { POS = "07", SocketIP = "127.0.0.1", SocketPort = "11007", Llave = "K07", FirmaChip = "CHIP" }));
            // GetPosListAsync must list the POS just inserted, and reading it back returns the
            // port, key and chip signature as saved.
            Assert.Contains("07", await app.GetPosListAsync());
            var read = await app.GetRemoteConfigAsync("07");
            Assert.Equal(("11007", "K07", "CHIP"), (read.SocketPort, read.Llave, read.FirmaChip));
        }

        [Fact]
        public async Task GrabarConfiguracion_AfterEtiquetas_KeepsTheLabels()
        {
            using var sp = Services();
            var app = await InitDbAsync(sp);
            // The first save creates POS 50 with only a port, so its labels start unset.
            Assert.True(await app.SaveRemoteConfigAsync(new EvoPaymentConfig { POS = "50", SocketPort = "11050" }));
            // FrmLabels: read the POS, set its labels, save it.
            var labelled = await app.GetRemoteConfigAsync("50");
            labelled.CtlsLabel = "@ctls50";
            labelled.FirmaNormal = "FIRMA 50";
            Assert.True(await app.SaveRemoteConfigAsync(labelled));
            // FrmConfiguracion's Txb_A_Variables carries none of the labels.
            Assert.True(await app.SaveRemoteConfigAsync(new EvoPaymentConfig { POS = "50", SocketPort = "11051" }));
            var read = await app.GetRemoteConfigAsync("50");
            // The third save moved the port to 11051 but left both labels as the second save set
            // them, so a save carrying no labels keeps the stored ones.
            Assert.Equal(("11051", "@ctls50", "FIRMA 50"), (read.SocketPort, read.CtlsLabel, read.FirmaNormal));
        }

        [Fact]
        public async Task Sale_ThroughTheRelay_IsApprovedAndListedInTheLog()
        {
            // Port 0 lets the OS choose a free port; the chosen one is read back from
            // LocalEndpoint when POS 08 is configured.
            var relay = new TcpListener(IPAddress.Loopback, 0);
            relay.Start();
            // ISO-8859-1 maps each byte to one character, so the n bytes read become exactly n
            // characters of request text on this side and the reply bytes match its text.
            var latin1 = Encoding.GetEncoding("ISO-8859-1");
            // Accepts one connection and takes a single read of up to 4096 bytes as the whole
            // request. It answers with a fixed approved reply, keeps the connection 1.5 s before
            // the using disposes it, and returns the request text for the check after the sale.
            var relayTask = Task.Run(async () =>
            {
                using var client = await relay.AcceptTcpClientAsync();
                var stream = client.GetStream();
                var buf = new byte[4096];
                var n = await stream.ReadAsync(buf, 0, buf.Length);
                // The reply is "|Respuesta=" with &-separated fields, then the dcs_form;
                // trn_internal_respcode=-1 is what the sale result must report.
                var reply = latin1.GetBytes("|Respuesta=trn_internal_respcode=-1&trn_msg_host=APROBADA&trn_id=4321&trn_auth_code=123456|dcs_form=T060S000|");
                await stream.WriteAsync(reply, 0, reply.Length);
                await Task.Delay(1500);
                return latin1.GetString(buf, 0, n);
            });

            using var sp = Services();
            var app = await InitDbAsync(sp);
            // POS 08 points the provider at the listener's port, with a user and password set as
            // the form stores them.
            Assert.True(await app.SaveRemoteConfigAsync(new EvoPaymentConfig { POS = "08", SocketIP = "127.0.0.1", SocketPort = ((IPEndPoint)relay.LocalEndpoint).Port.ToString(), Usuario = "u", Contraseña = "p" }));

            // FrmPruebas "Venta" as the form calls it.
            var sale = await sp.GetRequiredService<EvoActionsService>().SaleAsync(1.50m, 0m, "08", "1071", "55", 77, "", "");
            Assert.Equal(-1, sale.trn_internal_respcode);
            // The amount 1.50m reaches the relay as trn_amount=1.50, after dcs_form=T060S000 and
            // trn_cur_id1=484; awaiting the task also waits out the listener's one connection
            // before Stop.
            Assert.Contains("dcs_form=T060S000|trn_cur_id1=484|trn_amount=1.50", await relayTask);
            relay.Stop();

            // FrmTransactionLogs on load: the last 31 days up to today, then the detail of a row.
            var logs = await app.GetTransactionLogsAsync("08", DateTime.Today.AddDays(-31), DateTime.Today, "", 200);
            // The sale just made must appear in the POS 08 log for the range, and the first row's
            // LogId must resolve to a detail record.
            Assert.NotEmpty(logs);
            Assert.NotNull(await app.GetTransactionLogDetailAsync(logs[0].LogId));
        }

        [Fact]
        public void WindowsServices_OnAHostWithoutThem_ReadAsNotInstalled()
        {
            var stunnel = new StunnelService();
            var jalsanix = new JalsanixService();
            // A missing service reads as a null Status, for both services, rather than failing.
            Assert.Null(stunnel.GetStunnelStatus().Status);
            Assert.Null(jalsanix.GetStatus().Status);
            Assert.False(stunnel.IsInstalled() || jalsanix.IsInstalled());
            // A zip path that does not exist makes InstallRelayFromZip return false.
            Assert.False(stunnel.InstallRelayFromZip(Path.Combine(Path.GetTempPath(), "no-such-StunnelRelay.zip")));
        }

        [Fact]
        public async Task BackendTester_Sale_IsPostedWithItsKeys_ThenPolledAndTagged()
        {
            // HttpListener prefixes need a concrete port, so a TcpListener on port 0 borrows a
            // free one and releases it before the HttpListener binds it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var id = Guid.NewGuid();
            var seen = new List<string>();
            // Serves exactly the four calls made below and records each as method, path, X-Api-Key
            // and Idempotency-Key; TrimEnd drops the trailing space left when there is no
            // idempotency header, giving e.g. "GET /api/v1/payments/{id} key1".
            var server = Task.Run(async () =>
            {
                for (var i = 0; i < 4; i++)
                {
                    var ctx = await listener.GetContextAsync();
                    var req = ctx.Request;
                    seen.Add($"{req.HttpMethod} {req.Url.AbsolutePath} {req.Headers["X-Api-Key"]} {req.Headers["Idempotency-Key"]}".TrimEnd());
                    // POST answers Pending with statusCode 0, GET answers Approved with 100, and
                    // any other method (the PATCH) gets an empty body.
                    var body = req.HttpMethod == "POST" ? $"{{\"paymentId\":\"{id}\",\"status\":\"Pending\",\"statusCode\":0}}"
                             : req.HttpMethod == "GET" ? $"{{\"paymentId\":\"{id}\",\"status\":\"Approved\",\"statusCode\":100}}" : "";
                    // Any path containing "idempotency" gets 404 whatever its body, which is how
                    // the by-key lookup comes back null; the other POSTs get 202 and everything
                    // else 200.
                    ctx.Response.StatusCode = req.Url.AbsolutePath.Contains("idempotency") ? 404 : req.HttpMethod == "POST" ? 202 : 200;
                    var bytes = Encoding.UTF8.GetBytes(body);
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            });

            var api = new BackendApiService();
            api.SetBaseUrl($"http://127.0.0.1:{port}/");
            api.SetApiKey("key1");
            // The idem-1 argument travels as the Idempotency-Key header, and the PaymentId is
            // parsed from the 202 body.
            Assert.Equal(id, (await api.CreatePaymentAsync(new CreatePaymentRequest { Amount = 1m, Pos = "01" }, "idem-1")).PaymentId);
            Assert.Equal(100, (await api.GetPaymentStatusAsync(id)).StatusCode);
            Assert.True(await api.UpdateMetadataAsync(id, 5, "F1"));
            Assert.Null(await api.GetPaymentStatusByIdempotencyKeyAsync("idem-2"));
            // Awaiting the server first means all four entries are in seen before it is compared,
            // and the list is only touched by one side at a time.
            await server;
            listener.Stop();
            // Order and paths both matter: creation and metadata go under /api/v1/evo/payments,
            // while both status reads go under /api/v1/payments.
            Assert.Equal(new[]
            {
                "POST /api/v1/evo/payments key1 idem-1",
                $"GET /api/v1/payments/{id} key1",
                $"PATCH /api/v1/evo/payments/{id}/metadata key1",
                "GET /api/v1/payments/idempotency/idem-2 key1",
            }, seen);
        }
    }
}
