/*
 * Handles bulk import of users and of groups, and serves the password security configuration. Both
 * import actions require the "AddModifyUserGroupCommandService" privilege and a valid ModelState
 * for the posted list. Each then resolves its business object from the plugin container and
 * returns the ProcessImport result with status 200. The user import also resolves a
 * UserAuthentication object and hands it to ProcessImport; the group import passes only the
 * models. The security-configuration read reuses the user-import business object and consults no
 * privilege command.
 */
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Admin.Plugin.Business.Commands;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.API.Core.Services;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers
{
    [Route("api/admin/[controller]")]
    public class AdminImportUsersController : AdminBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Each factory resolves its type from the plugin container on every call. A null result is
        /// handled as 400 by the actions.
        /// </summary>
        private Func<AdminImportUsersBusiness> _adminImportUserFunc;
        private Func<AdminImportGroupsBusiness> _adminImportGroupFunc;
        /// <summary>
        /// This field is protected, unlike the other factories, so derived controllers can read or
        /// replace it.
        /// </summary>
        protected Func<UserAuthentication> _userAuth;
        public AdminImportUsersController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _adminImportUserFunc = () => PluginPackage.PluginContainer.Resolve<AdminImportUsersBusiness>();
            _adminImportGroupFunc = () => PluginPackage.PluginContainer.Resolve<AdminImportGroupsBusiness>();
            _userAuth = () => PluginPackage.PluginContainer.Resolve<UserAuthentication>();
            
        }

        [HttpPost]
        [Route("importUsers")]
        public async Task<IActionResult> ImportUsers([FromBody] IList<UserAndGroupModel> userModels)
        {
            // The privilege check runs before validation and resolution, so an unprivileged caller
            // gets 401 whatever the body holds.
            if (!await PluginPackage.PluginContainer.Resolve<ICommand>("AddModifyUserGroupCommandService").HasPrivilege())
            {
                return Unauthorized();
            }

            // ModelState covers binding of the whole posted list. Errors are logged through the
            // base helper and returned in the 400 body.
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("ImportUsers", Log, ModelState);
                return BadRequest(ModelState);
            }

            // Both objects are resolved before the try block, so a resolution exception bypasses
            // the 500 handler.
            var importUsersBusiness = _adminImportUserFunc();
            var userAuthentication = _userAuth();
            try
            {
                // If either dependency is null, the request fails with the same localized
                // import-users message, without indicating which one was missing.
                if (importUsersBusiness == null || userAuthentication == null)
                {
                    var notFoundMessage = AdminLocalizer["AdminPlugin.ImportUsersBusinessNotFound"].Value;
                    return BadRequest(notFoundMessage);
                }

                // The resolved UserAuthentication is passed along with the models. The import
                // result object is returned unchanged.
                var importResult = await importUsersBusiness.ProcessImport(userModels, userAuthentication);
                return Ok(importResult);
            }
            catch (Exception ex)
            {
                Log.Error("ImportUsers throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost]
        [Route("importGroups")]
        public async Task<IActionResult> ImportGroups([FromBody] IList<UserAndGroupModel> userModels)
        {
            if (!await PluginPackage.PluginContainer.Resolve<ICommand>("AddModifyUserGroupCommandService").HasPrivilege())
            {
                return Unauthorized();
            }

            if (!ModelState.IsValid)
            {
                await LogErrorModelState("ImportGroups", Log, ModelState);
                return BadRequest(ModelState);
            }

            // Although the variable is named for users, it holds the group-import business object.
            var importUsersBusiness = _adminImportGroupFunc();

            try
            {
                if (importUsersBusiness == null)
                {
                    var notFoundMessage = AdminLocalizer["AdminPlugin.ImportGroupsBusinessNotFound"].Value;
                    return BadRequest(notFoundMessage);
                }

                // Group import takes only the model list; no authentication object is supplied
                // here.
                var importResult = await importUsersBusiness.ProcessImport(userModels);
                return Ok(importResult);
            }
            catch (Exception ex)
            {
                Log.Error("ImportUsers throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("getSecurityConfig")]
        public async Task<IActionResult> GetSecurityConfig()
        {
            // No privilege check precedes this read. The user-import business object is reused to
            // fetch the password security configuration.
            var importUsersBusiness = _adminImportUserFunc();

            try
            {
                if (importUsersBusiness == null)
                {
                    var notFoundMessage = AdminLocalizer["AdminPlugin.ImportUsersBusinessNotFound"].Value;
                    return BadRequest(notFoundMessage);
                }

                // The configuration is returned exactly as the business layer produces it, with
                // status 200.
                var result = await importUsersBusiness.GetPasswordSecurityConfig();
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetSecurityConfig throws exception", ex);
                return StatusCode(500);
            }
        }
    }
}
