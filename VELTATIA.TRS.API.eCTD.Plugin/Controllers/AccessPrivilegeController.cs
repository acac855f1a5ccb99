/*
 * Exposes eCTD privilege checks over HTTP. Each action resolves an ICommand registered under a
 * functionality name in the plugin's Unity container, initializes it with string arguments and
 * asks whether it is visible or privileged. Any failure yields false rather than an error. The
 * batch action collects answers into a dictionary keyed by functionality. The last action loads an
 * application and tests requested bit masks against one submission's privilege flag. A command
 * must be initialized before IsVisible or HasPrivilege is called on it.
 */
using VELTATIA.TRS.API.Core.Attributes;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Application = VELTATIA.TRS.API.eCTD.Plugin.Business.Application;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    /// <summary>
    /// API controller for user privileges check in eCTD module
    /// </summary>
    [Route("api/ectd/[controller]")]
    public class AccessPrivilegeController(IHttpContextAccessor httpContextAccessor) : EctdBaseController(httpContextAccessor)
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Func<ApplicationExplorer> _applicationExplorerService = () => PluginPackage.PluginContainer.Resolve<ApplicationExplorer>();

        /// <summary>
        /// The application service is resolved from the plugin container on every call, so
        /// assigning another delegate changes where GetApplication is served from.
        /// </summary>
        public Func<Application> _applicationService = () => PluginPackage.PluginContainer.Resolve<Application>();

        /// <summary>
        /// Check if specific privilege option is valid for current user or not 
        /// </summary>
        /// <param name="functionality">Functionality name corresponding to privilege option to execute</param>
        /// <returns>True if user has specific privilege to execute the commands otherwise return false</returns>
        [HttpGet, Route("isVisible/{functionality}/{applicationId}/{submissionId}/{folderKey}"), TrsResponseCache()]
        public async Task<IActionResult> Get(string functionality, string applicationId, string submissionId,
            string folderKey)
        {
            var result = false;
            try
            {
                // The functionality route segment is the registration name. An unknown name makes
                // Resolve throw, and the catch turns that into a logged error and a false result.
                var command = PluginPackage.PluginContainer.Resolve<ICommand>(functionality);
                // Arguments are passed in a fixed order: application id, submission id, folder
                // key.
                command.Initialize([applicationId, submissionId, folderKey]);
                result = await command.IsVisible();
                command.Dispose();
            }
            catch (Exception ex)
            {
                Log.Error($"Command [{functionality}] is not found!", ex);
            }

            // This always returns 200 OK, so a denied privilege and a failed command look the same
            // to the caller.
            return Ok(result);
        }

        /// <summary>
        /// Check if specific privilege option is valid for current user or not 
        /// </summary>
        /// <param name="functionality">Functionality name corresponding to privilege option to execute</param>
        /// <param name="parameters">Parameters for current privilege option execution</param>
        /// <returns>True if user has specific privilege to execute the commands otherwise return false</returns>
        [HttpPost, Route("{functionality}")]
        public async Task<IActionResult> Post(string functionality, [FromBody] string[] parameters)
        {
            var result = false;
            try
            {
                var command = PluginPackage.PluginContainer.Resolve<ICommand>(functionality);
                // The body array is passed on unchanged, so its length and order must match what
                // the resolved command expects.
                command.Initialize(parameters);
                result = await command.HasPrivilege();
                command.Dispose();
            }
            catch (Exception ex)
            {
                Log.Error($"Command [{functionality}] is not found!", ex);
            }

            return Ok(result);
        }

        [HttpPost, Route("hasAuthorized")]
        public async Task<IActionResult> Post([FromBody] PrivilegeModel[] privileges,
            CancellationToken token)
        {
            // A request that is already cancelled gets 204 before any command is resolved.
            if (token.IsCancellationRequested)
            {
                return NoContent();
            }

            var result = new Dictionary<string, bool>();
            foreach (var privilege in privileges)
            {
                if (token.IsCancellationRequested)
                {
                    // Cancellation during the loop discards the answers gathered so far and also
                    // returns 204.
                    return NoContent();
                }
                try
                {
                    var command = PluginPackage.PluginContainer.Resolve<ICommand>(privilege.Functionality);
                    // A null Parameters array becomes an empty one.
                    command.Initialize(privilege.Parameters ?? []);
                    var authorized = await command.HasPrivilege();
                    // Add throws on a repeated Functionality, and the catch logs it, so the first
                    // answer stays. Entries whose command failed are left out of the dictionary
                    // instead of being set to false.
                    result.Add(privilege.Functionality, authorized);
                }
                catch (Exception ex)
                {
                    Log.Error($"Command [{privilege.Functionality}] is not found!", ex);
                }
            }

            return Ok(result);
        }

        [HttpPost, Route("{appId}/{subId}/privileges")]
        public async Task<IEnumerable<int>> Get(long appId, long subId, [FromBody] long[] privs)
        {
            var result = new List<int>();
            // Non-positive ids return an empty list, and so does an application that cannot be
            // loaded.
            if (appId <= 0 || subId <= 0)
            {
                return result;
            }

            var openedApp = await _applicationService().GetApplication(appId, true, null, false, false, false);
            return await Task.Run(() => 
            {
                try
                {
                    if (openedApp != null)
                    {
                        // The submission is found by ID among the loaded application's
                        // submissions. If it or its Privileges is absent, the flag is null and
                        // every comparison below yields 0.
                        var subPrivilegeFlag = openedApp.Submissions.Cast<ISubmission>().FirstOrDefault(sub => sub.ID == subId)?.Privileges?.GetPrivilegeFlag(typeof(VELTATIA.TRS.Common.Data.Interface.Enums.AccessPrivileges));
                        foreach (var i in privs)
                        {                            
                            // A mask counts as granted only when all of its bits are set. With
                            // flag 6 (110), mask 4 gives 6&4=4, so 1; mask 5 gives 6&5=4≠5, so 0.
                            // The output keeps the order of privs.
                            result.Add((subPrivilegeFlag & i) == i ? 1 : 0);
                        }
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    // On failure the partly filled list is returned, so it may be shorter than
                    // privs.
                    Log.Error(nameof(Get), ex);
                    return result;
                }
            });
        }
    }
}
