/*
 * Exposes the submission gateway endpoints under api/viewer/ESGNextGen and passes each request to
 * the injected ESGNextGenBusiness, returning whatever it produces as 200 OK. Every action except
 * the config listing first resolves the command registered as "ESGNextGenCommand" from the plugin
 * container and answers 401 when that command's privilege check fails. The single business object
 * comes in through the constructor and serves all actions of the controller instance.
 */
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Commands;
using VELTATIA.TRS.API.Viewer.Plugin.Business.SubmissionGateway;
using VELTATIA.TRS.API.Viewer.Plugin.Models;
using VELTATIA.TRS.API.Viewer.Plugin.Models.SubmissionGateway;
using VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionGateway;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers.SubmissionGateway
{
    [Route("api/viewer/[controller]")]
    public class ESGNextGenController : ViewerBaseController
    {
        readonly ILog _log = LogManager.GetLogger(typeof(AuditTrailController));
        private readonly ESGNextGenBusiness esgNextGenBusiness;

        public ESGNextGenController(IHttpContextAccessor httpContextAccessor, ESGNextGenBusiness _esgNextGenBusiness) : base(httpContextAccessor)
        {
            this.esgNextGenBusiness = _esgNextGenBusiness;
        }


        [HttpPost("submit")]
        public async Task<IActionResult> SubmitAsync([FromBody] ESGNextGenRequest payload)
        {
            ICommand command = PluginPackage.PluginContainer.Resolve<ICommand>("ESGNextGenCommand");
            // The privilege check runs before the payload check, so a caller without the privilege
            // gets 401 even when the body is empty.
            if (!await command.HasPrivilege())
            {
                return StatusCode(401);
            }

            // A missing body leaves payload null and gets a 400 with a fixed message instead of
            // reaching the business layer.
            if (payload == null)
            {
                return BadRequest("Payload is required.");
            }

            var result = esgNextGenBusiness.SubmitDossier(payload);
            return Ok(result);
        }

        [HttpGet("getAllSubGetways")]
        public async Task<IActionResult> GetAllSubGetwaysAsync()
        {
            ICommand command = PluginPackage.PluginContainer.Resolve<ICommand>("ESGNextGenCommand");
            if (!await command.HasPrivilege())
            {
                return StatusCode(401);
            }

            var result = esgNextGenBusiness.GetSubmissionGateways();
            return Ok(result);
        }

        /// <summary>
        ///  Get list of ESG record by core id
        /// </summary>
        /// <param name="coreId">DMS coreId</param>
        [HttpGet("getESGDetail/{coreId}")]
        public async Task<IActionResult> GetAllSubGetwaysAsync(string coreId)
        {
            ICommand command = PluginPackage.PluginContainer.Resolve<ICommand>("ESGNextGenCommand");
            if (!await command.HasPrivilege())
            {
                return StatusCode(401);
            }

            // This overload has the same name as the parameterless one but a different route. It
            // takes coreId from the URL segment and returns the single ESGNextGenSubmission that
            // the business layer gives for it.
            ESGNextGenSubmission result = esgNextGenBusiness.GetSubmissionGateways(coreId);
            return Ok(result);
        }

        [HttpPost("getACK3")]
        public async Task<IActionResult> DownloadACK3Async(ACK3RequestModel model)
        {
            ICommand command = PluginPackage.PluginContainer.Resolve<ICommand>("ESGNextGenCommand");
            if (!await command.HasPrivilege())
            {
                return StatusCode(401);
            }

            // The request model is passed to the business layer unchecked, and the download result
            // is wrapped in Ok like the other actions.
            var result = esgNextGenBusiness.DownloadACK3(model);
            return Ok(result);
        }

        /// <summary>
        /// Get all Region and Dossier type from change setting
        /// </summary>
        [HttpPost("getAllSubmitFdaConfigs")]
        public async Task<IActionResult> GetAllSubmitFdaConfigs()
        {
            // Four configuration lists are read by their setting keys and returned as one
            // anonymous object. The property names, including the lowercase dms, become the JSON
            // field names. No command privilege check is made before these lists are read.
            var result = new
            {
                Region = esgNextGenBusiness.GetConfigList("SubmitToFDA.Region"),
                DossierType = esgNextGenBusiness.GetConfigList("SubmitToFDA.DossierType"),
                NotSupportSubType = esgNextGenBusiness.GetConfigList("SubmitToFDA.NotSupportSubType"),
                dms = esgNextGenBusiness.GetConfigList("SubmissionGateway.DMS")
            };

            return Ok(result);
        }

    }
}
