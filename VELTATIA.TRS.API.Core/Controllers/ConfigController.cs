/*
 * Reads and writes configuration values over HTTP under api/Config. It hands route or body values
 * to a ConfigBusiness instance on a Task.Run worker and returns the result in a 200 response. One
 * action also draws on the TrsApplication package: it extends an exported settings dictionary with
 * the caller's region and dtd, looks up a MEFConfigSetting value with it and parses that value as
 * a boolean. Failures are logged at fatal level and passed to the inherited InternalServer helper.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;

namespace VELTATIA.TRS.API.Core.Controllers
{
    [Route("api/[controller]")]
    public class ConfigController : BaseController
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The method of configuration business.
        /// </summary>
        protected Func<ConfigBusiness> GetConfigBusiness;

        /// <summary>
        /// Gets or sets the TRS package.
        /// </summary>
        /// <value>
        /// The TRS package.
        /// </value>
        [Dependency]
        public Lazy<ITrsApplication> TrsApplication { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigController"/> class.
        /// </summary>
        /// <param name="httpContextAccessor">The HTTP context accessor.</param>
        /// <param name="configBusiness">The configuration business.</param>
        public ConfigController(IHttpContextAccessor httpContextAccessor, ConfigBusiness configBusiness) : base(httpContextAccessor)
        {
            GetConfigBusiness = () => configBusiness;
        }

        /// <summary>
        /// Get configuration referring to configName
        /// </summary>
        /// <param name="configName"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("get-configs/{configName}")]
        public async Task<IActionResult> GetConfigs(string configName)
        {
            IList<ConfigModel> results = null;
            try
            {
                // The lambda assigns results, and the await completes before the value is read;
                // whatever GetConfigs returns, null included, is handed to Ok.
                await Task.Run(() => results = GetConfigBusiness().GetConfigs(configName));
                return Ok(results);
            }
            catch (Exception e)
            {
                Log.Fatal("GetConfigs throws exception", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// Get configuration referring to configName and valueName
        /// </summary>
        /// <param name="configName"></param>
        /// <param name="valueName"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("get-config/{configName}/{valueName}")]
        public async Task<IActionResult> GetConfig(string configName, string valueName)
        {
            ConfigModel result = default;
            try
            {
                await Task.Run(() => result = GetConfigBusiness().GetConfig(configName, valueName));
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Fatal("GetConfig throws exception", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// Set configuration referring to config model.
        /// </summary>
        /// <param name="configModel"></param>
        /// <returns></returns>
        [HttpPut]
        [Route("set-config")]
        public async Task<IActionResult> SetConfig([FromBody]ConfigModel configModel)
        {
            bool result = default;
            try
            {
                // The model comes from the JSON body, and the boolean returned by SetConfig is
                // sent back as is.
                await Task.Run(() => result = GetConfigBusiness().SetConfig(configModel));
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Fatal("SetConfig throws exception", e);
                return InternalServer(e);
            }
        }
        [HttpGet]
        [Route("get-client-mef-boolean-config/{region}/{dtd}/{configName}")]
        public async Task<IActionResult> GetClientMEFBooleanConfig(string region, string dtd, string configName)
        {
            bool result = default;
            try
            {
                await Task.Run(() =>
                {
                    // The dictionary comes from the package export. Under the IDictionary
                    // contract, Add throws if a key named region or dtd is already in it, and that
                    // exception ends in the catch below.
                    IDictionary<string, string> customMEFConfigSetting = TrsApplication.Value.GetExportVlue<IDictionary<string, string>>("CustomMEFConfigSetting");
                    customMEFConfigSetting.Add("region", region);
                    customMEFConfigSetting.Add("dtd", dtd);
                    // The lookup uses the fixed config name MEFConfigSetting, the route's
                    // configName as the value name, and the extended dictionary.
                    ConfigModel configModel = GetConfigBusiness().GetConfig("MEFConfigSetting", configName, customMEFConfigSetting);
                    if (configModel != null)
                    {
                        // TryParse accepts "true" or "false" in any letter case and leaves result
                        // false for anything else. For example, a stored Value of "1" or "yes"
                        // gives false, while "TRUE" gives true.
                        _ = bool.TryParse(configModel.Value, out result);
                    }
                    else
                    {
                        // A missing setting is treated as an error rather than as false. The
                        // exception leaves the task, is rethrown by the await and ends in the
                        // catch, so the caller gets the error response.
                        throw new ArgumentException($"The value for {configName} setting is wrong");
                    }
                });
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Fatal("GetConfig throws exception", e);
                return InternalServer(e);
            }
        }
    }
}
