/*
 * Answers privilege checks for the viewer UI. The GET reports true for any feature. The POST maps
 * each posted functionality name to the answer of the command registered under that name in the
 * viewer plugin container.
 */
using VELTATIA.TRS.API.Core.Attributes;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Commands;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{
    [Route("api/viewer/[controller]")]
    public class AdminPrivilegeController : ViewerBaseController
    {

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public AdminPrivilegeController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
        }

        [HttpGet("{feature}")]
        [TrsResponseCacheAttribute(int.MaxValue)]
        public IActionResult Get(string feature)
        {
            try
            {                
                var result = true;
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to check license of current feature " + feature, ex);
                return Forbid();
            }
        }

        [HttpPost]
        [Route("authorized-list")]
        public async Task<IActionResult> Post([FromBody] string[] functionality, System.Threading.CancellationToken token)
        {
            // A request that is already cancelled returns 204 before any command is resolved.
            if (token.IsCancellationRequested)
            {
                return NoContent();
            }

            var result = new Dictionary<string, bool>();
            foreach(var func in functionality)
            {
                // Cancellation between items also returns 204, which drops the answers gathered so
                // far.
                if (token.IsCancellationRequested)
                {
                    return NoContent();
                }

                try
                {
                    // Each posted name is the registration name of an ICommand in the plugin's
                    // container.
                    var command = PluginPackage.PluginContainer.Resolve<ICommand>(func);

                    var hasPermission = await command.HasPrivilege();
                    // If a name is posted twice, this Add throws on the second one; the catch logs
                    // it and the first answer stays.
                    result.Add(func, hasPermission);
                }
                catch (Exception ex)
                {
                    // Names that fail to resolve, or whose check throws, are logged and left out,
                    // so the caller can get back fewer keys than it sent.
                    Log.Error("Command [" + func + "] is not found!", ex);
                }
            }

            return Ok(result);
        }
    }
}
