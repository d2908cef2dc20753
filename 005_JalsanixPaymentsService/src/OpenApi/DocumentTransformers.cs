/*
 * Document-level OpenAPI transformers. They set the info block, sort the tags, declare the two
 * security schemes, add 401/403 responses, describe the Idempotency-Key header and set the public
 * server address. Each one creates any container it needs when it is null and otherwise edits the
 * document in place. AuthResponsesDocumentTransformer only acts on operations whose Security list
 * is filled, and AuthorizeOperationTransformer is what fills that list.
 */
using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi;

namespace Jalsanix.Payments.Service.OpenApi;

/// <summary>
/// Title, version and description of the document.
/// </summary>
public sealed class OpenApiMetadataTransformer : IOpenApiDocumentTransformer
{
    public Task TransformAsync(OpenApiDocument document, OpenApiDocumentTransformerContext context, CancellationToken cancellationToken)
    {
        // Created when absent so the assignments below cannot hit null.
        document.Info ??= new OpenApiInfo();
        document.Info.Title = "Jalsanix Payments API";
        // The document name, e.g. "v1", becomes its version.
        document.Info.Version = context.DocumentName;
        document.Info.Description = "Pagos Evo y Clip, autenticación y mantenimiento del servicio de pagos Jalsanix. " +
                                    "Autenticación: JWT (Authorization: Bearer) o API key (X-Api-Key).";
        return Task.CompletedTask;
    }
}

/// <summary>
/// Tags in name order, so the numbered tags ("0 - Intro", "1 - Manual") come first.
/// </summary>
public sealed class OrderTagsDocumentTransformer : IOpenApiDocumentTransformer
{
    public Task TransformAsync(OpenApiDocument document, OpenApiDocumentTransformerContext context, CancellationToken cancellationToken)
    {
        // Ordinal order puts digits before uppercase before lowercase: "0 - Intro" < "1 - Manual"
        // < "Auth".
        var comparer = Comparer<OpenApiTag>.Create((a, b) => string.CompareOrdinal(a.Name, b.Name));
        // Tags only named by operations are added too, so every tag takes part in the order.
        var names = new HashSet<string>(document.Tags?.Select(t => t.Name) ?? []);
        // The comparer also treats two tags with the same name as equal, so declared tags are
        // never duplicated.
        var tags = new SortedSet<OpenApiTag>(document.Tags ?? new HashSet<OpenApiTag>(), comparer);
        // Null paths, operation maps or tag sets count as empty.
        foreach (var operation in document.Paths?.Values.SelectMany(p => p.Operations?.Values ?? Enumerable.Empty<OpenApiOperation>()) ?? [])
            foreach (var tag in operation.Tags ?? new HashSet<OpenApiTagReference>())
                if (tag.Name != null && names.Add(tag.Name))
                    tags.Add(new OpenApiTag { Name = tag.Name });
        document.Tags = tags;
        return Task.CompletedTask;
    }
}

/// <summary>
/// The two ways to authenticate: "Bearer" (JWT in the Authorization header) and "ApiKey"
/// (X-Api-Key header).
/// </summary>
public sealed class SecurityDocumentTransformer : IOpenApiDocumentTransformer
{
    public Task TransformAsync(OpenApiDocument document, OpenApiDocumentTransformerContext context, CancellationToken cancellationToken)
    {
        document.Components ??= new OpenApiComponents();
        document.Components.SecuritySchemes ??= new Dictionary<string, IOpenApiSecurityScheme>();
        // Assigning by key replaces any scheme already registered under "Bearer".
        document.Components.SecuritySchemes["Bearer"] = new OpenApiSecurityScheme
        {
            Type = SecuritySchemeType.Http,
            Scheme = "bearer",
            BearerFormat = "JWT",
            Description = "Access token from POST /api/v1/auth/login."
        };
        // "X-Api-Key" is the same header ApiKeyIpWhitelistMiddleware treats as an API-key request.
        document.Components.SecuritySchemes["ApiKey"] = new OpenApiSecurityScheme
        {
            Type = SecuritySchemeType.ApiKey,
            Name = "X-Api-Key",
            In = ParameterLocation.Header,
            Description = "Service API key (Authentication:ApiKey)."
        };
        return Task.CompletedTask;
    }
}

/// <summary>
/// 401 and 403 responses on every operation that needs credentials.
/// </summary>
public sealed class AuthResponsesDocumentTransformer : IOpenApiDocumentTransformer
{
    public Task TransformAsync(OpenApiDocument document, OpenApiDocumentTransformerContext context, CancellationToken cancellationToken)
    {
        foreach (var operation in document.Paths?.Values.SelectMany(p => p.Operations?.Values ?? Enumerable.Empty<OpenApiOperation>()) ?? [])
        {
            // Anonymous operations have no security entry, so they get no 401/403.
            if (operation.Security == null || operation.Security.Count == 0)
                continue;
            operation.Responses ??= new OpenApiResponses();
            // TryAdd keeps any 401 or 403 that an operation already declares.
            operation.Responses.TryAdd("401", new OpenApiResponse { Description = "Unauthorized" });
            operation.Responses.TryAdd("403", new OpenApiResponse { Description = "Forbidden" });
        }
        return Task.CompletedTask;
    }
}

/// <summary>
/// Describes the Idempotency-Key header of the payment creation calls (Clip and Evo).
/// </summary>
public sealed class ClipPaymentsDocumentTransformer : IOpenApiDocumentTransformer
{
    public Task TransformAsync(OpenApiDocument document, OpenApiDocumentTransformerContext context, CancellationToken cancellationToken)
    {
        foreach (var (path, item) in document.Paths ?? new OpenApiPaths())
        {
            // Matches any path ending in "/payments", case-insensitively, whatever its prefix.
            if (!path.EndsWith("/payments", StringComparison.OrdinalIgnoreCase) || item.Operations == null)
                continue;
            if (!item.Operations.TryGetValue(HttpMethod.Post, out var operation))
                continue;
            // Only a parameter already declared is described; the header is never added here.
            foreach (var parameter in operation.Parameters?.OfType<OpenApiParameter>() ?? [])
            {
                if (string.Equals(parameter.Name, "Idempotency-Key", StringComparison.OrdinalIgnoreCase))
                    parameter.Description = "Unique key per payment; repeating it returns the same payment instead of charging again.";
            }
        }
        return Task.CompletedTask;
    }
}

/// <summary>
/// The server list: the public address behind the reverse proxy (ReverseProxy:ApiScheme and
/// ReverseProxy:ApiBasePath, request host), when a request is at hand.
/// </summary>
public sealed class ServerDocumentTransformer : IOpenApiDocumentTransformer
{
    private readonly Services.MyAppProxyService _proxy;
    private readonly IHttpContextAccessor _httpContextAccessor;

    public ServerDocumentTransformer(Services.MyAppProxyService proxy, IHttpContextAccessor httpContextAccessor)
    {
        _proxy = proxy;
        _httpContextAccessor = httpContextAccessor;
    }

    public Task TransformAsync(OpenApiDocument document, OpenApiDocumentTransformerContext context, CancellationToken cancellationToken)
    {
        // With no current request (e.g. a document built outside HTTP), Servers is left as it was.
        var request = _httpContextAccessor.HttpContext?.Request;
        if (request != null)
            document.Servers = [new OpenApiServer { Url = _proxy.GetPublicBaseUrl(request) }];
        return Task.CompletedTask;
    }
}
