/*
 * Reads and saves password policy settings for the admin UI. Both actions resolve a
 * PasswordSettings object from the plugin container, and a null resolution is answered with a
 * localized 400 message. Saving also needs the privilege of the command service registered as
 * SecuritySettingsCommandService and a valid model state; reading needs neither.
 */
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Admin.Plugin.Business.Commands;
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
    public class PasswordSettingsController : AdminBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// Factory invoked by each action to get its own PasswordSettings object.
        /// </summary>
        private Func<PasswordSettings> _adminPassFunc;

        public PasswordSettingsController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _adminPassFunc = () => PluginPackage.PluginContainer.Resolve<PasswordSettings>();
        }

        /// <summary>
        /// Method to getting the password settings
        /// </summary>
        /// <returns></returns>
        [HttpGet("passwordsettings")]
        public async Task<IActionResult> GetPasswordSettings()
        {
            // Resolution happens before the try block, so an exception thrown while resolving is
            // not turned into this action's 500.
            PasswordSettings passwordSettings = _adminPassFunc.Invoke();
            try
            {
                if (passwordSettings is null)
                {
                    // The message text comes from the localizer key, so its wording follows the
                    // current culture's resources.
                    string notFound = AdminLocalizer["AdminPlugin.PasswordSettingsNotFound"].Value;
                    return BadRequest(notFound);
                }

                IList<PasswordSettingModel> response = await passwordSettings.GetPasswordSettings();
                return Ok(response);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetPasswordSettings)} throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Method to set the Password Settings
        /// </summary>
        /// <param name="passWordConfig"></param>
        /// <returns></returns>
        [HttpPost("savePasswordSetting")]
        public async Task<IActionResult> SavePasswordSettings([FromBody] List<PasswordSettingModel> passWordConfig)
        {
            // The privilege check runs before model validation, so an unauthorized caller gets 401
            // even when the body is invalid.
            if (!await PluginPackage.PluginContainer
                .Resolve<ICommand>("SecuritySettingsCommandService").HasPrivilege())
            {
                return Unauthorized();
            }
            if (!ModelState.IsValid)
            {
                // Validation errors are logged first and then returned as the 400 body.
                await LogErrorModelState(nameof(SavePasswordSettings), Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                PasswordSettings passwordSettings = _adminPassFunc.Invoke();
                if (passwordSettings is null)
                {
                    string notFound = AdminLocalizer["AdminPlugin.PasswordSettingsNotFound"].Value;
                    return BadRequest(notFound);
                }
                // The bool result is returned with 200 in both cases; a false save is not turned
                // into an error status.
                bool response = await passwordSettings.SavePasswordSetting(passWordConfig);
                return Ok(response);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(SavePasswordSettings)} throws exception", ex);
                return StatusCode(500);
            }
        }
    }
}
