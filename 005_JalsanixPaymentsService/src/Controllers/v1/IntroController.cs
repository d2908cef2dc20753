/*
 * Gives a fixed URL under the versioned API that redirects the caller to the static SignalR test
 * page.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Jalsanix.Payments.Service.Controllers.v1;

[ApiController]
[Route("api/v1/intro")]
public class IntroController : ControllerBase
{
    [HttpGet]
    [Tags("0 - Intro")]
    public IActionResult GetSignalRDoc()
    {
        return Redirect("/test-signalr.html");
    }

}
