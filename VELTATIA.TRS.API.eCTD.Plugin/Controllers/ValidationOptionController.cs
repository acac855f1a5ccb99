/*
 * Serves three validation settings looked up by region and DTD version through ValidationOption.
 * Each GET action resolves that business object from the plugin container and awaits one call with
 * the two route values. It returns the result as 200, or logs the exception at Error level and
 * returns a bare 500.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.Common.Configuration;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class ValidationOptionController : EctdBaseController
    {
        /// <summary>
        /// This is a factory rather than an instance: ValidationOption is resolved only when an
        /// action calls it, once per action.
        /// </summary>
        private Func<ValidationOption> ValidationBusiness { get; set; }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ValidationOptionController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            ValidationBusiness = () => PluginPackage.PluginContainer.Resolve<ValidationOption>();
        }


        [HttpGet]
        [Route("GetFilePathLengthLimit/{region}/{dtdVersion}")]
        public async Task<IActionResult> GetFilePathLengthLimit(string region, string dtdVersion)
        {
            try
            {
                // The limit is returned as produced; any exception is logged and answered with a
                // bare 500.
                var result = await ValidationBusiness().GetFilePathLengthLimit(region, dtdVersion);
                return Ok(result);
            }
            catch(Exception e)
            {
                Log.Error($"GetFilePathLengthLimit throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Same route shape and error handling as the path limit; failures are logged under this
        /// action's own name, so the two limits can be told apart in the log.
        /// </summary>
        [HttpGet]
        [Route("GetFileSizeLimit/{region}/{dtdVersion}")]
        public async Task<IActionResult> GetFileSizeLimit(string region, string dtdVersion)
        {
            try
            {
                var result = await ValidationBusiness().GetFileSizeLimit(region, dtdVersion);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error($"GetFileSizeLimit throws exception", e);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetDisplayValidationReport/{region}/{dtdVersion}")]
        public async Task<IActionResult> GetDisplayValidationReport(string region, string dtdVersion)
        {
            try
            {
                var result = await ValidationBusiness().GetDisplayValidationReport(region, dtdVersion);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error($"GetDisplayValidationReport throws exception", e);
                return StatusCode(500);
            }
        }
    }
}
