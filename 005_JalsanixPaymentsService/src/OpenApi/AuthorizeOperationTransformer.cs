using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi;

namespace Jalsanix.Payments.Service.OpenApi;

/// <summary>
/// Per-operation security: anonymous operations need none; JWT-only policies ("JwtOnly",
/// "ElevatedJwtOnly", "AdminOnly") take Bearer; everything else (the fallback "BothAuth")
/// takes Bearer or ApiKey.
/// </summary>
public sealed class AuthorizeOperationTransformer : IOpenApiOperationTransformer
{
    private static readonly string[] JwtOnlyPolicies = ["JwtOnly", "ElevatedJwtOnly", "AdminOnly"];

    public Task TransformAsync(OpenApiOperation operation, OpenApiOperationTransformerContext context, CancellationToken cancellationToken)
    {
        var metadata = context.Description.ActionDescriptor.EndpointMetadata;
        // The action's own attributes come last, so an [AllowAnonymous] on it wins.
        if (metadata.OfType<IAllowAnonymous>().Any())
            return Task.CompletedTask;

        var policies = metadata.OfType<IAuthorizeData>().Select(a => a.Policy).Where(p => p != null).ToList();
        var jwtOnly = policies.Count > 0 && policies.All(p => JwtOnlyPolicies.Contains(p));

        operation.Security ??= [];
        operation.Security.Add(new OpenApiSecurityRequirement
        {
            [new OpenApiSecuritySchemeReference("Bearer", context.Document)] = []
        });
        if (!jwtOnly)
        {
            operation.Security.Add(new OpenApiSecurityRequirement
            {
                [new OpenApiSecuritySchemeReference("ApiKey", context.Document)] = []
            });
        }
        return Task.CompletedTask;
    }
}
