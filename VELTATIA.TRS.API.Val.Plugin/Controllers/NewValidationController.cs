namespace VELTATIA.TRS.API.Val.Plugin.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using VELTATIA.TRS.API.Val.Plugin.Business;
    using VELTATIA.TRS.API.Val.Plugin.Business.Commands;
    using VELTATIA.TRS.API.Val.Plugin.Models;
    using log4net;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using global::Unity;

    [Route("api/val/[controller]")]
    public class NewValidationController : ValBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<RegionLogic> _regionLogicFunc;
        private Func<ValJobManager> _valJobManagerFunc;

        public NewValidationController(IHttpContextAccessor httpContextAccessor)
            : base(httpContextAccessor)
        {
            _regionLogicFunc = () => PluginPackage.PluginContainer.Resolve<RegionLogic>();
            _valJobManagerFunc = () => PluginPackage.PluginContainer.Resolve<ValJobManager>();
        }

        /// <summary>
        /// Gets the data dictionary from backbone.
        /// </summary>
        /// <param name="fullName">The full name.</param>
        /// <returns></returns>
        [HttpGet]
        [Route("{GetDtdFromBackbone}")]
        public async Task<IActionResult> GetDtdFromBackbone([FromQuery] string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
            {
                await LogErrorModelState(nameof(GetDtdFromBackbone), Log, ModelState);
                return BadRequest(ModelState);
            }

            var cmd = PluginPackage.PluginContainer.Resolve<ICommand>("ValNewValidationCommandService");
            if (!await cmd.HasPrivilege())
            {
                return Unauthorized();
            }

            try
            {
                Tuple<string, string, string, bool> regionInformationForDossierContent = null;
                var resultCheckDossierContent = await _regionLogicFunc().CheckElementContentDetails(fullName);
                if (resultCheckDossierContent.Item1)
                {
                    regionInformationForDossierContent = await _regionLogicFunc().GetRegionalInformationForDossierContent(resultCheckDossierContent.Item2);
                }
                else
                {
                    regionInformationForDossierContent = await _regionLogicFunc().GetRegionalInformationFromBackbone(fullName);
                }

                return Ok(regionInformationForDossierContent);
            }
            catch (Exception ex)
            {
                Log.Error("GetDtdFromBackbone throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        public async Task<IActionResult> Get()
        {
            var cmd = PluginPackage.PluginContainer.Resolve<ICommand>("ValNewValidationCommandService");
            if (!await cmd.HasPrivilege())
            {
                return Unauthorized();
            }

            List<RegionViewModel> listRegionViewModel = new List<RegionViewModel>();

            try
            {
                listRegionViewModel = await _regionLogicFunc().GetSupportingRegionDTDList();
            }
            catch (Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return StatusCode(500);
            }

            return Ok(listRegionViewModel);

        }

        [HttpPost]
        public async Task<IActionResult> Post([FromBody] ValidationJobModel jobQueue)
        {
            if (!ModelState.IsValid)
            {
                await LogErrorModelState(nameof(Post), Log, ModelState);
                return BadRequest(ModelState);
            }

            var cmd = PluginPackage.PluginContainer.Resolve<ICommand>("ValNewValidationCommandService");
            if (!await cmd.HasPrivilege())
            {
                return Unauthorized();
            }

            try
            {
                var result = await _valJobManagerFunc().CreateJob(jobQueue);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("Post throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("GetDisplayValidationReport/{region}/{dtdVersion}")]
        public async Task<IActionResult> GetDisplayValidationReport(string region, string dtdVersion)
        {
            var cmd = PluginPackage.PluginContainer.Resolve<ICommand>("ValNewValidationCommandService");
            if (!await cmd.HasPrivilege())
            {
                return Unauthorized();
            }

            if (string.IsNullOrEmpty(region) || string.IsNullOrEmpty(dtdVersion))
            {
                await LogErrorModelState(nameof(GetDisplayValidationReport), Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                var displayReport = await _valJobManagerFunc().GetDisplayValidationReport(region, dtdVersion);

                return Ok(displayReport);
            }
            catch (Exception ex)
            {
                Log.Error("GetDisplayValidationReport throws exception", ex);
                return StatusCode(500);

            }
        }

        [HttpGet]
        [Route("previewJob/{jobKey}")]
        public async Task<IActionResult> GetPreviewJob(long jobKey)
        {
            var cmd = PluginPackage.PluginContainer.Resolve<ICommand>("ValNewValidationCommandService");
            if (!await cmd.HasPrivilege())
            {
                return Unauthorized();
            }

            if (jobKey < 0)
            {
                await LogErrorModelState(nameof(GetPreviewJob), Log, ModelState);
                return BadRequest(ModelState);
            }

            ObjectResult content = await Task.Run<ObjectResult>(() =>
            {
                try
                {
                    return Ok(_valJobManagerFunc().GetPreviewJob(jobKey));
                }
                catch (Exception ex)
                {
                    Log.Error("GetPreviewJob throws exception", ex);
                    return StatusCode(500, null);
                }

            });
            // A success is wrapped again in Ok, as the report preview does; a failure keeps its
            // status code.
            return content is OkObjectResult ? Ok(content) : content;
        }
    }
}
