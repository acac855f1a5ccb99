/*
 * Exposes HTTP endpoints that read, add, change and remove three kinds of correspondence settings
 * (regular, first-doc and Tortenex), along with lookup lists used to build them. Each action hands
 * its bound model or query values to the injected CorrespondenceSettingBusiness and returns that
 * call's result with Ok, so storage and validation sit in the business class rather than here. The
 * first-doc and Tortenex lookups form a chain: volumes, then types for a volume path, then
 * subtypes (or units) narrowed by the earlier answers, so a client calls them in that order and
 * feeds each result into the next query. Modify actions take a model carrying both the old and the
 * new record and pass both on.
 */
using System;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.API.Viewer.Plugin.Filters.CorrespondenceSetting;
using VELTATIA.TRS.API.Viewer.Plugin.Models.CorrrespondenceSetting;
using VELTATIA.TRS.Common.PDF.Vlm;
using VELTATIA.TRS.Viewer.Administration.Entity;
using VELTATIA.TRS.Viewer.Entity.TortenexVault;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{
    /// <summary>
    /// Class-level permission filter applies to every action here; actions tagged HasFDLicense or
    /// HasTortenexLicense must also pass that licence check, while the other Tortenex actions are gated
    /// by the permission filter alone.
    /// </summary>
    [Route("api/viewer/[controller]")]
    [HasCorrespondenceSettingPermission]
    public class CorrespondenceSettingController : ViewerBaseController
    {
        /// <summary>
        /// Injected business service used by every action; the controller holds no other
        /// per-request state.
        /// </summary>
        CorrespondenceSettingBusiness _corresSetting;

        public CorrespondenceSettingController(IHttpContextAccessor httpContextAccessor, CorrespondenceSettingBusiness corresSetting) : base(httpContextAccessor)
        {
            _corresSetting = corresSetting;
        }


        /// <summary>
        /// GET api/viewer/CorrespondenceSetting/regular; only the class-level permission filter
        /// guards it.
        /// </summary>
        [HttpGet("regular")]
        public async Task<IActionResult> RegularCorrespondenceSettings()
        {
            try
            {
                // The awaited result is serialized into the response body as returned, with no
                // filtering or reshaping here.
                var corresSetting = await this._corresSetting.GetRegularCorres();

                return Ok(corresSetting);
            }
            catch (Exception e)
            {
                // Every action follows this pattern: any exception becomes a bare 500, so callers
                // see no distinction between bad input and server failure.
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Both the permission filter and HasFDLicense must pass before this body runs.
        /// </summary>
        [HttpGet("firstdoc")]
        [HasFDLicense]
        public async Task<IActionResult> FirstDocCorrespondenceSettings()
        {
            try
            {
                var corresSetting = await this._corresSetting.GetFirstDocCorres();

                return Ok(corresSetting);
            }
            catch (Exception e)
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Unlike the other Tortenex endpoints below, this read also requires a Tortenex licence.
        /// </summary>
        [HttpGet("tortenex")]
        [HasTortenexLicense]
        public async Task<IActionResult> TortenexCorrespondenceSettings()
        {
            try
            {
                var corresSetting = await this._corresSetting.GetTortenexConfigSettings();

                return Ok(corresSetting);
            }
            catch (Exception e)
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The model is bound from the request body; whatever AddRegularCorres yields goes back to
        /// the caller unchanged.
        /// </summary>
        [HttpPost("regular")]
        public async Task<IActionResult> AddRegularCorrespondenceSettings(RegularCorresModel model)
        {
            try
            {
                var settings = await this._corresSetting.AddRegularCorres(model);
                return Ok(settings);
            }
            catch (Exception e)
            {
                return StatusCode(500);
            }
        }

        [HttpPut("regular")]
        public async Task<IActionResult> ModifyRegularCorrespondenceSettings(ModifyRegularCorresModel model)
        {
            try
            {
                // Both records are forwarded as received; nothing here checks that OldCorres
                // matches a stored entry or that it differs from NewCorres.
                var settings = await this._corresSetting.ModifyRegularCorres(model.OldCorres, model.NewCorres);
                return Ok(settings);
            }
            catch (Exception e)
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// DELETE binds the model from the query string rather than the body, so each of its
        /// properties arrives as a separate query parameter.
        /// </summary>
        [HttpDelete("regular")]
        public async Task<IActionResult> DeleteRegularCorrespondenceSettings([FromQuery] RegularCorresModel model)
        {
            try
            {
                var settings = await this._corresSetting.DeleteRegularCorres(model);

                return Ok(settings);
            }
            catch (Exception e)
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// First step of the first-doc lookup chain; its volume paths are the values later passed
        /// as volumePath.
        /// </summary>
        [HttpGet("firstdoc-volumes")]
        [HasFDLicense]
        public async Task<IActionResult> GetFirstDocVolumes()
        {
            try
            {
                var vols = await _corresSetting.GetFirstDocVolumes();

                return Ok(vols);
            }
            catch (Exception e)
            {
                return StatusCode(500);
            }
        }

        [HttpGet("firstdoc-types")]
        [HasFDLicense]
        public async Task<IActionResult> GetFirstDocTypes([FromQuery] string volumePath)
        {
            try
            {
                // volumePath is forwarded as received; if the query parameter is absent, the null
                // it binds to goes straight to the business call.
                var types = await _corresSetting.GetFirstDocTypes(volumePath);

                return Ok(types);
            }
            catch (Exception e)
            {
                return StatusCode(500);
            }
        }

        [HttpGet("firstdoc-subtypes")]
        [HasFDLicense]
        public async Task<IActionResult> GetFirstDocSubTypes([FromQuery] string volumePath, [FromQuery] string type)
        {
            try
            {
                // Narrows by both volume and type, so a client needs the answers from the two
                // earlier lookups first.
                var types = await _corresSetting.GetFirstDocSubTypes(volumePath, type);

                return Ok(types);
            }
            catch (Exception e)
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// This second GetFirstDocTypes is told apart by its three parameters and serves the
        /// firstdoc-units route; its result comes from GetFirstDocUnits.
        /// </summary>
        [HttpGet("firstdoc-units")]
        [HasFDLicense]
        public async Task<IActionResult> GetFirstDocTypes([FromQuery] string volumePath, [FromQuery] string type, [FromQuery] string subtype)
        {
            try
            {
                var types = await _corresSetting.GetFirstDocUnits(volumePath, type, subtype);

                return Ok(types);
            }
            catch (Exception e)
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Adding a first-doc setting requires the licence, as do its modify and delete
        /// counterparts below.
        /// </summary>
        [HttpPost("firstdoc")]
        [HasFDLicense]
        public async Task<IActionResult> AddFirstDocCorres(FirstDocCorresModel model)
        {
            try
            {
                var corres = await this._corresSetting.AddFirstDocCorres(model);
                return Ok(corres);
            }
            catch (Exception e)
            {
                return StatusCode(500);
            }
        }


        [HttpPut("firstdoc")]
        [HasFDLicense]
        public async Task<IActionResult> ModifyFirstDocCorres(ModifyFDCorresModel model)
        {
            try
            {
                // Same old/new pair handling as the regular modify action, routed to the first-doc
                // business method.
                var corres = await this._corresSetting.ModifyFirstDocCorres(model.OldCorres, model.NewCorres);
                return Ok(corres);
            }
            catch (Exception e)
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Like the regular delete, the model comes from query parameters.
        /// </summary>
        [HttpDelete("firstdoc")]
        [HasFDLicense]
        public async Task<IActionResult> DeleteFirstDocCorres([FromQuery] FirstDocCorresModel model)
        {
            try
            {
                var settings = await this._corresSetting.DeleteFirstDocCorres(model);

                return Ok(settings);
            }
            catch (Exception e)
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// No licence attribute here, so a caller that only passes the permission filter can ask
        /// whether first-doc is supported before using the licensed first-doc routes.
        /// </summary>
        [HttpGet("is-firstdoc-supported")]
        public async Task<IActionResult> IsFirstDocSupported()
        {
            try
            {
                var flag = await this._corresSetting.IsFirstDocSupported();
                return Ok(flag);
            }
            catch (Exception e)
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Starts the Tortenex lookup chain, mirroring the first-doc volumes, types and subtypes
        /// sequence.
        /// </summary>
        [HttpGet("tortenex-volumes")]
        public async Task<IActionResult> GetTortenexVolumes()
        {
            try
            {
                var vols = await _corresSetting.GetTortenexVolumes();

                return Ok(vols);
            }
            catch (Exception e)
            {
                return StatusCode(500);
            }
        }

        [HttpGet("tortenex-types")]
        public async Task<IActionResult> GetTortenexTypes([FromQuery] string volumePath)
        {
            try
            {
                var types = await _corresSetting.GetTortenexTypes(volumePath);

                return Ok(types);
            }
            catch (Exception e)
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Needs a volumePath and type obtained from the two preceding Tortenex lookups.
        /// </summary>
        [HttpGet("tortenex-subtypes")]
        public async Task<IActionResult> GetTortenexSubTypes([FromQuery] string volumePath, [FromQuery] string type)
        {
            try
            {
                var types = await _corresSetting.GetTortenexSubTypes(volumePath, type);

                return Ok(types);
            }
            catch (Exception e)
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Classifications are requested by volume and url instead of the type and subtype pair the
        /// other Tortenex lookups use.
        /// </summary>
        [HttpGet("tortenex-classify")]
        public async Task<IActionResult> GetTortenexClassifications([FromQuery] string volume, [FromQuery] string url)
        {
            try
            {
                var types = await _corresSetting.GetTortenexClassifications(volume, url);

                return Ok(types);
            }
            catch (Exception e)
            {
                return StatusCode(500);
            }
        }

        [HttpPost("tortenex")]
        public async Task<IActionResult> AddTortenexCorres(CorrespondenceTortenex model)
        {
            try
            {
                // The posted CorrespondenceTortenex entity is handed straight to the business
                // layer without a separate request model.
                var corres = await this._corresSetting.AddTortenexConfigSetting(model);
                return Ok(corres);
            }
            catch (Exception e)
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Tortenex update and delete are POSTs on their own routes rather than PUT and DELETE on
        /// "tortenex", so their models are read from the request body.
        /// </summary>
        [HttpPost("tortenex-update")]
        public async Task<IActionResult> ModifyTortenexCorres(ModifyTortenexCorresModel model)
        {
            try
            {
                var corres = await this._corresSetting.ModifyTortenexConfigSetting(model.OldCorres, model.NewCorres);
                return Ok(corres);
            }
            catch (Exception e)
            {
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Unlike the regular and first-doc deletes, this one reads its model from the body.
        /// </summary>
        [HttpPost("tortenex-delete")]
        public async Task<IActionResult> DeleteTortenexCorres(CorrespondenceTortenex model)
        {
            try
            {
                var settings = await this._corresSetting.DeleteTortenexConfigSetting(model);

                return Ok(settings);
            }
            catch (Exception e)
            {
                return StatusCode(500);
            }
        }

        [HttpPost("tortenex-get-selected-values")]
        public async Task<IActionResult> TortenexGetSelectedValues(CorrespondenceTortenex model)
        {
            try
            {
                // Only Volume, Type, SubType and Classification are taken from the posted model;
                // any other fields it carries are ignored here.
                var selectedValues = await this._corresSetting.GetSelectedValues(model.Volume, model.Type, model.SubType, model.Classification);

                return Ok(selectedValues);
            }
            catch (Exception e)
            {
                return StatusCode(500);
            }
        }

        private static ILog _log = LogManager.GetLogger(typeof(UserManagementController));
    }
}
