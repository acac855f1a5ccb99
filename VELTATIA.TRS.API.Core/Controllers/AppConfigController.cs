/*
 * Exposes application configuration over HTTP under api/AppConfig: wildcard initialisation,
 * multitenancy settings, single config values by key, general settings and the database provider.
 * Each action hands off to a business object and wraps the result in Ok. On failure it logs the
 * exception and returns a bare 500 through BaseController.InternalServer, which logs it as well.
 * The one exception is a CustomException from LoadGeneralSettings, which becomes a 400 carrying
 * its message. AppConfigBusiness is obtained by invoking its factory inside each action rather
 * than being held as an instance.
 */
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Models;

namespace VELTATIA.TRS.API.Core.Controllers
{
    
    [Route("api/[controller]")]
    public class AppConfigController : BaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        Func<AppConfigBusiness> _appConfigBusinessFunc;
        /// <summary>
        /// Wraps the directly injected GeneralSettingsBusiness instance in a delegate so it is
        /// called the same way as the AppConfigBusiness factory; every call returns that one
        /// instance.
        /// </summary>
        Func<GeneralSettingsBusiness> GeneralSettingsBusiness;
        public AppConfigController(IHttpContextAccessor httpContextAccessor, Func<AppConfigBusiness> appConfigBusinessFunc, GeneralSettingsBusiness licenseBusiness) : base(httpContextAccessor)
        {
            _appConfigBusinessFunc = appConfigBusinessFunc;
            GeneralSettingsBusiness = () => licenseBusiness;
        }

        [HttpGet("initial-wildcards")]
        public async Task<Object> InitializeWildcards()
        {
            try
            {
                // Task.FromResult wraps a synchronous call, so InitializeWildcards runs on the
                // request thread and the await completes at once.
                var result = await Task.FromResult(_appConfigBusinessFunc().InitializeWildcards());
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("InitializeWildcards throws exception", ex);
                return InternalServer(ex);
            }
        }

        [HttpGet]
        [AllowAnonymous]
        [Route("get-config-multitenancy")]
        public async Task<IActionResult> GetConfigMultitenancy()
        {
            try
            {
                // This is the only AppConfigBusiness call here that is awaited as a real
                // asynchronous task.
                ArrayList result = await _appConfigBusinessFunc().GetConfigMultitenancy();
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetConfigMultitenancy throws exception", ex);
                return InternalServer(ex);
            }
        }

        [HttpGet("get-config/{configKey}")]
        public async Task<Object> GetAppConfig(string configKey)
        {
            try
            {
                // A null or empty key short-circuits with a plain empty string instead of a
                // DataResult, so the response body has a different shape in that case.
                if (string.IsNullOrEmpty(configKey))
                {
                    return string.Empty;
                }

                // The value is wrapped in DataResult<string> rather than returned bare.
                var result = await Task.FromResult(new DataResult<string>(_appConfigBusinessFunc().GetConfig(configKey)));
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetAppConfig throws exception", ex);
                return InternalServer(ex);
            }
        }

        [HttpGet("load-logo")]
        [AllowAnonymous]
        public async Task<IActionResult> GetGeneralSettings()
        {
            try
            {
                var result = await GeneralSettingsBusiness().LoadGeneralSettings();
                return Ok(result);
            }
            catch (CustomException e)
            {
                // CustomException is treated as a client error and answered with 400 and its
                // message; any other exception falls through to the generic 500 below.
                Log.Error("GetGeneralSettings throws exception", e);
                return BadRequest(e.Message);
            }
            catch (Exception e)
            {
                Log.Error("GetGeneralSettings throws exception", e);
                return InternalServer(e);
            }
        }

        [HttpGet("db-provider")]
        public async Task<IActionResult> GetDbProvider()
        {
            try
            {
                // Runs synchronously despite the async signature; exceptions from GetDbProvider
                // are still caught like the others.
                return Ok(_appConfigBusinessFunc().GetDbProvider());
            }
            catch (Exception ex)
            {
                Log.Error("GetDbProvider throws exception", ex);
                return InternalServer(ex);
            }
        }
    }
}
