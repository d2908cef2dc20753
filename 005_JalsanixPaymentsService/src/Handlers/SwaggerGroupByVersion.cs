/*
 * Controller convention that sets each controller's API explorer group to the lowercased last
 * segment of its namespace; for example, Project.Controllers.V1 becomes "v1".
 */
using Microsoft.AspNetCore.Mvc.ApplicationModels;

namespace Jalsanix.Payments.Service.Handlers;

public class SwaggerGroupByVersion : IControllerModelConvention
{
    public void Apply(ControllerModel controller)
    {
        var controllerNamespace = controller.ControllerType.Namespace; // EG: Project.Controllers.V1

        var apiVersion = controllerNamespace!.Split('.').Last().ToLower();
        controller.ApiExplorer.GroupName = apiVersion;
    }
}
