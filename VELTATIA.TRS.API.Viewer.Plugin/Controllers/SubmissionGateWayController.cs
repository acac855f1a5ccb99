/*
 * Serves the submission gateway administration screens: reading and saving gateway settings, and
 * listing, saving and removing FDA ESG center entries. Each action first resolves a named ICommand
 * from the plugin's Unity container and asks HasPrivilege, answering 401 when access is denied. It
 * then runs the synchronous SubmissionGateWayBusiness call on the thread pool via Task.Run and
 * returns its result with 200. No action catches exceptions, so failures propagate to the ASP.NET
 * Core pipeline.
 */
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Commands;
using VELTATIA.TRS.Viewer.Administration.Entity;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{
    [Route("api/viewer/[controller]")]
    [ApiController]
    public class SubmissionGateWayController : ViewerBaseController
    {
        /// <summary>
        /// Set only by the constructor and used by every action.
        /// </summary>
        SubmissionGateWayBusiness _submissionGateway;
        public SubmissionGateWayController(IHttpContextAccessor httpContextAccessor, SubmissionGateWayBusiness submissionGateWay) : base(httpContextAccessor)
        {
            this._submissionGateway = submissionGateWay;
        }

        [HttpGet("get-submission-gateway-settings")]
        public async Task<IActionResult> GetSubmissionGatewaySettings()
        {
            // The command is looked up by its registration name on every request, so the privilege
            // decision is made by whichever implementation is registered under that name.
            var canAccessService = await PluginPackage.PluginContainer.Resolve<ICommand>("SecuritySettingsCommandService").HasPrivilege();
            if (!canAccessService)
            {
                return StatusCode(401);
            }
            // Task.Run moves the blocking business call off the request thread, and its return
            // value becomes the awaited response.
            var response = await System.Threading.Tasks.Task.Run(() =>
            {
                return _submissionGateway.GetAdminSubmissionGateway();
            });
            return Ok(response);
        }

        [HttpPost("save-submission-gateway-settings")]
        public async Task<IActionResult> SaveSubmissionGatewaySettings(AdminSubmissionGatewayModel settings)
        {
            var canAccessService = await PluginPackage.PluginContainer.Resolve<ICommand>("SecuritySettingsCommandService").HasPrivilege();
            if (!canAccessService)
            {
                return StatusCode(401);
            }
            var response = await System.Threading.Tasks.Task.Run(() =>
            {
                return _submissionGateway.SaveSubmissionGatewaySettings(settings);
            });
            return Ok(response);
        }

        [HttpGet("get-fda-esg-centers")]
        public async Task<IActionResult> GetFdaEsgCenters([FromQuery] string privilegeType = "SecuritySettingsCommandService")
        {
            var canAccessService = await PluginPackage.PluginContainer.Resolve<ICommand>(privilegeType).HasPrivilege();
            if (!canAccessService)
            {
                return StatusCode(401);
            }
            var response = await System.Threading.Tasks.Task.Run(() =>
            {
                return _submissionGateway.GetFdaEsgCenters();
            });
            return Ok(response);
        }

        [HttpPost("save-fda-esg-center")]
        public async Task<IActionResult> SaveFdaEsgCenter([FromBody] FdaEsgCenterModel model)
        {
            var canAccessService = await PluginPackage.PluginContainer.Resolve<ICommand>("SecuritySettingsCommandService").HasPrivilege();
            if (!canAccessService)
            {
                return StatusCode(401);
            }
            var response = await System.Threading.Tasks.Task.Run(() =>
            {
                return _submissionGateway.SaveFdaEsgCentersConfig(model);
            });
            return Ok(response);
        }

        [HttpPost("remove-fda-esg-center")]
        public async Task<IActionResult> RemoveFdaEsgCenter([FromBody] FdaEsgCenterModel model)
        {
            var canAccessService = await PluginPackage.PluginContainer.Resolve<ICommand>("SecuritySettingsCommandService").HasPrivilege();
            if (!canAccessService)
            {
                return StatusCode(401);
            }
            var response = await System.Threading.Tasks.Task.Run(() =>
            {
                return _submissionGateway.RemoveFdaEsgCenter(model);
            });
            return Ok(response);
        }
    }
}
