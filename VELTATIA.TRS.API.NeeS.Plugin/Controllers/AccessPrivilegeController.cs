/*
 * Checks privileges by resolving a named ICommand from the plugin's Unity container, initializing
 * it with string parameters and awaiting HasPrivilege. The single-check endpoint returns a bare
 * boolean, which is false whenever resolution or the check throws. The batch endpoint returns a
 * map from functionality name to result and leaves out entries that failed. Neither endpoint
 * returns an error status: failures are only logged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using log4net;
using System.Reflection;
using Unity;
using VELTATIA.TRS.API.NeeS.Plugin.Models;
using VELTATIA.TRS.API.NeeS.Plugin.Business;
using VELTATIA.TRS.API.NeeS.Plugin.Business.Commands;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.API.NeeS.Plugin.Exceptions;

namespace VELTATIA.TRS.API.NeeS.Plugin.Controllers
{
    [Route("api/nees/[controller]")]
    public class AccessPrivilegeController : NeeSBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public AccessPrivilegeController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor) { }

        [HttpPost]
        [Route("hasPrivilege/{functionality}")]
        public async Task<IActionResult> Post(string functionality, [FromBody]string[] parameters)
        {
            var result = false;
            try
            {
                // The functionality route value is the container registration name, so an
                // unregistered name throws here and the response stays false.
                var command = PluginPackage.PluginContainer.Resolve<ICommand>(functionality);
                command.Initialize(parameters);
                var has = await command.HasPrivilege();
                command.Dispose();

                result =  has;
            }
            catch (Exception e)
            {
                Log.Error($"Command [{functionality}] is not found!", e);
            }

            return Ok(result);
        }

        [HttpPost]
        [Route("hasAuthorized")]
        public async Task<IActionResult> Post([FromBody]PrivilegeModel[] privileges, CancellationToken token)
        {
            // Cancellation is checked before the loop and before each item, and it returns 204
            // without any partial results.
            if (token.IsCancellationRequested)
            {
                return NoContent();
            }

            var result = new Dictionary<string, bool>();
            foreach (var privilege in privileges)
            {
                if (token.IsCancellationRequested)
                {
                    return NoContent();
                }

                try
                {
                    var command = PluginPackage.PluginContainer.Resolve<ICommand>(privilege.Functionality);
                    // A null Parameters array is replaced by an empty one, so commands always
                    // receive a non-null array.
                    command.Initialize(privilege.Parameters ?? new string[0]);
                    var has = await command.HasPrivilege();
                    // Add throws on a repeated Functionality, and that exception is caught and
                    // logged like a missing command. For a batch with "X" twice, the first result
                    // is kept.
                    result.Add(privilege.Functionality, has);
                }
                catch (Exception e)
                {
                    Log.Error($"Command [{privilege.Functionality}] is not found!", e);
                }
            }

            return Ok(result);
        }
    }
}
