/*
 * Authorization result handler that turns a forbidden result into a bare 404 when one of the
 * failed requirements is a Show404Requirement. Every other outcome goes to the framework's default
 * handler.
 */
using Microsoft.AspNetCore.Authorization.Policy;
using Microsoft.AspNetCore.Authorization;

namespace Jalsanix.Payments.Service.Handlers;

public class SampleAuthorizationMiddlewareResultHandler : IAuthorizationMiddlewareResultHandler
{
    private readonly AuthorizationMiddlewareResultHandler defaultHandler = new();

    public async Task HandleAsync(
        RequestDelegate next,
        HttpContext context,
        AuthorizationPolicy policy,
        PolicyAuthorizationResult authorizeResult)
    {
        // The 404 path returns without calling next or the default handler, so no challenge or
        // forbid response is written.
        if (authorizeResult.Forbidden && authorizeResult.AuthorizationFailure!.FailedRequirements.OfType<Show404Requirement>().Any())
        {
            context.Response.StatusCode = StatusCodes.Status404NotFound;
            return;
        }

        await defaultHandler.HandleAsync(next, context, policy, authorizeResult);
    }
}
