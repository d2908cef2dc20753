/*
 * MVC action filter that calls the injected context service's SetContext before each action runs,
 * so the action body sees that context; nothing happens afterwards.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Jalsanix.Payments.Abstractions.Interfaces;

namespace Jalsanix.Payments.Service.Filters;

public class SetContextFilter : IActionFilter
{
    private readonly IContextService _contextService;

    public SetContextFilter(IContextService contextService)
    {
        _contextService = contextService;
    }
    public void OnActionExecuting(ActionExecutingContext context)
    {
        _contextService.SetContext();
    }

    public void OnActionExecuted(ActionExecutedContext context)
    {
    }
}
