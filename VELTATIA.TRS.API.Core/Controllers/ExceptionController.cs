/*
 * Receives an exception reported by a client in the request body and writes it to the log4net
 * error log, tagged with the caller's remote IP address, then answers 200 with true.
 */
using System;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using log4net;
using log4net.Core;

namespace VELTATIA.TRS.API.Core.Controllers
{
    [Route("api/[controller]")]
    public class ExceptionController : BaseController
    {
        private static ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ExceptionController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
        }

        [HttpPost]
        public async Task<IActionResult> Post([FromBody] VELTATIA.TRS.API.Core.Models.ExceptionModel exception)
        {
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    // log4net ThreadContext properties belong to one thread, so the user property
                    // is set inside the task, on the same thread that writes the entry.
                    log4net.ThreadContext.Properties["user"] = Request.HttpContext.Connection.RemoteIpAddress;
                    Log.Error(new Exception($"Name: {exception.Name}.\r\n Message: {exception.Message}.\r\n Stack: {exception.Stack}"));
                });

                return Ok(true);
            }
            catch
            {
                // Any failure yields a bare 500 with no body and no log entry.
                return StatusCode(500);
            }
        }
    }
}
