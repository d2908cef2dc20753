// Stand-in for the Clip pin-pad HTTP API (the service reached at clip.ClipConfig.ApiBaseUrl by
// 008's ClipPaymentsProvider). Only the calls that provider makes, on loopback, payments kept in memory:
//
//   POST   /pinpad/payments                    {reference, amount, tip_amount, serial_number_pos, preferences, webhook_url}
//   GET    /pinpad/payments/{pinpadRequestId}
//   DELETE /pinpad/payments/{pinpadRequestId}
//   GET    /pinpad/devices/{serialNumberPos}
//
// Every call needs HTTP Basic "ApiKey:ApiSecret" equal to the settings ClipApi:ApiKey / ClipApi:ApiSecret
// (defaults clip-api-key / clip-api-secret); otherwise 401.
//
// RULE (how a payment moves from PENDING to a final state, computed from the create request):
//   - It is PENDING for ClipApi:PendingSeconds seconds after it was created (default 3).
//   - Then its status follows the cents of "amount":
//       .51 -> DECLINED (error_code 51, "Fondos insuficientes")
//       .96 -> ERROR    (error_code 96, "Error de comunicación con el emisor")
//       .97 -> EXPIRED  (error_code 97, "Tiempo de espera agotado en el pin-pad")
//       any other -> APPROVED: transaction_id = first 12 hex digits of SHA-256(pinpad_request_id|reference),
//                    amount_paid = amount + tip_amount, entry_mode CONTACTLESS below 1000.00, else CHIP.
//   - DELETE while PENDING -> CANCELED; DELETE of a final payment -> 409.
//   - A device is BUSY while one of its payments is PENDING (a new payment for it gets 409), else READY.
using System.Collections.Concurrent;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ClipApi;

public static class ClipApiProgram
{
    private sealed class Payment
    {
        public string PinpadRequestId = "";
        public string Reference = "";
        public decimal Amount;
        public decimal Tip;
        public string SerialNumberPos = "";
        public DateTime CreatedUtc;
        public bool Canceled;
    }

    public static void Main(string[] args) => Build(args).Run();

    /// <summary>Builds the app (listening where --urls / ASPNETCORE_URLS say; default http://127.0.0.1:5080).</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls("http://127.0.0.1:5080");

        var app = builder.Build();
        var apiKey = app.Configuration["ClipApi:ApiKey"] ?? "clip-api-key";
        var apiSecret = app.Configuration["ClipApi:ApiSecret"] ?? "clip-api-secret";
        var pending = TimeSpan.FromSeconds(app.Configuration.GetValue("ClipApi:PendingSeconds", 3.0));
        var payments = new ConcurrentDictionary<string, Payment>();
        var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{apiKey}:{apiSecret}"));

        app.Use(async (ctx, next) =>
        {
            if (ctx.Request.Headers.Authorization.ToString() != expected)
            {
                ctx.Response.StatusCode = 401;
                await ctx.Response.WriteAsJsonAsync(Error("401", "Invalid credentials"));
                return;
            }
            await next();
        });

        app.MapPost("/pinpad/payments", async (HttpRequest req) =>
        {
            var body = await JsonNode.ParseAsync(req.Body) as JsonObject;
            var reference = body?["reference"]?.ToString() ?? "";
            var serial = body?["serial_number_pos"]?.ToString() ?? "";
            decimal.TryParse(body?["amount"]?.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out var amount);
            decimal.TryParse(body?["tip_amount"]?.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out var tip);
            if (reference.Length == 0 || serial.Length == 0 || amount <= 0)
                return Results.BadRequest(Error("400", "reference, serial_number_pos and a positive amount are required"));

            lock (payments)
            {
                if (payments.Values.Any(p => p.SerialNumberPos == serial && StatusOf(p, pending) == "PENDING"))
                    return Results.Conflict(Error("409", $"Device {serial} is busy"));

                var p = new Payment
                {
                    PinpadRequestId = Guid.NewGuid().ToString("N"),
                    Reference = reference, Amount = amount, Tip = tip, SerialNumberPos = serial,
                    CreatedUtc = DateTime.UtcNow
                };
                payments[p.PinpadRequestId] = p;
                return Results.Created($"/pinpad/payments/{p.PinpadRequestId}", new Dictionary<string, object?>
                {
                    ["pinpad_request_id"] = p.PinpadRequestId,
                    ["reference"] = p.Reference,
                    ["amount"] = Money(p.Amount),
                    ["serial_number_pos"] = p.SerialNumberPos
                });
            }
        });

        app.MapGet("/pinpad/payments/{id}", (string id) =>
            payments.TryGetValue(id, out var p) ? Results.Ok(View(p, pending)) : Results.NotFound(Error("404", "Payment not found")));

        app.MapDelete("/pinpad/payments/{id}", (string id) =>
        {
            if (!payments.TryGetValue(id, out var p)) return Results.NotFound(Error("404", "Payment not found"));
            lock (payments)
            {
                var status = StatusOf(p, pending);
                if (status != "PENDING")
                    return Results.Conflict(Error("409", $"Payment is already {status}"));
                p.Canceled = true;
            }
            return Results.Ok(View(p, pending));
        });

        app.MapGet("/pinpad/devices/{serial}", (string serial) =>
        {
            var busy = payments.Values.Any(p => p.SerialNumberPos == serial && StatusOf(p, pending) == "PENDING");
            return Results.Ok(new Dictionary<string, object?> { ["serial_number_pos"] = serial, ["status"] = busy ? "BUSY" : "READY" });
        });

        return app;
    }

    private static string StatusOf(Payment p, TimeSpan pending)
    {
        if (p.Canceled) return "CANCELED";
        if (DateTime.UtcNow - p.CreatedUtc < pending) return "PENDING";
        var cents = (int)(p.Amount * 100 % 100);
        return cents switch { 51 => "DECLINED", 96 => "ERROR", 97 => "EXPIRED", _ => "APPROVED" };
    }

    private static Dictionary<string, object?> View(Payment p, TimeSpan pending)
    {
        var status = StatusOf(p, pending);
        var approved = status == "APPROVED";
        var (code, message) = status switch
        {
            "DECLINED" => ("51", "Fondos insuficientes"),
            "ERROR" => ("96", "Error de comunicación con el emisor"),
            "EXPIRED" => ("97", "Tiempo de espera agotado en el pin-pad"),
            _ => ((string?)null, (string?)null)
        };
        return new Dictionary<string, object?>
        {
            ["pinpad_request_id"] = p.PinpadRequestId,
            ["reference"] = p.Reference,
            ["amount"] = Money(p.Amount),
            ["amount_paid"] = approved ? Money(p.Amount + p.Tip) : null,
            ["tip_amount"] = Money(p.Tip),
            ["create_date"] = p.CreatedUtc,
            ["status"] = status,
            ["transaction_id"] = approved
                ? Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes($"{p.PinpadRequestId}|{p.Reference}")))[..12].ToLowerInvariant()
                : null,
            ["entry_mode"] = approved ? (p.Amount < 1000m ? "CONTACTLESS" : "CHIP") : null,
            ["serial_number_pos"] = p.SerialNumberPos,
            ["error_code"] = code,
            ["error_message"] = message
        };
    }

    private static string Money(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);

    private static Dictionary<string, string> Error(string code, string message)
        => new() { ["error_code"] = code, ["error_message"] = message };
}
