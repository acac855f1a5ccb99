/*
 * Answers GET api/Unauthorized with a fixed plain-text message saying access is not authorized.
 */
using Microsoft.AspNetCore.Mvc;

namespace VELTATIA.TRS.API.Core.Controllers
{
    [Route("api/[controller]")]
    public class UnauthorizedController : Controller
    {
        [HttpGet]
        public string Get()
        {
            return "You are unauthorized to access resources!";
        }
    }
}
