/*
 * Admin HTTP endpoints under api/admin/AttributeMapping read, add, modify and delete attribute
 * mappings and the value mappings under them. Each action calls the factory delegate set in the
 * constructor to get an AttributeMappingBusiness from the plugin's Unity container, awaits the
 * matching business method and returns its result with 200 OK. Any exception is logged through
 * log4net and becomes a bare 500 with no body. The three value-mapping writes also take dms,
 * volume and docType query strings and URL-decode them before passing them on. Dispose clears the
 * delegate before base disposal.
 */
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.Common.Data.Domain;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;
using System.Web;
using Unity;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers
{
    /// <summary>
    /// The [controller] token takes the class name without its Controller suffix, so every route
    /// below starts with api/admin/AttributeMapping/.
    /// </summary>
    [Route("api/admin/[controller]")]
    public class AttributeMappingController : AdminBaseController
    {
        /// <summary>
        /// One static logger is shared by all instances; GetCurrentMethod().DeclaringType gives
        /// this controller's type, so entries are filed under its name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Holds a factory rather than an instance, so each call resolves again and the instance's
        /// lifetime follows the container's registration for the type.
        /// </summary>
        private Func<AttributeMappingBusiness> _attributeMappingsFunc;

        public AttributeMappingController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            // Resolution waits until an action runs, so the plugin container only has to be ready
            // when a request arrives, not when the controller is built.
            _attributeMappingsFunc = () => { return PluginPackage.PluginContainer.Resolve<AttributeMappingBusiness>(); };
        }

        [HttpGet]
        [Route("getAttributeMappingsByProduct/{productId}")]
        public async Task<IActionResult> GetAttributeMappingsByProduct(long productId)
        {
            try
            {
                // Resolved inside the try, so a failed resolution is logged and answered with 500
                // like any business error.
                AttributeMappingBusiness attributeMappingBusiness = _attributeMappingsFunc();

                var result = await attributeMappingBusiness.GetAttributeMappingsByProduct(productId);

                return Ok(result);
            }
            catch (Exception ex)
            {
                // The exception goes in as the second argument so log4net records its type and
                // stack trace; the message carries no request values such as productId.
                Log.Error($"AttributeMappingController throws exception", ex);
                // The client sees only the status code; the cause is in the log.
                return StatusCode(500);
            }
        }

        [HttpPost]
        [Route("add-attribute-mapping")]
        public async Task<IActionResult> AddAttributeMapping(VelvovoAttrmapping newMapping)
        {
            try
            {
                AttributeMappingBusiness attributeMappingBusiness = _attributeMappingsFunc();

                var result = await attributeMappingBusiness.AddAttributeMapping(newMapping);

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"AddAttributeMapping throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPut]
        [Route("modify-attribute-mapping")]
        public async Task<IActionResult> ModifyAttributeMapping(VelvovoAttrmapping updatedMapping)
        {
            try
            {
                AttributeMappingBusiness attributeMappingBusiness = _attributeMappingsFunc();

                var result = await attributeMappingBusiness.ModifyAttributeMapping(updatedMapping);

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"AddAttributeMapping throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpDelete]
        [Route("delete-attribute-mapping")]
        public async Task<IActionResult> DeleteAttributeMapping(long mapKey)
        {
            try
            {
                AttributeMappingBusiness attributeMappingBusiness = _attributeMappingsFunc();

                var result = await attributeMappingBusiness.DeleteAttributeMapping(mapKey);

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"AddAttributeMapping throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet]
        [Route("getValueMappingsByMapKey/{mapKey}")]
        public async Task<IActionResult> GetValueMappingsByMapKey(long mapKey)
        {
            try
            {
                AttributeMappingBusiness attributeMappingBusiness = _attributeMappingsFunc();

                var result = await attributeMappingBusiness.GetValueMappingsByMapKey(mapKey);

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"AttributeMappingController throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost]
        [Route("add-value-mapping")]
        public async Task<IActionResult> AddValueMapping([FromBody] VelvovoAttrvaluemapping newValueMap,
                                                         [FromQuery] string dms,
                                                         [FromQuery] string volume,
                                                         [FromQuery] string docType)
        {
            try
            {
                AttributeMappingBusiness attributeMappingBusiness = _attributeMappingsFunc();

                // Model binding has already decoded the query once, so this is a second decode:
                // dms=A%252FB binds as "A%2FB" and is passed on as "A/B", and a literal "+"
                // becomes a space. An absent parameter stays null.
                var result = await attributeMappingBusiness.AddValueMapping(newValueMap,
                                                                            HttpUtility.UrlDecode(dms),
                                                                            HttpUtility.UrlDecode(volume),
                                                                            HttpUtility.UrlDecode(docType));

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"AddValueMapping throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPut]
        [Route("modify-value-mapping")]
        public async Task<IActionResult> ModifyValueMapping([FromBody] VelvovoAttrvaluemapping updatedValueMap,
                                                            [FromQuery] string dms,
                                                            [FromQuery] string volume,
                                                            [FromQuery] string docType)
        {
            try
            {
                AttributeMappingBusiness attributeMappingBusiness = _attributeMappingsFunc();

                // Decodes the three query values the same way as AddValueMapping, so both routes
                // hand the business layer text in the same form.
                var result = await attributeMappingBusiness.ModifyValueMapping(updatedValueMap,
                                                                               HttpUtility.UrlDecode(dms),
                                                                               HttpUtility.UrlDecode(volume),
                                                                               HttpUtility.UrlDecode(docType));

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"ModifyValueMapping throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpDelete]
        [Route("delete-value-mapping")]
        public async Task<IActionResult> DeleteValueMapping([FromQuery] long deletedValueMapKey,
                                                            [FromQuery] string dms,
                                                            [FromQuery] string volume,
                                                            [FromQuery] string docType)
        {
            try
            {
                AttributeMappingBusiness attributeMappingBusiness = _attributeMappingsFunc();

                var result = await attributeMappingBusiness.DeleteValueMapping(deletedValueMapKey,
                                                                               HttpUtility.UrlDecode(dms),
                                                                               HttpUtility.UrlDecode(volume),
                                                                               HttpUtility.UrlDecode(docType));

                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"DeleteValueMapping throws exception", ex);
                return StatusCode(500);
            }
        }

        public override void Dispose()
        {
            // After this, an action on the same instance would throw NullReferenceException when
            // invoking the delegate, and its catch would turn that into a 500.
            _attributeMappingsFunc = null;
            base.Dispose();
        }
    }
}
