using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using log4net;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Threading.Tasks;
using Unity;


namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    /// <summary>
    /// Without [ApiController], invalid input still reaches the actions, so any action that binds a
    /// body must check ModelState itself.
    /// </summary>
    [Route("api/ectd/[controller]")]
    public class FileUploadController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<PlaceholderLeafLogic> _placholderLeafFunc;

        public FileUploadController(EctdPluginPackage package, Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            this._placholderLeafFunc = () =>
            {
                return PluginPackage.PluginContainer.Resolve<PlaceholderLeafLogic>();
            };
        }

        /// <summary>
        /// Get number of files to process in parallel
        /// </summary>
        /// <returns></returns>
        [HttpGet("GetNumberFilesToProcess")]
        public int GetNumberFilesToProcess()
        {
            try
            {
                // A missing, empty or non-integer setting all yield 0, so callers must treat 0 as
                // no configured value. int.TryParse accepts a sign and surrounding spaces: " 4"
                // gives 4, "-2" gives -2, "four" gives 0.
                var numberFilesToProcess = ConfigurationManager.AppSettings["NumberFilesToProcess"];

                if (!string.IsNullOrEmpty(numberFilesToProcess))
                {
                    int value;

                    if (int.TryParse(numberFilesToProcess, out value))
                        return value;
                    else
                        return 0;
                }
                else
                    return 0;
            }
            catch (Exception ex)
            {
                Log.Error($"GetNumberFilesToProcess throws exception", ex);
                //Nothing to do, value not found, default value 0
                return 0;
            }
        }

        [HttpPost("CreatePlaceholderLeaves")]
        public async Task<IActionResult> CreatePlaceholderLeaves([FromBody] List<PlaceholderLeafModel> placholderLeafParams)
        {
            // This check runs before the try block, so binding errors return 400 with the model
            // state instead of 500.
            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(CreatePlaceholderLeaves), Log, this.ModelState);
                return BadRequest(ModelState);
            }
            try
            {
                var placholderLeafLogic = this._placholderLeafFunc();
                var placholderLeaf = await placholderLeafLogic.CreatePlaceholderLeaves(placholderLeafParams);

                return Ok(placholderLeaf);
            }
            catch (Exception ex)
            {
                Log.Error($"CreatePlaceholderLeaves throws exception", ex);
                return StatusCode(500, "An error occurred while creating placeholder leaves.");
            }
        }
    }
}
