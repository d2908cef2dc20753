/*
 * Runs EvoPaymentsProvider against a fake relay, a TcpListener on a loopback port that the OS
 * chooses. A background loop started in the constructor serves it until Dispose. xUnit creates a
 * new instance for each test, so each test has its own listener and its own queue of received
 * payloads. Tests save a POS config whose SocketIP and SocketPort point at the listener, call the
 * provider, and then check the replies, which the relay computes from the request fields, as well
 * as the exact payloads it recorded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Jalsanix.Payments.Abstractions.Interfaces;
using Jalsanix.Payments.Abstractions.Models;
using Jalsanix.Payments.Providers.Evo.Interfaces;
using Xunit;

namespace Enterprise.Tests.Providers;

/// <summary>
/// 009's EvoPaymentsProvider against a loopback listener that speaks the relay's framing
/// ("LLLL|dcs_form=..|k=v|..." in, "|Respuesta=k=v&amp;..|dcs_form=FORM|" out), reached through the
/// POS's SocketIP/SocketPort stored in the Evo config.
/// </summary>
[Collection("ProvidersDb")]
public class EvoProviderTests : IDisposable
{
    /// <summary>
    /// ISO-8859-1 maps each byte to one char, so a frame's string length equals its byte count,
    /// which the length check in ServeAsync relies on.
    /// </summary>
    private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");
    private readonly PaymentsDbFixture _db;
    private readonly TcpListener _relay = new(IPAddress.Loopback, 0);
    private readonly CancellationTokenSource _stop = new();
    /// <summary>
    /// Holds each request payload without its length prefix, in the order received; the background
    /// loop writes to it and the tests read it.
    /// </summary>
    private readonly ConcurrentQueue<string> _received = new();

    public EvoProviderTests(PaymentsDbFixture db)
    {
        _db = db;
        _relay.Start();
        // The task is discarded, so any exception in the loop, including the one from cancellation
        // at Dispose, stays in that task.
        _ = Task.Run(ServeAsync);
    }

    public void Dispose()
    {
        // Cancelling first ends the pending AcceptTcpClientAsync; stopping the listener then
        // releases the port.
        _stop.Cancel();
        _relay.Stop();
    }

    /// <summary>Answers one frame per connection, computed from the request's fields.</summary>
    private async Task ServeAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            // Each request arrives on its own connection, which is answered once and closed at the
            // end of the loop pass.
            using var client = await _relay.AcceptTcpClientAsync(_stop.Token);
            var stream = client.GetStream();
            var buffer = new byte[4096];
            var frame = "";
            int read;
            // Keeps reading until the frame is at least as long as the number in its first four
            // characters; a frame starting "0042|" is read up to 42 chars. A read of 0 bytes,
            // meaning the peer closed, also ends the loop.
            do frame += Latin1.GetString(buffer, 0, read = await stream.ReadAsync(buffer, 0, buffer.Length));
            while (read > 0 && (frame.Length < 4 || frame.Length < int.Parse(frame[..4])));
            // Drops the four length digits and the '|' that follows them.
            var payload = frame[5..];
            _received.Enqueue(payload);

            // Splits the fields on '|' and each field at its first '=', and skips parts that have
            // no '='. A repeated key would make ToDictionary throw.
            var f = payload.Split('|').Select(p => p.Split('=', 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
            var form = f["dcs_form"];
            // For a sale (T060S000), an amount ending ".06" gives code 6 and any other gives -1;
            // trn_id is 1000 plus the whole part and the auth code is "A" plus the digits. For
            // 150.50 that gives trn_id 1150 and auth code A15050. Cancel and reprint echo
            // trn_orig_id, INIKEY names the user, SHOWCONF gives a fixed config, and any other
            // form echoes the HOST, PORT, puertoCom and socketPort it was sent.
            var answer = form switch
            {
                "T060S000" => $"trn_internal_respcode={(f["trn_amount"].EndsWith(".06") ? 6 : -1)}&trn_msg_host=Aprobada &trn_id={1000 + (int)decimal.Parse(f["trn_amount"], System.Globalization.CultureInfo.InvariantCulture)}&trn_auth_code=A{f["trn_amount"].Replace(".", "")}&trn_amount={f["trn_amount"]}",
                "T120S000" or "PRINT" => $"trn_internal_respcode=-1&trn_msg_host={form} {f["trn_orig_id"]}&trn_id={f["trn_orig_id"]}",
                "INIKEY" => $"trn_internal_respcode=-1&trn_msg_host=Llaves cargadas para {f["trn_usr_id"]}",
                "SHOWCONF" => "ip=127.0.0.5&puerto=443&socketip=127.0.0.1&puertocom=COM4&usuario=relay-user",
                _ => $"ip={f["HOST"]}&puerto={f["PORT"]}&puertocom={f["puertoCom"]}&socketport={f["socketPort"]}"
            };
            // The reply has no length prefix, only the Respuesta fields joined with '&' and the
            // form name.
            var reply = Latin1.GetBytes($"|Respuesta={answer}|dcs_form={form}|");
            await stream.WriteAsync(reply, 0, reply.Length);
        }
    }

    private async Task<IEvoPaymentsProvider> ProviderForAsync(IServiceScope scope, string pos)
    {
        var db = scope.ServiceProvider.GetRequiredService<IDbPaymentsOperations>();
        // The saved Usuario and Contraseña are what show up in the frames as trn_usr_id and
        // trn_password.
        Assert.True(await db.SaveEvoConfigAsync(pos, new EvoPaymentConfig
        {
            POS = pos, SocketIP = "127.0.0.1", SocketPort = ((IPEndPoint)_relay.LocalEndpoint).Port.ToString(),
            Usuario = "evo-user", Contraseña = "evo-pass", Llave = "evo-key", TunnelTimeout = 10_000
        }));
        return scope.ServiceProvider.GetRequiredService<IEvoPaymentsProvider>();
    }

    [Fact]
    public async Task Sale_goes_through_the_relay_and_is_recorded_approved()
    {
        using var scope = _db.Services.CreateScope();
        var provider = await ProviderForAsync(scope, "41");

        var sale = await provider.SaleAsync(150.50m, 10m, "41", "cajero", "CTA-41", ref1: "R1");

        // These are the values that the relay's T060S000 rule gives for an amount of 150.50.
        Assert.Equal((-1, 1150L, "A15050"), (sale.trn_internal_respcode, sale.trn_id, sale.trn_auth_code));
        // The payload sends currency 484, the amount with two decimals, the tip, and ref1 first in
        // the reference. The credentials from the config come last.
        Assert.Contains(_received, p => p.StartsWith("dcs_form=T060S000|trn_cur_id1=484|trn_amount=150.50|trn_tip_amount=10|trn_referencia_1=R1, , ") && p.EndsWith("|trn_usr_id=evo-user|trn_password=evo-pass"));
    }

    [Fact]
    public async Task Async_sale_ends_with_the_enum_status_and_is_idempotent()
    {
        using var scope = _db.Services.CreateScope();
        var provider = await ProviderForAsync(scope, "42");
        var db = scope.ServiceProvider.GetRequiredService<IDbPaymentsOperations>();

        // An amount of 20.06 makes the relay answer with code 6, which is stored as Canceled.
        var started = await provider.InitiateSaleAsync(20.06m, 0m, "42", "cajero", "CTA-42", "evo-42");
        Assert.Equal("Pending", started.Status);
        await provider.ProcessSaleAsync(started.PaymentId);

        Assert.Equal((int)PaymentStatus.Canceled, (await db.GetPaymentTransactionAsync(started.PaymentId)).Status);
        // Using the same idempotency key after completion returns the same payment marked
        // AlreadyCompleted, and nothing new is sent.
        var again = await provider.InitiateSaleAsync(20.06m, 0m, "42", "cajero", "CTA-42", "evo-42");
        Assert.Equal((started.PaymentId, true, "Completed"), (again.PaymentId, again.AlreadyCompleted, again.Status));
    }

    [Fact]
    public async Task Cancel_and_reprint_name_the_original_tracking_number()
    {
        using var scope = _db.Services.CreateScope();
        var provider = await ProviderForAsync(scope, "43");

        var cancel = await provider.CancellationAsync(123456, "43", "cajero");
        var reprint = await provider.ReprintAsync(123456, "43", "cajero");

        // The relay echoes trn_orig_id, so the message shows that 123456 was sent as the original
        // transaction.
        Assert.Equal((-1, "T120S000 123456"), (cancel.trn_internal_respcode, cancel.trn_msg_host));
        Assert.Equal((-1, "PRINT 123456"), (reprint.trn_internal_respcode, reprint.trn_msg_host));
        Assert.Contains("dcs_form=PRINT|trn_cur_id1=484|trn_orig_id=123456|trn_usr_id=evo-user|trn_password=evo-pass", _received);
    }

    [Fact]
    public async Task Key_init_and_config_show_and_update_reach_the_relay()
    {
        using var scope = _db.Services.CreateScope();
        var provider = await ProviderForAsync(scope, "44");

        var keys = await provider.InitializePinpadStunnelAsync("44", "cajero");
        Assert.Contains("Llaves cargadas para evo-user", keys.response);

        var shown = await provider.LeerConfiguracionStunnelAsync("44");
        // The relay answered "COM4", and it comes back as "4".
        Assert.Equal(("127.0.0.5", "443", "4", "relay-user"), (shown.IP, shown.Puerto, shown.TerminalCOM, shown.Usuario));

        var update = new EvoPaymentConfig { IP = "127.9.9.9", Puerto = "8443", TerminalCOM = "3", SocketIP = "127.0.0.1", SocketPort = ((IPEndPoint)_relay.LocalEndpoint).Port.ToString() };
        // This is sent as UPDATECONF. The relay echoes the values it received, so the saved values
        // show what went over the wire.
        var saved = await provider.GrabarConfiguracionStunnelAsync("44", update);
        Assert.Equal(("127.9.9.9", "8443", "3"), (saved.IP, saved.Puerto, saved.TerminalCOM));
        Assert.Contains(_received, p => p.StartsWith("dcs_form=UPDATECONF|HOST=127.9.9.9|PORT=8443|"));
    }

    [Fact]
    public async Task A_refused_relay_connection_answers_500_with_the_socket_error()
    {
        using var scope = _db.Services.CreateScope();
        // Binding and then stopping gives a port that is known to have no listener, so the
        // connection is refused.
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        var port = ((IPEndPoint)closed.LocalEndpoint).Port.ToString();
        closed.Stop();
        var db = scope.ServiceProvider.GetRequiredService<IDbPaymentsOperations>();
        Assert.True(await db.SaveEvoConfigAsync("46", new EvoPaymentConfig { POS = "46", SocketIP = "127.0.0.1", SocketPort = port }));

        var sale = await scope.ServiceProvider.GetRequiredService<IEvoPaymentsProvider>().SaleAsync(10m, 0m, "46", "cajero", "CTA-46");

        // The socket failure comes back as response code 500 with the socket error text, not as an
        // exception.
        Assert.Equal((500, "Connection refused"), (sale.trn_internal_respcode, sale.trn_msg_host));
    }

    [Fact]
    public async Task Mock_sale_needs_no_relay_and_follows_the_mock_command()
    {
        using var scope = _db.Services.CreateScope();
        var provider = await ProviderForAsync(scope, "45");
        var db = scope.ServiceProvider.GetRequiredService<IDbPaymentsOperations>();

        // In mock mode FAIL_FUNDS decides the outcome, with no relay involved.
        var started = await provider.InitiateSaleAsync(75m, 0m, "45", "cajero", "CTA-45", "evo-45", isMock: true, mockCommand: "FAIL_FUNDS");
        await provider.ProcessSaleAsync(started.PaymentId);

        var txn = await db.GetPaymentTransactionAsync(started.PaymentId);
        Assert.Equal(((int)PaymentStatus.Declined, "[51] Fondos Insuficientes "), (txn.Status, txn.StatusReason));
        // This test's own listener received nothing, because each test instance has its own queue.
        Assert.Empty(_received);
    }
}
