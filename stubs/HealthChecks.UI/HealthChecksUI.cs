// Stand-in for the AspNetCore.HealthChecks.UI and AspNetCore.HealthChecks.UI.InMemory.Storage
// packages (not served here): AddHealthChecksUI / AddInMemoryStorage / MapHealthChecksUI and the
// HealthChecks.UI.Configuration options. A background poller calls every configured health
// endpoint once per evaluation interval and keeps the last result in memory; the page at the UI
// path shows each endpoint's status and reloads itself at the same interval.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json;
using HealthChecks.UI.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace HealthChecks.UI.Configuration
{
    /// <summary>What the UI polls and how often.</summary>
    public class Settings
    {
        internal List<(string Name, string Uri)> Endpoints { get; } = new();
        internal int EvaluationTimeInSeconds { get; private set; } = 10;

        public Settings AddHealthCheckEndpoint(string name, string uri)
        {
            Endpoints.Add((name, uri));
            return this;
        }

        public Settings SetEvaluationTimeInSeconds(int seconds)
        {
            EvaluationTimeInSeconds = seconds;
            return this;
        }
    }

    /// <summary>Where the UI is served.</summary>
    public class Options
    {
        public string UIPath { get; set; } = "/healthchecks-ui";
        public bool UseRelativeApiPath { get; set; } = true;
    }
}

namespace HealthChecks.UI
{
    /// <summary>Last polled state of one endpoint.</summary>
    public record HealthCheckStatus(string Name, string Uri, string Status, string Error, DateTime? LastExecutedUtc);

    /// <summary>In-memory storage of the polled results.</summary>
    public class InMemoryHealthCheckStore
    {
        private readonly ConcurrentDictionary<string, HealthCheckStatus> _items = new();

        public void Save(HealthCheckStatus status) => _items[status.Name] = status;

        /// <summary>
        /// Only the latest result per endpoint is kept, and endpoints not yet polled show as
        /// Pending; the library's storage also keeps a history of status changes, which this stub
        /// does not.
        /// </summary>
        public IReadOnlyList<HealthCheckStatus> GetAll(Settings settings) =>
            settings.Endpoints
                .Select(e => _items.TryGetValue(e.Name, out var s) ? s : new HealthCheckStatus(e.Name, e.Uri, "Pending", null, null))
                .ToList();
    }

    /// <summary>Calls each configured endpoint every evaluation interval.</summary>
    public class HealthCheckPoller : BackgroundService
    {
        private readonly Settings _settings;
        private readonly InMemoryHealthCheckStore _store;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILogger<HealthCheckPoller> _logger;
        private readonly IHostApplicationLifetime _lifetime;

        public HealthCheckPoller(Settings settings, InMemoryHealthCheckStore store, IHttpClientFactory httpClientFactory, ILogger<HealthCheckPoller> logger, IHostApplicationLifetime lifetime)
        {
            _settings = settings;
            _store = store;
            _httpClientFactory = httpClientFactory;
            _logger = logger;
            _lifetime = lifetime;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // The first poll waits until the application listens (its own /health is usually polled).
            var started = new TaskCompletionSource();
            using (_lifetime.ApplicationStarted.Register(() => started.TrySetResult()))
            using (stoppingToken.Register(() => started.TrySetCanceled()))
            {
                try { await started.Task; }
                catch (OperationCanceledException) { return; }
            }

            var interval = TimeSpan.FromSeconds(Math.Max(1, _settings.EvaluationTimeInSeconds));
            while (!stoppingToken.IsCancellationRequested)
            {
                foreach (var (name, uri) in _settings.Endpoints)
                    _store.Save(await PollAsync(name, uri, stoppingToken));

                try { await Task.Delay(interval, stoppingToken); }
                catch (OperationCanceledException) { break; }
            }
        }

        private async Task<HealthCheckStatus> PollAsync(string name, string uri, CancellationToken ct)
        {
            try
            {
                var client = _httpClientFactory.CreateClient(nameof(HealthCheckPoller));
                client.Timeout = TimeSpan.FromSeconds(30);
                using var response = await client.GetAsync(uri, ct);
                var body = await response.Content.ReadAsStringAsync(ct);
                // The endpoint answers with the UI client's report: { "status": "Healthy", ... }.
                string status = null;
                try
                {
                    using var doc = JsonDocument.Parse(body);
                    if (doc.RootElement.ValueKind == JsonValueKind.Object && doc.RootElement.TryGetProperty("status", out var s))
                        status = s.GetString();
                }
                catch (JsonException) { }

                status ??= response.IsSuccessStatusCode ? "Healthy" : "Unhealthy";
                var error = response.IsSuccessStatusCode ? null : $"HTTP {(int)response.StatusCode}";
                return new HealthCheckStatus(name, uri, status, error, DateTime.UtcNow);
            }
            catch (Exception ex) when (!ct.IsCancellationRequested)
            {
                _logger.LogWarning("Health check {Name} at {Uri} failed: {Error}", name, uri, ex.Message);
                return new HealthCheckStatus(name, uri, "Unhealthy", ex.Message, DateTime.UtcNow);
            }
        }
    }

    public class HealthChecksUIBuilder
    {
        public HealthChecksUIBuilder(IServiceCollection services) => Services = services;

        public IServiceCollection Services { get; }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class HealthChecksUIServiceCollectionExtensions
    {
        public static HealthChecks.UI.HealthChecksUIBuilder AddHealthChecksUI(this IServiceCollection services, Action<Settings> setupSettings = null)
        {
            var settings = new Settings();
            setupSettings?.Invoke(settings);
            services.AddSingleton(settings);
            services.AddHttpClient();
            services.AddHostedService<HealthChecks.UI.HealthCheckPoller>();
            return new HealthChecks.UI.HealthChecksUIBuilder(services);
        }

        public static HealthChecks.UI.HealthChecksUIBuilder AddInMemoryStorage(this HealthChecks.UI.HealthChecksUIBuilder builder)
        {
            builder.Services.AddSingleton<HealthChecks.UI.InMemoryHealthCheckStore>();
            return builder;
        }
    }
}

namespace Microsoft.AspNetCore.Builder
{
    public static class HealthChecksUIEndpointRouteBuilderExtensions
    {
        public static IEndpointConventionBuilder MapHealthChecksUI(this IEndpointRouteBuilder endpoints, Action<Options> setupOptions = null)
        {
            var options = new Options();
            setupOptions?.Invoke(options);
            var uiPath = string.IsNullOrWhiteSpace(options.UIPath) ? "/healthchecks-ui" : options.UIPath;

            // Serves a single server-built HTML page that refreshes itself, and UseRelativeApiPath
            // is never read; the library instead serves a script-driven UI that fetches its
            // results from a separate API path.
            return endpoints.MapGet(uiPath, (HttpContext context) =>
            {
                var settings = context.RequestServices.GetRequiredService<Settings>();
                var store = context.RequestServices.GetRequiredService<HealthChecks.UI.InMemoryHealthCheckStore>();
                var html = new StringBuilder();
                html.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Health Checks UI</title>");
                html.Append($"<meta http-equiv=\"refresh\" content=\"{Math.Max(1, settings.EvaluationTimeInSeconds)}\"></head><body>");
                html.Append("<h1>Health Checks</h1><table border=\"1\" cellpadding=\"4\"><tr><th>Name</th><th>Endpoint</th><th>Status</th><th>Last checked (UTC)</th><th>Error</th></tr>");
                foreach (var s in store.GetAll(settings))
                {
                    html.Append("<tr><td>").Append(WebUtility.HtmlEncode(s.Name))
                        .Append("</td><td>").Append(WebUtility.HtmlEncode(s.Uri))
                        .Append("</td><td class=\"status\">").Append(WebUtility.HtmlEncode(s.Status))
                        .Append("</td><td>").Append(s.LastExecutedUtc?.ToString("yyyy-MM-dd HH:mm:ss") ?? "")
                        .Append("</td><td>").Append(WebUtility.HtmlEncode(s.Error ?? ""))
                        .Append("</td></tr>");
                }
                html.Append("</table></body></html>");
                return Results.Content(html.ToString(), "text/html; charset=utf-8");
            });
        }
    }
}
