/*
 * Serves admin HTTP endpoints that list, read, create, edit and delete SSO profiles, and read or
 * save a profile's mappings for one DMS name. Each action gets an AdminSsoProfile from the plugin
 * container through one shared factory delegate. It passes the request data to that object
 * unchanged and returns the result as 200. Write actions check the caller's privilege through the
 * named security-settings command service first, then check model validation, then call the
 * business object. A null resolution returns 400 with a localized message, and an exception inside
 * the try is logged and returns a 500 with no body.
 */
using log4net.Config;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.Common.Core.Interface.Models;
using VELTATIA.TRS.Common.Core.Logic;
using Microsoft.Extensions.Configuration;
using Unity;
using VELTATIA.TRS.API.Core;
using Microsoft.AspNetCore.Http.Features;
using log4net;
using VELTATIA.TRS.API.Admin.Plugin.Business.Commands;
using VELTATIA.TRS.Common.Core.Interface;


namespace VELTATIA.TRS.API.Admin.Plugin.Controllers
{
    [Route("api/admin/ssoProfile")]
    public class AdminSsoProfileController : AdminBaseController
    {
        /// <summary>
        /// Static, so every controller instance and request shares one logger, named after the
        /// declaring type found by reflection.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Built once per controller instance. Calling it inside each action means the container
        /// lookup happens at request time, not when the controller is constructed.
        /// </summary>
        private Func<AdminSsoProfile> _adminSsoProfileFunc;

        public AdminSsoProfileController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _adminSsoProfileFunc = () => { return PluginPackage.PluginContainer.Resolve<AdminSsoProfile>(); };
        }

        [HttpGet]
        public async Task<IActionResult> GetSsoProfile()
        {
            // Resolution runs before the try, so an exception thrown by the container here is not
            // turned into the 500 below.
            AdminSsoProfile adminSsoProfile = _adminSsoProfileFunc();
            try
            {
                // A null from the container becomes a 400 with a localized text, not a 500.
                if (adminSsoProfile == null)
                {
                    var retrievalErrorMsg = AdminLocalizer["AdminPlugin.SsoProfileNotFound"].Value; 
                    return BadRequest(retrievalErrorMsg);
                }

                // Get Sso Profile
                var result =  await  adminSsoProfile.GetSsoProfiles();

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"GetSsoProfile throws exception", ex);
                // The client gets only the status code; the exception details go to the log.
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("{id}")]
        public async Task<IActionResult> GetById(string id)
        {
            // Same resolve-then-guard sequence as GetSsoProfile; id comes from the route segment.
            AdminSsoProfile adminSsoProfile = _adminSsoProfileFunc();
            try
            {
                if (adminSsoProfile == null)
                {
                    var retrievalErrorMsg = AdminLocalizer["AdminPlugin.SsoProfileNotFound"].Value; 
                    return BadRequest(retrievalErrorMsg);
                }

                // Get Sso Profile by Id
                var result = await adminSsoProfile.GetById(id);

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"GetById throws exception", ex);
                return StatusCode(500);
            }

        }

        [HttpPost]
        public async Task<IActionResult> AddNew(SsoProfileModel model)
        {
            // The privilege check runs before validation, so a caller without rights gets 401 even
            // when the body is invalid. This call sits outside the try, so a failure here is not
            // converted to 500.
            var commandService = PluginPackage.PluginContainer.Resolve<ICommand>("SecuritySettingsCommandService");
            if (!await commandService.HasPrivilege())
                return Unauthorized();

            if (!ModelState.IsValid)
            {
                // Logs the validation errors under the action name, then returns the same
                // ModelState as the 400 body.
                await LogErrorModelState("AddNew", Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                AdminSsoProfile adminSsoProfile = _adminSsoProfileFunc();
                
                if (adminSsoProfile == null)
                {
                    var retrievalErrorMsg = AdminLocalizer["AdminPlugin.SsoProfileNotFound"].Value; 
                    return BadRequest(retrievalErrorMsg);
                }

                var result = await adminSsoProfile.AddNew(model);

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"AddNew throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPut]
        public async Task<IActionResult> Edit(SsoProfileModel model)
        {
            var commandService = PluginPackage.PluginContainer.Resolve<ICommand>("SecuritySettingsCommandService");
            if (!await commandService.HasPrivilege())
                return Unauthorized();

            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Edit", Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                AdminSsoProfile adminSsoProfile = _adminSsoProfileFunc();

                if (adminSsoProfile == null)
                {
                    var retrievalErrorMsg = AdminLocalizer["AdminPlugin.SsoProfileNotFound"].Value; 
                    return BadRequest(retrievalErrorMsg);
                }

                var result = await adminSsoProfile.Edit(model);
                // The cache is cleared only after Edit returns without throwing. If Edit throws,
                // control goes to the catch and the cache is left as it was.
                adminSsoProfile.ClearCacheSSOProfile();
                
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"Edit throws exception", ex);
                return StatusCode(500);
            }

        }

        [HttpDelete]
        [Route("{id}")]
        public async Task<IActionResult> Delete(string id)
        {
            var commandService = PluginPackage.PluginContainer.Resolve<ICommand>("SecuritySettingsCommandService");
            if (!await commandService.HasPrivilege())
                return Unauthorized();

            // Only null or empty ids are rejected. The ModelState logged and returned here is the
            // binding state, which may contain no errors for this case.
            if (string.IsNullOrEmpty(id))
            {
                await LogErrorModelState("Delete", Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                AdminSsoProfile adminSsoProfile = _adminSsoProfileFunc();

                if (adminSsoProfile == null)
                {
                    var retrievalErrorMsg = AdminLocalizer["AdminPlugin.SsoProfileNotFound"].Value; 
                    return BadRequest(retrievalErrorMsg);
                }

                var result = await  adminSsoProfile.Delete(id);

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"Delete throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Read endpoint with no privilege check, like the other GET actions; both keys come from
        /// the route.
        /// </summary>
        [HttpGet]
        [Route("ssoDmsMapping/{ssoProfileId}/{dms}")]
        public async Task<IActionResult> GetSsoProfileDmsMappings(string ssoProfileId, string dms)
        {
            AdminSsoProfile adminSsoProfile = _adminSsoProfileFunc();
            try
            {
                if (adminSsoProfile == null)
                {
                    var retrievalErrorMsg = AdminLocalizer["AdminPlugin.SsoProfileNotFound"].Value; 
                    return BadRequest(retrievalErrorMsg);
                }

                // Get Sso Profile Dms Mappings by SSO profile Id and DMS name
                var result =  await  adminSsoProfile.GetSsoProfileDmsMappings(ssoProfileId,dms);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"GetSsoProfileDmsMappings throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPut]
        [Route("ssoDmsMapping/{ssoProfileId}/{dms}")]
        public async Task<IActionResult> SaveSsoProfileDmsMappings(string ssoProfileId, string dms, List<SsoProfileDmsMapping> model)
        {
            // Same privilege gate as the other write actions: 401 before any validation or
            // container lookup.
            var commandService = PluginPackage.PluginContainer.Resolve<ICommand>("SecuritySettingsCommandService");
            if (!await commandService.HasPrivilege())
                return Unauthorized();

            if (!ModelState.IsValid)
            {
                await LogErrorModelState("SaveSsoProfileDmsMappings", Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                AdminSsoProfile adminSsoProfile = _adminSsoProfileFunc();

                if (adminSsoProfile == null)
                {
                    var retrievalErrorMsg = AdminLocalizer["AdminPlugin.SsoProfileNotFound"].Value; 
                    return BadRequest(retrievalErrorMsg);
                }

                // The whole list is saved in one call, keyed by ssoProfileId and dms from the
                // route. Validation errors in any element fail the ModelState check above.
                var result = await  adminSsoProfile.SaveSsoProfileDmsMappings(ssoProfileId, dms, model);

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"SaveSsoProfileDmsMappings throws exception", ex);
                return StatusCode(500);
            }
        }

    }
}
