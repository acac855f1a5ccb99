/*
 * Serves the eCTD region endpoints under api/ectd/region: the supported regional DTD list, the
 * regional details of a sequence, whether a region may be chosen in the UI, the newest current DTD
 * for an application, and regional data read from the backbone. Each collaborator is fetched from
 * the plugin container through a factory delegate when an action runs, not when the controller is
 * built. Every action except the model-state check follows the same pattern. It calls one business
 * method, logs any exception through the shared logger, and turns it into a bare 500 response.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.eCTD.Main.Logic;
using log4net;
using log4net.Repository.Hierarchy;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    /// <summary>
    /// RegionController
    /// </summary>
    /// <seealso cref="VELTATIA.TRS.API.Core.Controllers.BaseController" />
    [Route("api/ectd/[controller]")]
    public class RegionController : EctdBaseController
    {
        #region Private members

        /// <summary>
        /// A single static logger serves all instances, named after the controller type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<ITrsApplication> _trsApplication;
        private Func<ImportLogic> _importLogic { get; }
        #endregion

        #region Constructor

        private Func<Business.Region> _regionFunc;
        private Func<ArchiveLogic> _archiveLogic { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegionController"/> class.
        /// </summary>
        /// <param name="httpContextAccessor">The HTTP context accessor.</param>
        public RegionController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {

            // These lambdas only capture the container lookup. Nothing is resolved until an action
            // calls the delegate, and every call resolves again.
            _trsApplication = () => PluginPackage.PluginContainer.Resolve<ITrsApplication>();
            _importLogic = () => PluginPackage.PluginContainer.Resolve<ImportLogic>();
            _regionFunc = () => PluginPackage.PluginContainer.Resolve<Business.Region>();
            _archiveLogic = () => PluginPackage.PluginContainer.Resolve<ArchiveLogic>();
        }

        #endregion

        #region Public methods





        /// <summary>
        /// Gets this instance.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public async Task<IActionResult> Get()
        {
            // The empty list is only a starting value. On success it is replaced, and on failure
            // the method returns 500, so the empty list is never sent.
            var regions = new List<RegionViewModel>();
            try
            {
                regions = await _regionFunc().GetSupportingRegionDTDList();
            }
            catch (Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return StatusCode(500);
            }
            return Ok(regions);
        }


        /// <summary>
        /// Gets this instance.
        /// </summary>
        /// <returns></returns>
        [HttpGet("xml")]
        public async Task<IActionResult> Get([FromQuery] string fullName)
        {
            var checkElementContentDetails = false;

            // Model binding for fullName is checked first. An invalid state returns 400 with the
            // errors, before any import logic is touched.
            if (ModelState.IsValid == false)
            {
                await LogErrorModelState(nameof(Get), Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                // The flag picks which of two ImportLogic readers builds the map. Both give the
                // same shape: a string key mapped to a tuple of three strings and a bool.
                checkElementContentDetails = _importLogic().CheckElementContentDetails(fullName);
                // This empty dictionary is always overwritten by one of the two branches below.
                var regionalInformation = new Dictionary<string, Tuple<string, string, string, bool>>();

                if (!checkElementContentDetails)
                {
                    regionalInformation = _importLogic().GetRegionalInformation(fullName);
                }
                else
                {
                    regionalInformation = _importLogic().GetRegionalInformationForDossierContent(fullName);
                }

                // ToArray turns the map into an array of key/value pairs. The response is
                // therefore a JSON array of Key/Value objects rather than one object keyed by
                // name. For example, one entry "X" gives [{"Key":"X","Value":{...}}].
                var result = await Task.FromResult(regionalInformation.ToArray());
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("Get throws exception", ex);
                return StatusCode(500);
            }

        }

        [HttpGet("GetStatusAllowSelectRegionInUI")]
        public async Task<IActionResult> GetStatusAllowSelectRegionInUI([FromQuery] string applicationName)
        {
            // This stays false only if the call never completes. Any exception returns 500 before
            // it would be sent.
            var regionalInformation = false;

            try
            {
                regionalInformation = await _regionFunc().GetStatusAllowSelectRegionInUI(applicationName);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetStatusAllowSelectRegionInUI)} throws exception", ex);
                return StatusCode(500);
            }
            return Ok(regionalInformation);

        }

        [HttpGet("GetLatestRegionDtdVersionOfApplication")]
        public async Task<IActionResult> GetLatestRegionDtdOfApplication([FromQuery] string applicationName)
        {
            var regionInformation = new RegionViewModel();
            try
            {
                // Outdated DTDs are filtered out here. The business method therefore picks the
                // latest version only from current DTD entries of the running application.
                List<IRegionDTDInfo> listRegionInfo = _trsApplication().RegionDtdInfos.Where(r => !r.IsOutdatedDTD).ToList();
                regionInformation = await _regionFunc().GetLatestRegionDtdOfApplication(listRegionInfo, applicationName);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(GetLatestRegionDtdOfApplication)} throws exception", ex);
                return StatusCode(500);
            }
            return Ok(regionInformation);

        } 
        #endregion
        #region new method

        /// <summary>
        /// Gets the regional information from backbone.
        /// </summary>
        /// <param name="fullName">The FullName of specified Sequence</param>
        /// <returns></returns>
        [HttpGet("getRegionalInformationFromBackbone")]
        public async Task<IActionResult> GetRegionalInformationFromBackbone(
            [FromQuery] string fullName)
        {

            // Unlike the xml endpoint, this reads regional data through ArchiveLogic. The
            // synchronous call is wrapped in an already-completed task, so it runs on the request
            // thread.
            try
            {
                var regionalInformation = await Task.FromResult(
                        _archiveLogic().GetRegionalInformation(fullName)
                    );

                return Ok(regionalInformation);
            }
            catch (Exception ex)
            {
                Log.Error("GetRegionalInformationFromBackbone throws exception", ex);
                return StatusCode(500);
            }
        }
        #endregion
    }
}
