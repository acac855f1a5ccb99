/*
 * Reads and updates the password policy settings through the viewer API, with every action behind
 * the HasPasswordSettingPermission filter applied at class level. Both actions obtain a business
 * object from the injected factory, log any exception and answer 500 when one occurs.
 */
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.API.Viewer.Plugin.Filters.PasswordSetting;
using VELTATIA.TRS.API.Viewer.Plugin.Models.PasswordSetting;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{
    [Route("api/viewer/[controller]")]
    [HasPasswordSettingPermission]
    public class PasswordSettingController : ViewerBaseController
    {
        /// <summary>
        /// A factory is held instead of an instance, so a business object is requested from it on
        /// each call rather than kept for the controller's lifetime.
        /// </summary>
        private Func<PasswordSettingBusiness> PasswordSettingBusinessFunc;

        private static ILog Log = LogManager.GetLogger(typeof(PasswordSettingController));

        public PasswordSettingController(IHttpContextAccessor httpContextAccessor,
                                         Func<PasswordSettingBusiness> passwordSettingBusinessFn)
        : base(httpContextAccessor)
        {
            PasswordSettingBusinessFunc = passwordSettingBusinessFn;
        }

        [HttpGet]
        public async Task<IActionResult> GetPasswordSetting()
        {
            try
            {
                var response = await PasswordSettingBusinessFunc().GetPasswordSettings();
                return Ok(response);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetPasswordSetting)} throw an error: ", ex);
                return this.StatusCode(500);
            }
        }

        [HttpPost]
        public async Task<IActionResult> UpdatePasswordSetting([FromBody] PasswordSettingModel model)
        {
            try
            {
                // Besides model validation, MaximumPassword must be strictly greater than
                // MinimumPassword. A pair of 8 and 8 is rejected with 400 before any update is
                // attempted.
                if (!ModelState.IsValid || model.MaximumPassword <= model.MinimumPassword)
                {
                    return BadRequest();
                }

                var response = await PasswordSettingBusinessFunc().UpdatePasswordSetting(model);
                return Ok(response);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(UpdatePasswordSetting)} throw an error: ", ex);
                return this.StatusCode(500);
            }
        }
    }
}
