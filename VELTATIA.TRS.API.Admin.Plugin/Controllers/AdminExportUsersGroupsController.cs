/*
 * Provides one admin GET endpoint that returns users and groups in a form prepared for export. The
 * caller must pass the privilege check of the named "UsersGroupsCommandService" command. Only then
 * is an ExportUsersGroups object resolved from the plugin container. All four route values are
 * forwarded unchanged to its GetUsersAndGroupsForExport method, and the result is returned with
 * status 200. A null business object yields a localized 400, and any exception in the try block is
 * logged and turned into a bare 500.
 */
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Admin.Plugin.Business.Commands;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers
{
    [Route("api/admin/[controller]")]
    public class AdminExportUsersGroupsController : AdminBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private Func<ExportUsersGroups> _exportUsersGroups;
        public AdminExportUsersGroupsController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            // The factory resolves ExportUsersGroups from the plugin container on each invocation
            // instead of holding one instance.
            _exportUsersGroups = () => PluginPackage.PluginContainer.Resolve<ExportUsersGroups>();
        }

        /// <summary>
        /// Gets the users and groups for export.
        /// </summary>
        /// <param name="adminType"> Admin Type.</param>
        /// <param name="isExportEncryptedPassword"> Indicate whether export encrypted password or not. </param>
        /// <param name="productKey"> Indicate which module to retrieve user/group settings.0:All users/groups. </param>
        /// <param name="combined"> Indicate whether export attributes forvalue has combined or not. </param>
        /// <returns>Json array holds users and groups for export</returns>
        /// <remarks>
        /// Sample request:
        /// 
        ///     GET api/admin/AdminExportUsersGroups/getExportUsersGroups/{adminType}/{isExportEncryptedPassword}/{productKey}/{combined}
        /// </remarks>
        [HttpGet]
        [Route("getExportUsersGroups/{adminType}/{isExportEncryptedPassword}/{productKey}/{combined}")]
        public async Task<IActionResult> GetUsersAndGroupsForExport(long adminType, bool isExportEncryptedPassword, long productKey, bool combined)
        {
            // The privilege check runs first, so an unauthorized caller gets 401 without the
            // export object ever being resolved.
            if (!await PluginPackage.PluginContainer.Resolve<ICommand>("UsersGroupsCommandService").HasPrivilege())
            {
                return Unauthorized();
            }

            // The object is resolved outside the try block, so an exception during resolution is
            // not converted into the 500 below.
            var exportUsersGroups = _exportUsersGroups();

            try
            {
                if (exportUsersGroups == null)
                {
                    // The message comes from the admin localizer under the user/group-not-found
                    // key and is sent as a 400 body.
                    var notFoundMessage = AdminLocalizer["AdminPlugin.UserGroupNotFound"].Value;
                    return BadRequest(notFoundMessage);
                }

                //Return value
                var result = await exportUsersGroups.GetUsersAndGroupsForExport(adminType, isExportEncryptedPassword, productKey, combined);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetUsersAndGroupsForExport throws exception", ex);
                return StatusCode(500);
            }
        }
    }
}
