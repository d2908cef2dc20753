using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Jalsanix.Payments.Service.Controllers.v1;

[ApiController]
[Route("api/v1/manual")]
public class ManualController : ControllerBase
{
    /// <summary>
    /// Redirects to the JALSANIX Payment Platform manual.
    /// </summary>
    [HttpGet]
    [Tags("1 - Manual")]
    public IActionResult GetManual()
    {
        // The "~/" prefix resolves against the app's path base.
        return Redirect("~/docs/index.html");
    }
}
