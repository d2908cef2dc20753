using Microsoft.AspNetCore.OutputCaching;
using Microsoft.Extensions.Primitives;

namespace Jalsanix.Payments.Service.Classes;

/// <summary>
/// Output cache policy that caches only GET/HEAD requests carrying an x-api-key header. Each key
/// gets its own cache partition, so one caller is never served another caller's cached response.
/// </summary>
public class OutputCacheWithAuthPolicy : IOutputCachePolicy
{
    /// <summary>
    /// A singleton with a private constructor. The policy keeps no per-request state, so one
    /// instance serves every request.
    /// </summary>
    public static readonly OutputCacheWithAuthPolicy Instance = new();

    private OutputCacheWithAuthPolicy()
    {
    }

    public ValueTask CacheRequestAsync(OutputCacheContext context, CancellationToken cancellationToken)
    {
        var httpContext = context.HttpContext;
        var request = httpContext.Request;

        // Health checks nunca se cachean
        if (request.Path.StartsWithSegments("/health", StringComparison.OrdinalIgnoreCase))
        {
            // All four flags are cleared explicitly, so health responses are never read from or
            // written to the cache, whatever other policies set.
            context.EnableOutputCaching = false;
            context.AllowCacheLookup = false;
            context.AllowCacheStorage = false;
            context.AllowLocking = false;
            return ValueTask.CompletedTask;
        }

        // Solo GET/HEAD
        if (!HttpMethods.IsGet(request.Method) &&
            !HttpMethods.IsHead(request.Method))
        {
            // The early returns that follow leave the context flags at their defaults. They do not
            // turn caching on.
            return ValueTask.CompletedTask;
        }

        // Cache-Control: no-cache
        if (request.Headers.TryGetValue("Cache-Control", out StringValues cacheControl) &&
            cacheControl.ToString().Contains("no-cache", StringComparison.OrdinalIgnoreCase))
        {
            // The check is a substring match on the whole header, so "no-cache" anywhere in it,
            // even among other directives, bypasses the cache.
            return ValueTask.CompletedTask;
        }

        // Solo cacheamos si vienen con X-Api-Key
        if (!httpContext.Request.Headers.TryGetValue("x-api-key", out var apiKeyValue))
        {
            // Without a key there is no partition to put the response in, so the request goes
            // uncached.
            return ValueTask.CompletedTask;
        }

        context.EnableOutputCaching = true;
        context.AllowCacheLookup = true;
        context.AllowCacheStorage = true;
        // Locking lets concurrent identical requests wait for a single response to be produced
        // instead of all running the action.
        context.AllowLocking = true;

        // Aquí metemos el ApiKey en VaryByValues
        context.CacheVaryByRules.VaryByValues["ApiKey"] = apiKeyValue.ToString();

        // Para que *todos* los query params entren en la key:
        context.CacheVaryByRules.QueryKeys = "*";

        // (No usamos VaryByHeader por ApiKey, porque eso se maneja por VaryByValues)

        return ValueTask.CompletedTask;
    }


    /// <summary>
    /// No extra handling is needed when serving from the cache. Storage is limited to 200 responses
    /// in ServeResponseAsync; the other decisions are made in CacheRequestAsync.
    /// </summary>
    public ValueTask ServeFromCacheAsync(OutputCacheContext context, CancellationToken cancellationToken)
        => ValueTask.CompletedTask;

    public ValueTask ServeResponseAsync(OutputCacheContext context, CancellationToken cancellationToken)
    {
        if (context.HttpContext.Response.StatusCode != StatusCodes.Status200OK)
        {
            context.AllowCacheStorage = false;
        }

        return ValueTask.CompletedTask;
    }
}
