/*
 * Serves admin HTTP endpoints under api/admin/SubmissionStatus that read the status management
 * list and save edits to it. On each request, a SubmissionStatus is resolved from the plugin's
 * Unity container through a stored factory delegate. The request's work is handed to that object,
 * and its result is returned as 200 OK. Any exception is logged and turned into a bare 500 with no
 * body.
 */
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers
{
    [Route("api/admin/[controller]")]
    public class SubmissionStatusController : AdminBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// The business object is held as a factory so it is resolved at call time. Dispose sets
        /// this to null, so invoking an action afterwards would throw NullReferenceException.
        /// </summary>
        private Func<SubmissionStatus> _statusManagementFunc;

        public SubmissionStatusController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _statusManagementFunc = () => PluginPackage.PluginContainer.Resolve<SubmissionStatus>();
        }

        /// <summary>
        /// Method to obtain the status value list for their handling.
        /// </summary>
        [HttpGet("GetStatusManagementList")]
        public async Task<IActionResult> GetStatusManagementList()
        {
            try
            {
                // Resolution happens inside the try, so a container failure is also logged and
                // reported as 500.
                List<StatusManagementModel> result = await _statusManagementFunc().GetStatusManagementList();
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"GetStatusManagementList throw error: ", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Method to save edited status management data
        /// </summary>
        /// <param name="statusManagements"></param>
        /// <returns></returns>
        [HttpPost("SaveStatusManagement")]
        public async Task<IActionResult> SaveStatusManagement([FromBody] StatusManagementModel[] statusManagements)
        {
            try
            {
                // Save runs synchronously, and Task.FromResult only wraps its already computed
                // value, so this await completes without yielding.
                var result = await Task.FromResult(_statusManagementFunc().Save(statusManagements));
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("SaveStatusManagement throw error: ", ex);
                return StatusCode(500);
            }
        }

        public override void Dispose()
        {
            _statusManagementFunc = null;
            base.Dispose();
        }

    }
}
