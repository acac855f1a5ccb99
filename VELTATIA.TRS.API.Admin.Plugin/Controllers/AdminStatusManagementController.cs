/*
 * Serves one admin GET endpoint at api/admin/AdminStatusManagement/GetPrivileges. On each call it
 * resolves a StatusManagement from the plugin container and returns its privileges as 200. It
 * returns 400 when resolution gives null, and logs and returns 500 on an exception.
 */
using VELTATIA.TRS.API.Admin.Plugin.Business;
using Microsoft.AspNetCore.Http;
using log4net;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers
{
    [Route("api/admin/[controller]")]
    public class AdminStatusManagementController : AdminBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private Func<StatusManagement> _statusManagementFunc;

        public AdminStatusManagementController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _statusManagementFunc = () => { return PluginPackage.PluginContainer.Resolve<StatusManagement>(); };
        }

        [HttpGet]
        [Route("GetPrivileges")]
        public async Task<IActionResult> GetPrivileges()
        {
            StatusManagement statusManagement = _statusManagementFunc();
            try
            {
                if (statusManagement == null)
                {
                    var retrievalErrorMsg = AdminLocalizer["AdminPlugin.StatusManagementNotFound"].Value; 
                    return BadRequest(retrievalErrorMsg);
                }

                var result = await statusManagement.GetPrivileges();
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"GetPrivileges throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Clears the factory before base disposal, so a later action on this instance would hit a
        /// null delegate instead of resolving again.
        /// </summary>
        public override void Dispose()
        {
            _statusManagementFunc = null;
            base.Dispose();
        }
    }
}
