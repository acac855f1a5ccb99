using VELTATIA.TRS.API.Core;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Business.Commands;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.FirstDoc.Services;
using VELTATIA.TRS.eCTD.Main.Logic;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class ImportController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<Import> ImportBusiness { get; set; }

        private Func<ImportLogic> ImportLogic { get; set; }

        private Lazy<ErrorMessageHelper> _messageHelper { get; set; }

        public ImportController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            ImportBusiness = () => PluginPackage.PluginContainer.Resolve<Import>();
            ImportLogic = () => PluginPackage.PluginContainer.Resolve<ImportLogic>();
            _messageHelper = new Lazy<ErrorMessageHelper>(() => PluginPackage.PluginContainer.Resolve<ErrorMessageHelper>());
        }

        [HttpPost]
        public async Task<IActionResult> Post([FromBody] Models.JobQueue jobQueue)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(Post), Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                var command = (ImportWizardCommand)PluginPackage.PluginContainer.Resolve<ICommand>("ImportCommandService");
                command.Initialize(new string[0]);
                if (!await command.HasPrivilege())
                    return Unauthorized();
                ImportBusiness().CreateJob(jobQueue);
                return Ok();
            }
            catch (Exception ex)
            {
                Log.Error("Post throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("IsDestSequenceValid")]
        public async Task<IActionResult> IsDestSequenceValid(
            [FromQuery] string desAppName, [FromQuery] string region, [FromQuery] string dtdVersion)
        {
            try
            {
                ApiResult result = await ImportBusiness().IsDestSequenceValid(desAppName, region, dtdVersion);
                foreach(ErrorMessage errorMessage in result.Messages)
                {
                    _messageHelper.Value.FormatMessage(errorMessage, EctdLocalizer, CommonLocalizer);
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("Post throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("ValidateIndexXMLPath")]
        public async Task<IActionResult> ValidateIndexXMLPath([FromQuery] string indexXml)
        {
            var message = string.Empty;
            var indexXmlPathMessage = await ImportBusiness().ValidateIndexXMLPath(indexXml);
            if (!string.IsNullOrEmpty(indexXmlPathMessage.Key))
            {
                message = indexXmlPathMessage.Value != null ? string.Format(EctdLocalizer[indexXmlPathMessage.Key].Value, indexXmlPathMessage.Value) : EctdLocalizer[indexXmlPathMessage.Key].Value;
            }
            return Ok(new ResultMessage<string>(message));
        }

        [HttpGet]
        [Route("ValidateApplicationName/{applicationName}")]
        public async Task<IActionResult> ValidateApplicationName(string applicationName)
        {
            try
            {
                var message = string.Empty;
                var application = await ImportBusiness().ValidateApplicationName(applicationName);
                if (!string.IsNullOrEmpty(application.Key))
                {
                    message = application.Value != null ? string.Format(EctdLocalizer[application.Key].Value, application.Value) : EctdLocalizer[application.Key].Value;
                }
                return Ok(new ResultMessage<string>(message));
            }
            catch (Exception ex)
            {
                Log.Error("ValidateApplicationName throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("ValidateApplicationNameByRegionDtd/{applicationName}/{regionalInfo}/{seqNumber}")]
        public async Task<IActionResult> ValidateApplicationNameByRegionDtd(string applicationName, string regionalInfo, string seqNumber)
        {
            try
            {
                var message = string.Empty;
                // validate application name format
                if (regionalInfo != string.Empty)
                {
                    var regionDtd = regionalInfo.Split(' ');
                    var region = string.Empty;
                    var dtdVersion = string.Empty;
                    if (regionDtd.Length > 1)
                    {
                        region = regionDtd[0];
                        dtdVersion = regionDtd[1];
                    }
                    var res = string.Empty;
                    if (!ImportLogic().IsApplicationNameFormatValid(applicationName, region, dtdVersion, out res, seqNumber))
                        message = string.Format(res, "Application Name");
                }
                var result = await Task.FromResult(new ResultMessage<string>(message));
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("ValidateApplicationNameByRegionDtd throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("ValidateEAEUApplicationByRegionDtd/{region}/{dtdVersion}")]
        public async Task<IActionResult> ValidateEAEUApplicationByRegionDtd(string region, string dtdVersion)
        {
            try
            {
                string result = string.Empty;
                if (ImportLogic().IsEAEUApplication(region, dtdVersion))
                    result = "true";

                var ret = await Task.FromResult(new ResultMessage<string>(result));
                return Ok(ret);
            }
            catch (Exception ex)
            {
                Log.Error("ValidateApplicationNameByRegionDtd throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("ValidateSequenceNumber/{applicationName}/{sequenceNumber}")]
        public async Task<IActionResult> ValidateSequenceNumber(string applicationName, string sequenceNumber)
        {
            try
            {
                var message = string.Empty;
                var valSequence = await ImportBusiness().ValidateSequenceNumber(applicationName, sequenceNumber);
                if (!string.IsNullOrEmpty(valSequence.Key))
                {
                    message = valSequence.Value != null ? string.Format(EctdLocalizer[valSequence.Key].Value,
                        valSequence.Value) : EctdLocalizer[valSequence.Key].Value;
                }
                return Ok(new ResultMessage<string>(message));
            }
            catch (Exception ex)
            {
                Log.Error("ValidateSequenceNumber throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("tortenex/loadvolumn")]
        public async Task<IActionResult> LoadDataVolumn()
        {
            try
            {
                var volumns = await ImportBusiness().GetVolumns();
                return Ok(new DataResult<object>(volumns));
            }
            catch (Exception ex)
            {
                Log.Error("LoadDataVolumn throws exception", ex);
                return InternalServer(ex);
            }
        }

        [HttpGet]
        [Route("{endpoint}/{name}/getrimapplication")]
        public async Task<IActionResult> GetRimApplicationByVolumn(string endpoint, string name)
        {
            try
            {
                var lstApplication = new List<string>();
                lstApplication = await ImportBusiness().GetRimApplicationByVolumn(endpoint, name);
                return Ok(lstApplication);
            }
            catch (Exception ex)
            {
                Log.Error("GetRimApplicationByVolumn throw error: ", ex);
                return InternalServer(ex);
            }
        }

        [HttpGet]
        [Route("{seletedVolumn}/{selectdRimApplication}/{endpoint}/getdatasubmssiongrid")]
        public async Task<IActionResult> GetSubmissionsByRimApplication(string seletedVolumn, string selectdRimApplication, string endpoint)
        {
            try
            {
                var lstSubmissions = new List<object>();
                lstSubmissions = await ImportBusiness().GetListSubmssionsByRimApplication(seletedVolumn, selectdRimApplication, endpoint);
                return Ok(lstSubmissions);
            }
            catch (Exception ex)
            {
                Log.Error("GetRimApplicationByVolumn throw error: ", ex);
                return InternalServer(ex);
            }
        }

        [HttpPost]
        [Route("ValidateTargetSequenceNumber/{applicationName}")]
        public async Task<IActionResult> ValidateTargetSequenceNumber(string applicationName, [FromBody] List<string> listTargetSequences)
        {
            try
            {
                object message = null;
                foreach (string targetSequence in listTargetSequences)
                {
                    var valSequence = await ImportBusiness().ValidateTargetSequenceNumber(applicationName, targetSequence);
                    if ((valSequence.Key != "") || (valSequence.Value != null))
                    {
                        message = valSequence;
                        break;
                    }
                }
                return Ok(new ResultMessage<object>(message));
            }
            catch (Exception ex)
            {
                Log.Error("ValidateSequenceNumber throws exception", ex);
                return StatusCode(500);
            }
        }
    }
}
