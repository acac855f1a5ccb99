/*
 * Admin controller under api/admin/GeneralSettings that saves and returns logo settings through a
 * GeneralSettingsBusiness object. That object comes from constructor injection rather than the
 * plugin container. A CustomException becomes a 400 carrying its message, and any other exception
 * goes to the base InternalServer helper after logging.
 */
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.WCF.DB.Objects;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers
{
    [Route("api/admin/[controller]")]
    public class GeneralSettingsController : AdminBaseController
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The field has the same name as its type and holds a Func that always returns the
        /// injected instance.
        /// </summary>
        private Func<GeneralSettingsBusiness> GeneralSettingsBusiness;

        public GeneralSettingsController(
            IHttpContextAccessor httpContextAccessor,
            GeneralSettingsBusiness licenseBusiness
            ) : base(httpContextAccessor)
        {
            // The lambda captures the constructor argument, so every call returns that same
            // business object.
            GeneralSettingsBusiness = () => licenseBusiness;
        }

        /// <summary>
        /// Save images data(Company Logo, Corporate Logo)
        /// </summary>
        /// <param name="generalSettings"></param>
        /// <returns></returns>
        [HttpPost("upload-logo")]
        public async Task<IActionResult> UploadLogo(List<GeneralSettingsModel> generalSettings)
        {
            try
            {
                // The posted list is passed whole to the business layer, and whatever that layer
                // returns is sent back in the 200.
                var listData = await GeneralSettingsBusiness().SaveGeneralSettings(generalSettings);
                return Ok(listData);
            }
            catch (CustomException ex)
            {
                Log.Error($"{nameof(UploadLogo)} throws exception", ex);
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(UploadLogo)} throws exception", ex);
                // The base helper receives the exception itself rather than only its message.
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// returns logo images based configuration
        /// </summary>
        /// <returns></returns>
        [HttpGet("config-logo")]
        public IActionResult GetConfigCustomlogo()
        {
            try
            {
                // This action is synchronous and returns the business result directly inside a
                // 200.
                return Ok(GeneralSettingsBusiness().GetConfigCustomLogo());
            }
            catch (CustomException ex)
            {
                Log.Error($"{nameof(GetConfigCustomlogo)} throws exception", ex);
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetConfigCustomlogo)} throws exception", ex);
                return InternalServer(ex);
            }
        }
    }
}
