/*
 * Policy requirement and handler that grant access when the first role claim from a given issuer
 * lists the required scope among its space-separated values.
 */
using Microsoft.AspNetCore.Authorization;
using System.Security.Claims;

namespace Jalsanix.Payments.Service.Handlers;

public class ScopeRequirement : IAuthorizationRequirement
{
    public string Issuer { get; }
    public string Scope { get; }

    public ScopeRequirement(string issuer, string scope)
    {
        // Both values are mandatory; a null issuer or scope throws during construction.
        Issuer = issuer ?? throw new ArgumentNullException(nameof(issuer));
        Scope = scope ?? throw new ArgumentNullException(nameof(scope));
    }
}

public class RequireScopeHandler : AuthorizationHandler<ScopeRequirement>
{
    protected override Task HandleRequirementAsync(
        AuthorizationHandlerContext context,
        ScopeRequirement requirement)
    {
        // Only the first role claim from the matching issuer is examined. A missing or blank claim
        // leaves the requirement unmet.
        var roleClaimsWithHttpIssuer = context.User.FindFirst(c => c.Type == ClaimTypes.Role && c.Issuer == requirement.Issuer);
        if (roleClaimsWithHttpIssuer == null || string.IsNullOrWhiteSpace(roleClaimsWithHttpIssuer.Value))
        {
            return Task.CompletedTask;
        }

        // Example: the value "read write" with Scope "write" splits into "read" and "write" and
        // succeeds. The match is exact, so "Write" fails.
        var hasRole = roleClaimsWithHttpIssuer.Value.Split(' ').Any(s => s == requirement.Scope);
        if (hasRole)
        {
            context.Succeed(requirement);
        }


        return Task.CompletedTask;
    }
}
