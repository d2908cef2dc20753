using Hangfire;
using Hangfire.Dashboard;
using Hangfire.Logging.LogProviders;
using Hangfire.SqlServer;
using HealthChecks.UI.Client;
using HealthChecks.UI.Configuration;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Diagnostics.HealthChecks;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.IdentityModel.Tokens;
using Scalar.AspNetCore;
using Serilog;
using Serilog.AspNetCore;
using Serilog.Context;
using Serilog.Events;
using Jalsanix.Payments.Abstractions.Interfaces;
using Jalsanix.Payments.Infrastructure.SqlServer;
using Jalsanix.Payments.Infrastructure.SqlServer.Clip.Dapper;
using Jalsanix.Payments.Providers.Clip;
using Jalsanix.Payments.Providers.Evo;
using Jalsanix.Payments.Service.Audit;
using Jalsanix.Payments.Service.Authentication;
using Jalsanix.Payments.Service.Classes;
using Jalsanix.Payments.Service.Filters;
using Jalsanix.Payments.Service.Health;
using Jalsanix.Payments.Service.Hubs;
using Jalsanix.Payments.Service.Infrastructure;
using Jalsanix.Payments.Service.Interfaces;
using Jalsanix.Payments.Service.OpenApi;
using Jalsanix.Payments.Service.Resources.Localization;
using Jalsanix.Payments.Service.Services;
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Security.Claims;
using System.Text;

public class Program
{
    private static async Task Main(string[] args)
    {
        List<IDisposable> _singletonDisposables = [];
        // The ProductVersion from the running executable's file version info becomes the Version
        // property on every log event.
        var info = FileVersionInfo.GetVersionInfo(Process.GetCurrentProcess().MainModule!.FileName);
        var appName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
        var appVersion = info.ProductVersion;
        var cacheDuration = 360;
        // Switches are read straight from args as --Name=value before configuration exists, so the
        // JSON files cannot set them. An absent switch takes the default after ??, and a value
        // that bool.Parse or int.Parse cannot read throws at startup. For example,
        // --DaysHistory=30 gives 30.
        var seqEnabled = bool.Parse(args.FirstOrDefault(a => a.StartsWith("--SeqEnabled="))?.Split('=')[1] ?? "true");
        var seqUrl = args.FirstOrDefault(a => a.StartsWith("--SeqUrl="))?.Split('=')[1] ?? "http://localhost:5341";
        var seqKey = args.FirstOrDefault(a => a.StartsWith("--SeqKey="))?.Split('=')[1] ?? "YOUR_SEQ_API_KEY";
        // hUrl is both the endpoint the health-checks UI polls and the RequestUri excluded from
        // every log sink, so changing it moves both.
        var hUrl = args.FirstOrDefault(a => a.StartsWith("--HealtChecksUrl="))?.Split('=')[1] ?? "http://localhost:5222/health";
        var logBatch = bool.Parse(args.FirstOrDefault(a => a.StartsWith("--LogBatch="))?.Split('=')[1] ?? "false");
        var rootDataPath = args.FirstOrDefault(a => a.StartsWith("--DataPath="))?.Split('=')[1] ?? "C:\\Users\\jdoe\\Files\\Sistemas Jalsanix Files\\Development\\Jalsanix.Payments.WebSiteService.UI\\";
        var daysHistory = int.Parse(args.FirstOrDefault(a => a.StartsWith("--DaysHistory="))?.Split('=')[1] ?? "15");
        // The list is comma-separated, and the default yields seven paths. It becomes the audit
        // ignore list when configuration supplies none.
        var apiKeyIgnorePaths = (args.FirstOrDefault(a => a.StartsWith("--ApiKeyIgnorePaths="))?.Split('=')[1] ?? "/metrics,/health,/ping,/openapi,/scalar,/docs,/api/v1/openapi").Split(',');
        // Kestrel binds this fixed port on every interface below; neither args nor configuration
        // can change it.
        var httpPort = 5222;
        // These global filters run for every controller action. Filters of equal order run in the
        // order added, so SetContextFilter precedes RequestAuditCaptureFilter.
        static void ConfigureMvc(MvcOptions options)
        {
            options.Filters.Add<SetContextFilter>();
            options.Filters.Add<RequestAuditCaptureFilter>();
        }
        var builder = WebApplication.CreateBuilder(args);
        // By default, the base policy caches responses for cacheDuration (360) seconds. Endpoints
        // opt into the auth-aware policy, or out of caching, by the names
        // OutputCacheWithAuthPolicy and NoCache.
        builder.Services.AddOutputCache(options =>
        {
            options.AddBasePolicy(build => build.Cache());
            options.DefaultExpirationTimeSpan = TimeSpan.FromSeconds(cacheDuration);
            options.AddPolicy("OutputCacheWithAuthPolicy", OutputCacheWithAuthPolicy.Instance);
            options.AddPolicy("NoCache", opt => opt.NoCache());
        });
        // Four independent sub-loggers share one root: Seq, console, an error-only file and a full
        // file. Each applies its own exclusion filters, so an event dropped by one can still reach
        // the others. The filters are expressions evaluated against event properties such as
        // RequestPath, StatusCode and the rendered message @m.
        var logger = new LoggerConfiguration()
            .Enrich.WithProperty("Version", info.ProductVersion)
            .WriteTo.Logger(lc =>
            {
                // With Seq off, the sub-logger returns before adding any sink, so events routed to
                // it are discarded.
                if (!seqEnabled)
                    return;

                lc.WriteTo.Seq(
                       serverUrl: seqUrl,
                       apiKey: seqKey,
                       restrictedToMinimumLevel: LogEventLevel.Verbose);

                // Health requests are dropped only below status 400, so failing health checks
                // still reach Seq. The last two filters hide the per-request success message of
                // API-key authentication.
                lc.Filter.ByExcluding("RequestUri = '" + hUrl + "'")
                    .Filter.ByExcluding("RequestPath like '/_frame%'")
                    .Filter.ByExcluding("RequestPath like '/_vs%'")
                    .Filter.ByExcluding("RequestPath like '/docs%'")
                        .Filter.ByExcluding("RequestPath like '/health%' and StatusCode < 400")
                        .Filter.ByExcluding("RequestPath like '/ui%'")
                    .Filter.ByExcluding("RequestPath like '/dashboard%'")
                    .Filter.ByExcluding("RequestPath like '/hangfire%'")
                    .Filter.ByExcluding("RequestPath like '/swagger%'")
                    .Filter.ByExcluding("RequestPath like '/favicon%'")
                    .Filter.ByExcluding("RequestPath like '/index%'")
                    .Filter.ByExcluding("RequestPath like '/scalar%'")
                    .Filter.ByExcluding("RequestPath like '/openapi%'")
                    .Filter.ByExcluding("RequestPath = '/'")
                    .Filter.ByExcluding("SourceContext = 'Jalsanix.Payments.Service.Authentication.ApiKeyAuthenticationHandler' and @m like '%successfully authenticated%'")
                    .Filter.ByExcluding("@m like '%AuthenticationScheme:%ApiKey%successfully authenticated%'");
            })
            .WriteTo.Logger(lc =>
            {
                // Console lines use a short time-only template and carry the App property.
                lc.WriteTo.Console(
                        outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}",
                        restrictedToMinimumLevel: LogEventLevel.Verbose)
                    .Enrich.WithProperty("App", appName)
                .Filter.ByExcluding("RequestUri = '" + hUrl + "'")
                        .Filter.ByExcluding("RequestPath like '%'");
                // Unless --LogBatch=true, requests whose path contains "batch" are left out of
                // this sink; the two file sinks repeat the same rule.
                if (!logBatch)
                    lc.Filter.ByExcluding("RequestPath like '%batch%'");
                lc.Filter.ByExcluding("@m like '%AuthenticationScheme:%ApiKey%successfully authenticated%'");
            })
            .WriteTo.Logger(lc =>
            {
                // This sink takes Error and above only. It starts a new file each day and whenever
                // one passes 10,000,000 bytes, keeps at most 100 files and removes files older
                // than daysHistory days (15 by default). Shared lets several processes append.
                // Writes go through an async wrapper with a 500-event buffer, which by default
                // drops events when full instead of blocking.
                lc.WriteTo.Async(a => a.File(Path.Combine(rootDataPath, "Logs", "webapi_error_.log"),
                    restrictedToMinimumLevel: LogEventLevel.Error,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    rollingInterval: RollingInterval.Day,
                    retainedFileCountLimit: 100,
                    fileSizeLimitBytes: 10000000,
                    shared: true,
                    rollOnFileSizeLimit: true,
                    retainedFileTimeLimit: new TimeSpan(daysHistory, 0, 0, 0)), bufferSize: 500);
                // Unlike the other sinks, the error file does not filter health, UI, dashboard or
                // Hangfire paths, so errors raised during those requests are still written.
                lc.Filter.ByExcluding("RequestUri = '" + hUrl + "'")
                    .Filter.ByExcluding("RequestPath like '/swagger%'")
                    .Filter.ByExcluding("RequestPath like '/favicon%'")
                    .Filter.ByExcluding("RequestPath like '/index%'")
                    .Filter.ByExcluding("RequestPath like '/scalar%'")
                    .Filter.ByExcluding("RequestPath like '/openapi%'")
                    .Filter.ByExcluding("RequestPath = '/'")
                    .Filter.ByExcluding("SourceContext = 'Jalsanix.Payments.Service.Authentication.ApiKeyAuthenticationHandler' and @m like '%successfully authenticated%'");
                if (!logBatch)
                    lc.Filter.ByExcluding("RequestPath like '%batch%'");
                lc.Filter.ByExcluding("@m like '%AuthenticationScheme:%ApiKey%successfully authenticated%'");
            })
            .WriteTo.Logger(lc =>
            {
                // It uses the same rolling and retention as the error file, but from Verbose up,
                // so it receives every event that passes the filters below.
                lc.WriteTo.Async(a => a.File(Path.Combine(rootDataPath, "Logs", "webapi_.log"),
                    restrictedToMinimumLevel: LogEventLevel.Verbose,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    rollingInterval: RollingInterval.Day,
                    retainedFileCountLimit: 100,
                    fileSizeLimitBytes: 10000000,
                    shared: true,
                    rollOnFileSizeLimit: true,
                    retainedFileTimeLimit: new TimeSpan(daysHistory, 0, 0, 0)), bufferSize: 500);
                // Passing health probes, dashboards, documentation pages and the root path are
                // left out here, much as in the Seq sink.
                lc.Filter.ByExcluding("RequestUri = '" + hUrl + "'")
                    .Filter.ByExcluding("RequestPath like '/health%' and StatusCode < 400")
                    .Filter.ByExcluding("RequestPath like '/ui%'")
                    .Filter.ByExcluding("RequestPath like '/dashboard%'")
                    .Filter.ByExcluding("RequestPath like '/hangfire%'")
                    .Filter.ByExcluding("RequestPath like '/swagger%'")
                    .Filter.ByExcluding("RequestPath like '/favicon%'")
                    .Filter.ByExcluding("RequestPath like '/index%'")
                    .Filter.ByExcluding("RequestPath like '/scalar%'")
                    .Filter.ByExcluding("RequestPath like '/openapi%'")
                    .Filter.ByExcluding("RequestPath = '/'")
                    .Filter.ByExcluding("SourceContext = 'Jalsanix.Payments.Service.Authentication.ApiKeyAuthenticationHandler' and @m like '%successfully authenticated%'");
                if (!logBatch)
                    lc.Filter.ByExcluding("RequestPath like '%batch%'");
                lc.Filter.ByExcluding("@m like '%AuthenticationScheme:%ApiKey%successfully authenticated%'");
            })
            .CreateLogger();
        // Setting the static Log.Logger lets the later Log.Information calls in Main write through
        // this same pipeline. UseSerilog routes the framework's ILogger output into it too.
        Log.Logger = logger;
        builder.Host.UseSerilog(logger);

        // This runs when AuditOptions is first resolved. Null arrays become empty, an empty
        // ignore-path list takes apiKeyIgnorePaths, and an empty user-agent list takes a single
        // default agent. A non-empty configured list is kept as is.
        builder.Services.Configure<AuditOptions>(options =>
        {
            options.IgnorePaths ??= [];
            options.IgnoreUserAgents ??= [];
            if (options.IgnorePaths.Length == 0 && apiKeyIgnorePaths.Length != 0)
                options.IgnorePaths = apiKeyIgnorePaths;

            if (options.IgnoreUserAgents.Length == 0)
                options.IgnoreUserAgents = ["Uptime-Kuma"];
        });
        builder.Services.AddControllers(ConfigureMvc);

        // The base path is the Config folder beside the program (the file provider needs an
        // absolute path). It must be set before the JSON files are added, because they are
        // resolved relative to it.
        builder.Configuration.SetBasePath(Path.Combine(AppContext.BaseDirectory, "Config"));

        // The unnamed default HttpClient has no timeout, so calls made with it wait until their
        // own cancellation token ends them.
        builder.Services.AddHttpClient(string.Empty, client => client.Timeout = Timeout.InfiniteTimeSpan);
        // A single queue of capacity 10000 is shared app-wide. It is built with the Channels
        // library's DropOldest mode, under which a full bounded channel discards its oldest item
        // instead of making the writer wait.
        builder.Services.AddSingleton<IAuditQueue>(a => 
            new AuditQueue(10000, System.Threading.Channels.BoundedChannelFullMode.DropOldest));

        // Sources added later override earlier keys. The environment file overrides
        // appsettings.json, the shared files override both, and environment variables and
        // command-line arguments sit on top. All four files are required, so a missing one stops
        // startup. Because of reloadOnChange, values read per request, such as MaintenanceMode,
        // can change without a restart.
        builder.Configuration
            .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
            .AddJsonFile($"appsettings.{builder.Environment.EnvironmentName}.json", optional: false, reloadOnChange: true)
            .AddJsonFile($"appsettings.Shared.json", optional: false, reloadOnChange: true)
            .AddJsonFile($"appsettings.Shared.{builder.Environment.EnvironmentName}.json", optional: false, reloadOnChange: true)
            .AddEnvironmentVariables()
            .AddCommandLine(args)
            .Build();

        // The ASCII bytes of the secret form the symmetric key for JWT validation. A missing
        // Jwt:ApiSecret passes null to GetBytes, which throws at startup.
        var key = Encoding.ASCII.GetBytes(builder.Configuration["Jwt:ApiSecret"]!);
        var healthChecksUiInterval = builder.Configuration
        .GetValue<int>("HealthChecks-UI:HealthChecksUIEvaluationTimeInSeconds");

        // ApiScheme can be absent despite the '!'. The Scalar base URL then falls back to the
        // request scheme.
        var basePath = builder.Configuration.GetSection("ReverseProxy:ApiBasePath").Value!;
        var scheme = builder.Configuration.GetSection("ReverseProxy:ApiScheme").Value!;
        var UIPath = builder.Configuration.GetValue<string>("HealthChecks-UI:HealthChecksUIUIPath")!;
        var showIpLogs = builder.Configuration.GetValue<bool>("ShowIpRequestLogs");
        var hangfireConnectionString = builder.Configuration.GetConnectionString("HangfireConnection");

        // When RequireRole lists several roles, any one of them satisfies the policy. SystemPolicy
        // accepts only the system role, and no other policy here accepts it.
        builder.Services.AddAuthorizationBuilder()
            .AddPolicy("AdminOnly", p => p.RequireRole("admin", "developer"))
            .AddPolicy("ModeratorPolicy", p => p.RequireRole("moderator", "admin", "developer"))
            .AddPolicy("UploadPolicy", p => p.RequireRole("upload", "admin", "developer"))
            .AddPolicy("ReportPolicy", p => p.RequireRole("report", "admin", "developer"))
            .AddPolicy("SystemPolicy", p => p.RequireRole("system"));

        // With ValidateOnBuild on, a dependency these registrations lack makes builder.Build()
        // throw at startup rather than on the first request.
        builder.Services.AddProviders();
        builder.Services.AddPaymentProviderServices();
        builder.Services.AddClipInfrastructureDapper(builder.Configuration);
        builder.Services.AddPaymentsSqlServer(builder.Configuration);

        // The fallback policy applies to every endpoint without its own authorization metadata.
        // Anything not marked AllowAnonymous therefore needs a user authenticated through the
        // Smart scheme. BothAuth and JwtOnly differ only in the scheme they authenticate with.
        builder.Services.AddAuthorization(options =>
        {
            options.AddPolicy("BothAuth", p =>
            {
                p.RequireAuthenticatedUser();
                p.AddAuthenticationSchemes("Smart");
            });
            options.AddPolicy("JwtOnly", p =>
            {
                p.RequireAuthenticatedUser();
                p.AddAuthenticationSchemes(JwtBearerDefaults.AuthenticationScheme);
            });
            // Hangfire dashboard policy: requires JWT (not API key)
            // API keys are service-to-service authentication, not for dashboard access
            options.AddPolicy("ElevatedJwtOnly", p =>
            {
                p.RequireAuthenticatedUser();
                // Any one of these role claims passes. The JWT handler reads them through
                // ClaimTypes.Role, as set in its validation parameters.
                p.RequireRole("moderator", "admin", "developer"); // <-- VERY IMPORTANT
                p.AddAuthenticationSchemes(JwtBearerDefaults.AuthenticationScheme);
            });

            // Default - allow both JWT and API Key
            options.FallbackPolicy = options.GetPolicy("BothAuth");
        });

        // Smart is both the default authenticate scheme and the default challenge scheme.
        // Unqualified [Authorize] and the fallback policy both go through the selector below, and
        // a 401 is issued by whichever scheme it picks.
        builder.Services.AddAuthentication(x =>
        {
            x.DefaultAuthenticateScheme = "Smart";
            x.DefaultChallengeScheme = "Smart";
        })

        .AddPolicyScheme("Smart", "Smart Header", options =>
        {
            // Runs per request and names the scheme to forward to. "Bearer abc123" gives ApiKey
            // and "Bearer eyJxyz" gives Bearer. With no Authorization header, an X-Api-Key header
            // gives ApiKey, ?access_token=abc gives ApiKey and ?access_token=eyJxyz falls through
            // to Bearer. An Authorization header with another scheme, such as Basic, is ignored,
            // and the later checks decide.
            options.ForwardDefaultSelector = ctx =>
            {
                var authHeader = ctx.Request.Headers["Authorization"].ToString();
                var pathBase = ctx.Request.Path;

                // 1. If Authorization header is present, check content
                if (!string.IsNullOrWhiteSpace(authHeader) &&
                    authHeader.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                {
                    // The range skips the 7-character "Bearer " prefix. The prefix test above
                    // ignores case, so "bearer x" is handled too.
                    var token = authHeader["Bearer ".Length..].Trim();

                    // JWT tokens always begin with "eyJ"
                    if (token.StartsWith("eyJ", StringComparison.Ordinal))
                        return "Bearer";

                    // API keys or unknown strings → use API Key
                    return "ApiKey";
                }

                // 2. X-API-Key header
                if (ctx.Request.Headers.ContainsKey("X-Api-Key"))
                    return "ApiKey";

                // 3. Query string tokens.
                // JWT tokens start with "eyJ"; anything else is an API key.
                if (ctx.Request.Query.TryGetValue("access_token", out var accessToken))
                {
                    // A blank query token, or one starting with eyJ, falls through to the Bearer
                    // default. This prefix test is case-sensitive.
                    var tok = accessToken.ToString();
                    if (!string.IsNullOrWhiteSpace(tok) && !tok.StartsWith("eyJ"))
                        return "ApiKey";
                }

                // 4. Default to Bearer JWT
                return "Bearer";
            };
        })

        // 🔐 Existing JWT Bearer scheme
        .AddJwtBearer(x =>
        {
            x.RequireHttpsMetadata = false;
            // SaveToken stores the raw token in the authentication properties so it can be read
            // back after sign-in.
            x.SaveToken = true;
            // Issuer, audience, signature and lifetime are all checked. With a 30-second
            // ClockSkew, a token that expired 20 seconds ago still passes and one 40 seconds past
            // does not.
            x.TokenValidationParameters = new TokenValidationParameters
            {
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = new SymmetricSecurityKey(key),
                ValidateIssuer = true,
                ValidIssuer = builder.Configuration["Jwt:Issuer"],
                ValidateAudience = true,
                ValidAudience = builder.Configuration["Jwt:Audience"],
                ValidateLifetime = true,
                ClockSkew = TimeSpan.FromSeconds(30),
                RoleClaimType = ClaimTypes.Role,
                NameClaimType = ClaimTypes.Name
            };
        })

        .AddScheme<ApiKeyAuthenticationSchemeOptions, ApiKeyAuthenticationHandler>(
            ApiKeyAuthenticationSchemeOptions.SchemeName, null);

        builder.Services.AddSignalR();

        builder.Services.AddSingleton<TransactionHubBroadcaster>();

        // OpenAPI v1 (api/v1)
        builder.Services.AddOpenApi("v1", options =>
        {
            // Both documents use the same transformers and differ only in ShouldInclude.
            options.AddDocumentTransformer<OpenApiMetadataTransformer>();
            options.AddDocumentTransformer<OrderTagsDocumentTransformer>();
            options.AddDocumentTransformer<SecurityDocumentTransformer>();
            options.AddDocumentTransformer<AuthResponsesDocumentTransformer>();
            options.AddDocumentTransformer<ClipPaymentsDocumentTransformer>();
            options.AddDocumentTransformer<ServerDocumentTransformer>();
            options.AddOperationTransformer<AuthorizeOperationTransformer>();
            // An endpoint lands in v1 when its relative path contains "api/v1/" anywhere, ignoring
            // case. For example, api/v1/payments/{id} is in v1 and api/v2/payments only in v2. A
            // route with neither segment appears in no document.
            options.ShouldInclude = description =>
                description.RelativePath is not null
                && description.RelativePath.Contains("api/v1/", StringComparison.OrdinalIgnoreCase);
        });
        
        // OpenAPI v2 (api/v2)
        builder.Services.AddOpenApi("v2", options =>
        {
            options.AddDocumentTransformer<OpenApiMetadataTransformer>();
            options.AddDocumentTransformer<OrderTagsDocumentTransformer>();
            options.AddDocumentTransformer<SecurityDocumentTransformer>();
            options.AddDocumentTransformer<AuthResponsesDocumentTransformer>();
            options.AddDocumentTransformer<ClipPaymentsDocumentTransformer>();
            options.AddDocumentTransformer<ServerDocumentTransformer>();
            options.AddOperationTransformer<AuthorizeOperationTransformer>();
            options.ShouldInclude = description =>
                description.RelativePath is not null
                && description.RelativePath.Contains("api/v2/", StringComparison.OrdinalIgnoreCase);
        });

        // This has effect only when the Windows service control manager starts the process;
        // otherwise the host runs as a console app.
        if (OperatingSystem.IsWindows())
            builder.Host.UseWindowsService();

        // Binding with Listen here makes Kestrel use this endpoint over URLs from configuration or
        // environment. A null MaxRequestBodySize removes the body size limit for every request.
        builder.Services.Configure<KestrelServerOptions>(options =>
        {
            options.Listen(IPAddress.Any, httpPort);
            options.Limits.MaxRequestBodySize = null;
        });

        builder.Services.Configure<ServiceProviderOptions>(options =>
        {
            // ValidateScopes makes resolving a scoped service from the root provider throw, which
            // is why the startup work below opens its own scopes.
            options.ValidateScopes = true;
            options.ValidateOnBuild = true;
        });

        // Configure forwarded headers
        builder.Services.Configure<ForwardedHeadersOptions>(options =>
        {
            // Client IP, host and scheme are rewritten from the X-Forwarded-* headers.
            // KnownProxies and KnownNetworks keep their defaults, so only loopback proxies are
            // honored.
            options.ForwardedHeaders =
                ForwardedHeaders.XForwardedFor |
                ForwardedHeaders.XForwardedHost |
                ForwardedHeaders.XForwardedProto;
        });

        builder.Services.AddResponseCompression(options =>
        {
            // Compression applies over HTTPS as well. Setting MimeTypes replaces the default list,
            // so only these eight types are compressed.
            options.EnableForHttps = true;
            options.Providers.Add<BrotliCompressionProvider>();
            options.Providers.Add<GzipCompressionProvider>();

            // Focus on text + HTML + JSON
            options.MimeTypes =
            [
                "text/plain",
                "text/css",
                "application/javascript",
                "text/html",
                "application/xml",
                "text/xml",
                "application/json",
                "image/svg+xml"
            ];
        });
        builder.Services.AddApplicationLocalization(builder.Configuration);

        builder.Services.AddAppProxyService<MyAppProxyService>();

        builder.Services.AddAppProxyServices();
        builder.Services.AddApplicationServices(builder.Configuration);

        // This is an open generic registration. Each closed IPaymentsService<A, B> is served by
        // PaymentsService<A, B>, one instance per scope.
        builder.Services.AddScoped(typeof(Jalsanix.Payments.Service.Interfaces.IPaymentsService<,>), typeof(PaymentsService<,>));
        builder.Services.AddHealthChecks().AddCheck<AppHealthCheck>("AppHealthCheck");
        // The --Dashboard switch is read here and again where the UI is mapped, with the same
        // expression, so registration and mapping stay in step. The UI polls hUrl at the
        // configured interval and keeps results in memory only.
        if (bool.Parse(args.FirstOrDefault(a => a.StartsWith("--Dashboard="))?.Split('=')[1] ?? "true") == true)
        {
            builder.Services.AddHealthChecksUI(opt =>
            {
                opt.AddHealthCheckEndpoint("Healthcheck API", hUrl);
                opt.SetEvaluationTimeInSeconds(healthChecksUiInterval);
            })
        .AddInMemoryStorage();
        }
        builder.Services.AddHttpContextAccessor();

        // Scalar fetches the document from this pattern, so it must stay in line with the
        // MapOpenApi route below; the default matches it.
        var openApiDocumentRoute = args.FirstOrDefault(a => a.StartsWith("--OpenApiDocumentRoute="))?.Split('=')[1] ?? "/openapi/{documentName}.json";

        // Jobs are stored in SQL Server under the HangfireConnection string. With a 30-second
        // QueuePollInterval, a new job can wait about that long before a worker picks it up. The
        // global retry filter retries a failing job three times, after 10, 30 and 60 seconds, then
        // deletes it rather than keeping it as failed.
        builder.Services.AddHangfire(configuration => configuration
        .SetDataCompatibilityLevel(CompatibilityLevel.Version_180)
        .UseSimpleAssemblyNameTypeSerializer()
        .UseRecommendedSerializerSettings()
        .UseSqlServerStorage(
        hangfireConnectionString,
            new SqlServerStorageOptions
        {
            CommandBatchMaxTimeout = TimeSpan.FromMinutes(5),
            SlidingInvisibilityTimeout = TimeSpan.FromMinutes(5),
            QueuePollInterval = TimeSpan.FromSeconds(30),
            UseRecommendedIsolationLevel = true,
            DisableGlobalLocks = true
        })
        .UseSerilogLogProvider()
        .UseFilter(new AutomaticRetryAttribute()
        {
            Attempts = 3,
            DelaysInSeconds = [10, 30, 60],
            OnAttemptsExceeded = AttemptsExceededAction.Delete
        })

        );

        // Console.Out is captured once. Each message is written and flushed at once, so it never
        // waits in the writer's buffer.
        var writer = Console.Out;
        builder.Services.AddSingleton(new CustomLogOptions(
            Output: (msg) =>
            {
                writer.WriteLine(msg);
                writer.Flush();
            }
        ));

        var app = builder.Build();
        if (info != null)
            Log.Information($"Service started. Path: {AppContext.BaseDirectory}");

        // Initialize database schema if enabled
        if (builder.Configuration.GetValue<bool>("Startup:AutoInitializeSchema"))
        {
            // The scope and the initializer it creates are disposed when this block ends. A false
            // result only skips the log line, and startup goes on either way.
            using var scope = app.Services.CreateScope();
            var schemaInitializer = scope.ServiceProvider.GetRequiredService<IDbSchemaInitializer>();
            var initialized = await schemaInitializer.InitializeAsync();
            if (initialized)
            {
                Log.Information("Database schema is ready, continuing with application startup...");
            }
        }

        // IAuthService is scoped (it takes the scoped repository), so it comes from a scope.
        using var bootstrapScope = app.Services.CreateScope();
        // The scope is a using declaration, so it stays open until Main returns, which is after
        // app.Run ends.
        var authService = bootstrapScope.ServiceProvider.GetRequiredService<IAuthService>();
        var adminUser = builder.Configuration.GetValue<string>("BootstrapUser:UserName")!;
        var adminPass = builder.Configuration.GetValue<string>("BootstrapUser:Password")!;
        var adminEmail = builder.Configuration.GetValue<string>("BootstrapUser:Email")!;

        // This runs on every start. The returned username, hash and salt are then upserted with
        // the admin role, so the configured account holds admin after each restart.
        var user = await authService.AddUserAsync(adminUser, adminPass, adminEmail, CancellationToken.None);
        await authService.UpsertUserAsync(user.Username, user.PasswordHash, user.Salt, user.Email, "admin", CancellationToken.None);

        // This is first in the pipeline. Before the rest of the request runs, it pushes the user
        // agent (empty when absent) and, when present, the raw query string onto Serilog's
        // LogContext, so events logged downstream can carry them.
        app.Use(async (httpContext, next) =>
        {
            var userAgent = httpContext.Request.Headers.TryGetValue("User-Agent", out var value) ? value.ToString() : ""; 
            LogContext.PushProperty("UserAgent", userAgent);

            if (httpContext.Request.QueryString.HasValue)
                LogContext.PushProperty("RequestQuery", httpContext.Request.QueryString);
            
            await next();
        });

        // This is placed before the IP whitelist and request logging so that both see the
        // forwarded client address and scheme.
        app.UseForwardedHeaders();

        app.UseMiddleware<ApiKeyIpWhitelistMiddleware>();

        // GetLevel fixes every completion event at Information, even for 500 responses or
        // exceptions. Request lines therefore reach the Seq and full-file sinks but never pass the
        // error file's Error minimum.
        app.UseSerilogRequestLogging(options =>
        {
            // Customize the log message
            if (showIpLogs)
                options.MessageTemplate = "{ClientIp} {RequestScheme} {RequestMethod} {RequestPath}{RequestQuery} responded {StatusCode} in {Elapsed:0.0000} ms{LogExtra}, SessionID: {Guid}, RequestHost: {RequestHost}, UserAgent: {UserAgent}".TrimEnd();
            else
                options.MessageTemplate = "{RequestScheme} {RequestMethod} {RequestPath}{RequestQuery} responded {StatusCode} in {Elapsed:0.0000} ms{LogExtra}, SessionID: {Guid}, RequestHost: {RequestHost}, UserAgent: {UserAgent}".TrimEnd();

            // Store custom properties in the log context
            options.GetLevel = (httpContext, elapsed, ex) => Serilog.Events.LogEventLevel.Information;
            // Fills the template placeholders. ClientIp prefers the first X-Forwarded-For header
            // value as sent, so a comma-separated hop list is logged whole; without one it is the
            // connection address mapped to IPv4. Quotes are trimmed from host, path and query.
            options.EnrichDiagnosticContext = (diagnosticContext, httpContext) =>
            {
                var ip = httpContext.Request.Headers["X-Forwarded-For"].FirstOrDefault();
                var higherIp = string.IsNullOrWhiteSpace(ip) ? httpContext.Connection.RemoteIpAddress?.MapToIPv4()?.ToString() : ip;
                diagnosticContext.Set("ClientIp", higherIp ?? "unknown");
                diagnosticContext.Set("UserAgent", httpContext.Request.Headers["User-Agent"].FirstOrDefault() ?? "unknown");
                diagnosticContext.Set("RequestHost", httpContext.Request.Host.Value?.Trim('"') ?? string.Empty);
                diagnosticContext.Set("RequestScheme", httpContext.Request.Scheme.ToUpperInvariant());
                diagnosticContext.Set("Guid", httpContext.TraceIdentifier);
                var path = httpContext.Request.Path.HasValue ? httpContext.Request.Path.Value!.Trim('"') : string.Empty;
                diagnosticContext.Set("RequestPath", path ?? "");
                var query = httpContext.Request.QueryString.HasValue ? httpContext.Request.QueryString!.Value!.Trim('"') : string.Empty;
                diagnosticContext.Set("RequestQuery", query ?? "");
                // An x-salesdate header adds SalesDate and appends ", SalesDate: X" to the message
                // through LogExtra. Otherwise LogExtra is set empty, so the template never prints
                // the placeholder literally.
                if (httpContext.Request.Headers.TryGetValue("x-salesdate", out var salesDate)
                    && !string.IsNullOrWhiteSpace(salesDate.ToString()))
                {
                    diagnosticContext.Set("SalesDate", salesDate.ToString());
                    diagnosticContext.Set("LogExtra", $", SalesDate: {salesDate}");
                }
                else
                {
                    diagnosticContext.Set("LogExtra", string.Empty);
                }
            };
        });

        // This is read on every request, and the JSON files reload on change, so setting
        // MaintenanceMode to true takes effect without a restart. It sits after request logging,
        // so 503 replies are still logged, and before routing and authentication, so every path,
        // health checks included, gets the 503.
        app.Use(async (httpContext, next) =>
        {
            // Read maintenance mode from configuration/appsettings.json
            var maintenance = builder.Configuration.GetValue<bool>("MaintenanceMode");

            if (maintenance)
            {
                httpContext.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
                await httpContext.Response.WriteAsync("Service is undergoing maintenance. Please try again later.");
                return;
            }

            await next();
        });

        // Only paths under /health skip HTTPS redirection, so plain-HTTP health probes are
        // answered rather than redirected; /ping is still redirected.
        app.UseWhen(context => !context.Request.Path.StartsWithSegments("/health"), b => b.UseHttpsRedirection());

        app.UseRouting();

        // It runs after UseRouting, so the matched endpoint is already on the context.
        app.UseMiddleware<AuditEnqueueMiddleware>();

        // Static files (the manual under /docs, the SignalR test page) are served before
        // authentication: /docs is among the paths meant to be reachable without credentials.
        app.UseStaticFiles(new StaticFileOptions
        {
            ServeUnknownFileTypes = true,
            DefaultContentType = "Application/json",
            ContentTypeProvider = new Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider
            {
                Mappings =
                {
                    [".json"] = "application/json",
                    [".map"] = "application/json"
                }
            },
        });

        // Authentication runs here so the user is set before authorization and the output cache
        // run.
        app.UseAuthentication();

        app.UseAuthorization();

        // The service is resolved once from the root provider and discarded, which builds it
        // before the first request. With ValidateScopes on, this throws if the service is
        // registered as scoped.
        app.Services.GetRequiredService<Jalsanix.Payments.Service.Interfaces.IAppAuthConfigService>();

        app.UseOutputCache();

        app.UseMiddleware<HttpQueryLogContextMiddleware>();

        app.MapControllers();
        // The default route value makes /openapi/v1.json the v1 document and /openapi/v2.json the
        // v2 one. AllowAnonymous exempts it from the fallback policy.
        app.MapOpenApi("/openapi/{documentName=v1}.json").AllowAnonymous();
        
        app.MapScalarApiReference((options, httpContext) =>
        {
            options.Title = "Sistemas Jalsanix WebAPI Reference";
            options
                .WithOpenApiRoutePattern(openApiDocumentRoute)
                .SortTagsAlphabetically()
                .EnablePersistentAuthentication()
                .ForceDarkMode()
                .EnableDarkMode()
                .AddApiKeyAuthentication("ApiKey", apiKey => { })
                .AddPreferredSecuritySchemes("ApiKey");

            // Base URL from the request host, scheme from configuration or request
            var host = httpContext?.Request.Host.Value;
            var protocol = scheme ?? httpContext?.Request.Scheme ?? "https";
            if (!string.IsNullOrEmpty(host))
            {
                options.WithBaseServerUrl($"{protocol}://{host}{basePath}");
            }
        }).AllowAnonymous();
        
        // Sends a temporary (302) redirect to the Scalar page under the request's PathBase. For
        // example, PathBase /app gives /app/scalar.
        app.MapGet("/", async (HttpContext context) =>
        {
            var pathBase = context.Request.PathBase.HasValue ? context.Request.PathBase.Value : string.Empty;
            context.Response.Redirect($"{pathBase}/scalar", false);

            return;
        }).AllowAnonymous();
        // Only the bare /docs path matches here; files under /docs/ are served by the static file
        // middleware.
        app.MapGet("/docs", async (HttpContext context) =>
        {
            var pathBase = context.Request.PathBase.HasValue ? context.Request.PathBase.Value : string.Empty;
            context.Response.Redirect($"{pathBase}/scalar", false);

            return;
        }).AllowAnonymous();
        // Without AllowAnonymous, this redirect falls under the fallback policy. Unless a static
        // file at that path answers first, an unauthenticated caller gets a challenge rather than
        // the redirect.
        app.MapGet("/swagger/index.html", async (HttpContext context) =>
        {
            var pathBase = context.Request.PathBase.HasValue ? context.Request.PathBase.Value : string.Empty;
            context.Response.Redirect($"{pathBase}/docs/index.html", false);

            return;
        });

        // Map health check endpoints
        app.MapHealthChecks("/health", new HealthCheckOptions()
        {
            ResponseWriter = UIResponseWriter.WriteHealthCheckUIResponse
        }).AllowAnonymous();
        // /ping runs the same registered checks as /health and writes the same response.
        app.MapHealthChecks("/ping", new HealthCheckOptions()
        {
            ResponseWriter = UIResponseWriter.WriteHealthCheckUIResponse
        }).AllowAnonymous();

        if (bool.Parse(args.FirstOrDefault(a => a.StartsWith("--Dashboard="))?.Split('=')[1] ?? "true") == true)
        app.MapHealthChecksUI(options =>
        {
            // With UseRelativeApiPath, the UI page resolves its API calls relative to its own URL.
            options.UIPath = UIPath;
            options.UseRelativeApiPath = true;
        });

        // The hub checks the API key (access_token) itself; its polling responses must not be
        // served from the output cache.
        app.UseWebSockets();
        // With AllowAnonymous, the fallback policy never challenges SignalR's negotiate request.
        app.MapHub<OrdersHub>("/stream/orders").AllowAnonymous().CacheOutput("NoCache");

        // Hangfire dashboard
        app.MapHangfireDashboard("/hangfire", new DashboardOptions
        {
            Authorization = [new DisableJwtAuthorizationFilter()],
            IsReadOnlyFunc = context => false
        }).RequireAuthorization("ElevatedJwtOnly");

        // Not awaited: job setup runs alongside the rest of startup, and app.Run does not wait for
        // it.
        _ = app.ConfigureHangfireJobsAsync();

        // Handle cancellation
        Console.CancelKeyPress += (sender, e) =>
        {
            // Cancelling the event stops the runtime from ending the process at once on Ctrl+C,
            // leaving shutdown to the host.
            e.Cancel = true;
        };

        // Blocks until the host stops; the bootstrap scope is disposed only after that.
        app.Run();
    }

}
