/*
 * Exposes admin HTTP endpoints that list health monitor entries, rename an entry's alias and
 * delete an entry. Each action first asks the command service registered under the
 * HealthMonitorManagementCommandService name whether the caller holds the privilege. The business
 * object is created lazily from an injected factory and reused for the controller's lifetime. A
 * false result from the business layer becomes a 400, and any exception is logged and answered
 * with a plain 500.
 */
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Admin.Plugin.Business.Commands;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.API.Core.Models;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;
using Unity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers
{
    [Route($"api/admin/[controller]")]
    public class HealthMonitorController : AdminBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType!);

        /// <summary>
        /// Cached business instance; it stays null until the HealthMonitorBusiness property is
        /// first read.
        /// </summary>
        private HealthMonitorBusiness? _hmBusiness;

        /// <summary>
        /// Set by Unity property injection. If it is never set, HealthMonitorBusiness returns null,
        /// the business call throws, and the action answers 500 through its catch block.
        /// </summary>
        [Dependency]
        public Func<HealthMonitorBusiness> GetHealthMonitorBusiness { get; set; }

        protected HealthMonitorBusiness HealthMonitorBusiness
        {
            get
            {
                // The factory runs at most once per controller instance, and later reads reuse the
                // cached object.
                if (_hmBusiness == null && GetHealthMonitorBusiness != null)
                {
                    _hmBusiness = GetHealthMonitorBusiness();
                }
                return _hmBusiness;
            }
        }

        public HealthMonitorController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
        }
        
        [HttpGet]
        public async Task<ActionResult<IList<HealthMonitorModel>>> GetAll()
        {
            try
            {
                // The privilege check runs before any business call, so a caller without the
                // privilege gets 401 and no data is read.
                if (!await HasPrivilegeAsync())
                {
                    return Unauthorized();
                }

                var result = HealthMonitorBusiness.GetAll();
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("Error getting all HealthMonitor instances", ex);
                return StatusCode(500, "Internal server error");
            }
        }

        [HttpPut("{id}/alias")]
        public async Task<IActionResult> UpdateAlias(long id, [FromBody] HealthMonitorUpdate update)
        {
            try
            {
                if (!await HasPrivilegeAsync())
                {
                    return Unauthorized();
                }

                // The business layer reports success as a bool: true gives 200 and false gives
                // 400. A request without a body leaves update null, so reading Alias throws and
                // the catch returns 500.
                if (HealthMonitorBusiness.UpdateAlias(id, update.Alias))
                {
                    return Ok(new { message = "Alias updated successfully" });
                }

                return BadRequest(new { message = "Failed to update alias" });
            }
            catch (Exception ex)
            {
                Log.Error($"Error updating alias for HealthMonitor ID {id}", ex);
                return StatusCode(500, "Internal server error");
            }
        }

        [HttpDelete("{id}")]
        public async Task<IActionResult> Delete(long id)
        {
            try
            {
                if (!await HasPrivilegeAsync())
                {
                    return Unauthorized();
                }

                if (HealthMonitorBusiness.Delete(id))
                {
                    return Ok(new { message = "HealthMonitor deleted successfully" });
                }

                return BadRequest(new { message = "Failed to delete HealthMonitor" });
            }
            catch (Exception ex)
            {
                Log.Error($"Error deleting HealthMonitor ID {id}", ex);
                return StatusCode(500, "Internal server error");
            }
        }

        /// <summary>
        /// Resolves a named ICommand registration, keyed by the service's type name, and awaits its
        /// privilege answer; all three actions share this check.
        /// </summary>
        private async Task<bool> HasPrivilegeAsync()
        {
            return await PluginPackage.PluginContainer
                .Resolve<ICommand>(nameof(HealthMonitorManagementCommandService))
                .HasPrivilege();
        }
    }
}
