/*
 * HTTP endpoints for reading and changing folder mappings, file tags and separator settings. Each
 * action gets a business object from the plugin container through a factory delegate, awaits one
 * call on it, and returns the result as 200 OK. Any exception is logged and turned into a bare
 * 500. The add and modify actions first run a validation check on the same object, and return 400
 * if it fails.
 */
using System;
using System.Threading.Tasks;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    /// <summary>
    /// The [controller] token drops the "Controller" suffix, so these routes sit under
    /// api/ectd/ElnerenFolderMapping.
    /// </summary>
    [Route("api/ectd/[controller]")]
    public class ElnerenFolderMappingController : EctdBaseController
    {
        /// <summary>
        /// One static logger, named after this class, is shared by every instance and request.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private Func<ELNERENFolderMapping> _elnerenFolderMappingFunc;

        public ElnerenFolderMappingController(IHttpContextAccessor httpContextAccessor)
            : base(httpContextAccessor)
        {
            // The lambda resolves from the container each time it is invoked, not when the
            // controller is built. So ELNERENFolderMapping must be registered by the first
            // request, and each action gets whatever instance the container returns at that
            // moment.
            _elnerenFolderMappingFunc = () => PluginPackage.PluginContainer.Resolve<ELNERENFolderMapping>();
        }

        /// <summary>
        /// Answers GET on api/ectd/ElnerenFolderMapping/file-tags.
        /// </summary>
        [HttpGet("file-tags")]
        public async Task<IActionResult> GetAllFileTags()
        {
            try
            {
                var data = await _elnerenFolderMappingFunc().GetAllFileTags();
                return Ok(data);
            }
            catch (Exception exception)
            {
                Log.Error("GetAllFileTags throw error: ", exception);
                // Any failure, including one thrown during validation, ends as a 500 with no
                // body; the details go to the log only.
                return StatusCode(500);
            }
        }

        /// <summary>
        /// With no template, this takes a plain GET on the controller's base route.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> GetAllFolderMapping()
        {
            try
            {
                var data = await _elnerenFolderMappingFunc().GetAllFolderMapping();
                return Ok(data);
            }
            catch (Exception exception)
            {
                Log.Error("GetAllFolderMapping throw error: ", exception);
                return StatusCode(500);
            }
        }

        [HttpGet("separators")]
        public async Task<IActionResult> GetAllSeparators()
        {
            try
            {
                var data = await _elnerenFolderMappingFunc().GetAllSeparators();
                return Ok(data);
            }
            catch (Exception exception)
            {
                Log.Error("GetAllSeparators throw error: ", exception);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The bool from the business call goes back in the 200 body, so a false result still
        /// arrives as 200 OK rather than an error status.
        /// </summary>
        [HttpPut("update-separator-config")]
        public async Task<IActionResult> UpdateSeparatorConfig([FromBody] ConfigModel separatorModel)
        {
            try
            {
                bool result = await _elnerenFolderMappingFunc().UpdateSeparatorConfig(separatorModel);
                return Ok(result);
            }
            catch (Exception exception)
            {
                Log.Error("UpdateSeparatorConfig throw error: ", exception);
                return StatusCode(500);
            }
        }

        [HttpPost]
        public async Task<IActionResult> AddNewElnerenFolderMapping([FromBody] ConfigModel configModel)
        {
            try
            {
                // The object is resolved once and kept, so the validation and the add below run on
                // the same instance.
                ELNERENFolderMapping elnerenFolderMapping = _elnerenFolderMappingFunc();
                // A true result from ValidateELNERENSetting means the request is refused with 400
                // before anything is added. New passes an empty name because no existing mapping
                // is being replaced.
                if (elnerenFolderMapping.ValidateELNERENSetting(ELNERENFolderMapping.Operation.New, string.Empty, configModel))
                {
                    return BadRequest();
                }
                var result = await elnerenFolderMapping.AddNewElnerenFolderMapping(configModel);
                return Ok(result);
            }
            catch (Exception exception)
            {
                Log.Error("AddNewElnerenFolderMapping throw error: ", exception);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The name comes from the last URL segment. For example, DELETE
        /// api/ectd/ElnerenFolderMapping/abc passes "abc". Whatever the business call returns is
        /// sent back as 200.
        /// </summary>
        [HttpDelete("{name}")]
        public async Task<IActionResult> DeleteElnerenFolderMapping(string name)
        {
            try
            {
                var result = await _elnerenFolderMappingFunc().DeleteElnerenFolderMapping(name);
                return Ok(result);
            }
            catch (Exception exception)
            {
                Log.Error("DeleteElnerenFolderMapping throw error: ", exception);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The file tag title is taken from the path segment after invalid-file-tag-name/.
        /// </summary>
        [HttpGet("invalid-file-tag-name/{fileTagTitle}")]
        public async Task<IActionResult> GetInvalidFileTagName(string fileTagTitle)
        {
            try
            {
                var result = await _elnerenFolderMappingFunc().GetInvalidFileTagName(fileTagTitle);
                return Ok(result);
            }
            catch (Exception exception)
            {
                Log.Error("GetInvalidFileTagName throw error: ", exception);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The route segment names the existing mapping to change, and the new settings come from
        /// the JSON body.
        /// </summary>
        [HttpPut("{selectedConfigName}")]
        public async Task<IActionResult> ModifyElnerenFolderMapping([FromBody] ConfigModel configModel, string selectedConfigName)
        {
            try
            {
                ELNERENFolderMapping elnerenFolderMapping = _elnerenFolderMappingFunc();
                // Unlike New, Modify passes the selected name, so the validation can compare
                // against the mapping being replaced.
                if (elnerenFolderMapping.ValidateELNERENSetting(ELNERENFolderMapping.Operation.Modify, selectedConfigName, configModel))
                {
                    return BadRequest();
                }
                // The selected name goes along with the new settings, so the business call can
                // find the mapping that is being changed.
                var result = await elnerenFolderMapping.ModifyElnerenFolderMapping(configModel, selectedConfigName);
                return Ok(result);
            }
            catch (Exception exception)
            {
                Log.Error("ModifyElnerenFolderMapping throw error: ", exception);
                return StatusCode(500);
            }
        }
    }
}
