/*
 * Runs ClipPaymentsProvider against an in-process Clip API stub. Through IAsyncLifetime, a new
 * stub is started on a loopback port chosen by the OS before each test and disposed after it. Each
 * test saves a config for its own POS that points at the stub, with the stub's key and secret, and
 * then resolves the provider from the same scope. The flow is initiate, then process, then read
 * back. ProcessPaymentAsync polls every second for up to 20 seconds, while the stub keeps a
 * payment pending for 2 seconds.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Jalsanix.Payments.Abstractions.Interfaces;
using Jalsanix.Payments.Abstractions.Models;
using Jalsanix.Payments.Providers.Clip.Interfaces;
using Xunit;

namespace Enterprise.Tests.Providers;

/// <summary>008's ClipPaymentsProvider against stubs/ClipApi on loopback (PendingSeconds=2).</summary>
[Collection("ProvidersDb")]
public class ClipProviderTests : IAsyncLifetime
{
    private readonly PaymentsDbFixture _db;
    /// <summary>
    /// Set in InitializeAsync, which xUnit runs before each test.
    /// </summary>
    private WebApplication _clipApi = null!;
    private string _baseUrl = "";

    public ClipProviderTests(PaymentsDbFixture db) => _db = db;

    public async Task InitializeAsync()
    {
        // Port 0 lets the OS choose; the key and secret must match the ones ProviderForAsync
        // saves.
        _clipApi = ClipApi.ClipApiProgram.Build(new[] { "--urls", "http://127.0.0.1:0", "--ClipApi:ApiKey=pos-key", "--ClipApi:ApiSecret=pos-secret", "--ClipApi:PendingSeconds=2" });
        await _clipApi.StartAsync();
        // The bound address is read back from the server because the port was chosen at startup.
        _baseUrl = _clipApi.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
    }

    public async Task DisposeAsync() => await _clipApi.DisposeAsync();

    private async Task<IClipPaymentsProvider> ProviderForAsync(IServiceScope scope, string pos)
    {
        var ops = scope.ServiceProvider.GetRequiredService<IClipPaymentsOperations>();
        // Each test uses its own POS, so configs and device state do not overlap between tests in
        // the shared database.
        Assert.True(await ops.SaveClipConfigAsync(new ClipPaymentConfig
        {
            PosCode = pos, SerialNumberPos = "SN-" + pos, ApiBaseUrl = _baseUrl, ApiKey = "pos-key", ApiSecret = "pos-secret",
            PollingIntervalSeconds = 1, PollingTimeoutSeconds = 20
        }));
        return scope.ServiceProvider.GetRequiredService<IClipPaymentsProvider>();
    }

    [Fact]
    public async Task Payment_is_created_processed_and_read_back_approved()
    {
        using var scope = _db.Services.CreateScope();
        var provider = await ProviderForAsync(scope, "31");
        var request = new ClipCreatePaymentRequest { Pos = "31", Reference = "R-31", Amount = 120m, TipAmount = 10m };

        // The first call with "clip-31" creates a new Pending payment; the same key used again
        // below returns it with IsExisting set.
        var created = await provider.InitiatePaymentAsync(request, "clip-31");
        Assert.True(created.IsSuccess, created.ErrorMessage);
        Assert.Equal(("Pending", false), (created.Status, created.IsExisting));
        Assert.True((await provider.InitiatePaymentAsync(request, "clip-31")).IsExisting);

        // Awaited to the end, so the reads below see the final state.
        await provider.ProcessPaymentAsync(created.PaymentId);

        var status = await provider.GetPaymentAsync(created.PaymentId);
        Assert.Equal(("Approved", 100), (status.Status, status.StatusCode));
        // "130.00" is the amount 120 plus the tip of 10.
        Assert.Equal("130.00", status.ProviderData.AmountPaid);
        Assert.False(string.IsNullOrEmpty(status.ProviderData.TransactionId));
        Assert.Equal(status.PinpadRequestId, (await provider.GetPaymentByIdempotencyKeyAsync("clip-31")).PinpadRequestId);
    }

    [Fact]
    public async Task Declined_payment_is_stored_with_the_declined_status()
    {
        using var scope = _db.Services.CreateScope();
        var provider = await ProviderForAsync(scope, "32");

        // Only the amount differs from the approved case, so the declined outcome comes from how
        // the stub answers 10.51.
        var created = await provider.InitiatePaymentAsync(new ClipCreatePaymentRequest { Pos = "32", Reference = "R-32", Amount = 10.51m }, "clip-32");
        await provider.ProcessPaymentAsync(created.PaymentId);

        var status = await provider.GetPaymentAsync(created.PaymentId);
        Assert.Equal(("Declined", 200, "Fondos insuficientes"), (status.Status, status.StatusCode, status.StatusReason));
    }

    [Fact]
    public async Task Pending_payment_is_cancelled_and_the_device_is_free_again()
    {
        using var scope = _db.Services.CreateScope();
        var provider = await ProviderForAsync(scope, "33");
        var created = await provider.InitiatePaymentAsync(new ClipCreatePaymentRequest { Pos = "33", Reference = "R-33", Amount = 50m }, "clip-33");
        // Not awaited, so the processing and its polling keep running while the test cancels the
        // payment.
        var processing = provider.ProcessPaymentAsync(created.PaymentId);

        string pinpadRequestId = null;
        // Polls up to 50 times, 100 ms apart (about 5 seconds), until the payment has a
        // PinpadRequestId, which CancelPaymentAsync needs.
        for (var i = 0; i < 50 && pinpadRequestId == null; i++)
        {
            await Task.Delay(100);
            pinpadRequestId = (await provider.GetPaymentAsync(created.PaymentId)).PinpadRequestId;
        }
        Assert.Equal("BUSY", (await provider.GetDeviceStatusAsync("33")).Status);

        var cancel = await provider.CancelPaymentAsync(pinpadRequestId);
        Assert.True(cancel.IsSuccess, cancel.ErrorMessage);
        // Waiting here lets processing see the cancellation and finish before the status is read.
        await processing;

        // Status 300 is the Canceled value.
        Assert.Equal(("Canceled", 300), ((await provider.GetPaymentAsync(created.PaymentId)).Status, (await provider.GetPaymentAsync(created.PaymentId)).StatusCode));
        var device = await provider.GetDeviceStatusAsync("33");
        Assert.Equal((true, "SN-33", "READY"), (device.IsSuccess, device.SerialNumberPos, device.Status));
        // A payment that is already canceled cannot be canceled again.
        Assert.False((await provider.CancelPaymentAsync(pinpadRequestId)).IsSuccess);
    }
}
