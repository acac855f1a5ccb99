using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Reflection;
using System.Threading.Tasks;

using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using JobQueue = VELTATIA.TRS.API.eCTD.Plugin.Models.JobQueue;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class BatchImportController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<BatchImport> BatchImportBusiness { get; set; }

        public BatchImportController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            BatchImportBusiness = () => PluginPackage.PluginContainer.Resolve<BatchImport>();
        }

        [HttpPost]
        public async Task<IActionResult> Post([FromBody] JobQueue jobQueue)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState("Post", Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                BatchImportBusiness().CreateJob(jobQueue);
                return Ok();
            }
            catch (Exception exception)
            {
                Log.Fatal("Post throws exception", exception);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        [HttpGet]
        [Route("ValidateFolderPath")]
        public async Task<IActionResult> ValidateFolderPath([FromQuery] string folderPath)
        {
            var message = string.Empty;
            var result = await BatchImportBusiness().ValidateFolderPath(folderPath);

            if (!string.IsNullOrEmpty(result.Key))
            {
                message = result.Value is null
                    ? EctdLocalizer[result.Key].Value
                    : string.Format(EctdLocalizer[result.Key].Value, result.Value);
            }

            return Ok(new { data = message });
        }

        [HttpGet]
        [Route("ValidateApplicationNameByFolderPath")]
        public async Task<IActionResult> ValidateApplicationNameByFolderPath([FromQuery] string folderPath
                                                                           , [FromQuery] string applicationName
                                                                           , [FromQuery] string seqNumber)
        {
            var message = string.Empty;

            message = await BatchImportBusiness().ValidateFormatApplicationName(folderPath, applicationName, seqNumber);

            return Ok(new { data = message });
        }

        [HttpPost]
        [Route("ValidateSequenceNumbers/{applicationName}")]
        public async Task<IActionResult> ValidateSequenceNumbers(string applicationName, [FromBody] string[] sequenceNumbers)
        {
            try
            {
                var message = string.Empty;

                message = await BatchImportBusiness().ValidateSequenceNumbers(applicationName, sequenceNumbers);

                return Ok(new { data = message });
            }
            catch (Exception ex)
            {
                Log.Error("ValidateSequenceNumbers throws exception", ex);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }
    }
}
