namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Threading.Tasks;
    using VELTATIA.TRS.API.Core.Business;
    using VELTATIA.TRS.API.eCTD.Plugin.Business;
    using VELTATIA.TRS.API.eCTD.Plugin.Models;
    using log4net;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using global::Unity;

    [Route("api/ectd/[controller]")]
    public class AttributeMappingController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected readonly Lazy<FileBusiness> FileLogic;
        protected readonly Lazy<AttributeMapping> AttributeMappingLogic;

        public AttributeMappingController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            FileLogic = new Lazy<FileBusiness>(() => PluginPackage.PluginContainer.Resolve<FileBusiness>());
            AttributeMappingLogic = new Lazy<AttributeMapping>(() => PluginPackage.PluginContainer.Resolve<AttributeMapping>());
        }

        /// <summary>
        /// Gets a list of all DMS to eCTD attribute mappings.
        /// </summary>
        /// <returns>A list of NameValueModel</returns>
        [HttpGet("dms-ectd-mapping")]
        public async Task<IActionResult> GetAttributesMappingFromDMS([FromQuery] string driver, [FromQuery] string volume, [FromQuery] string objectId)
        {
            try
            {
                var file = await FileLogic.Value.GetFromObjectID(driver, volume, objectId);
                var allAttributeMapping = await AttributeMappingLogic.Value.GetMappingFromFile(file);

                List<NameValueModel> attributes = new List<NameValueModel>();
                foreach (object name in allAttributeMapping.Keys)
                {
                    attributes.Add(new NameValueModel { Name = name.ToString(), Value = allAttributeMapping[name]?.ToString() });
                }
                return Ok(attributes);
            }
            catch (Exception ex)
            {
                Log.Fatal($"GetAttributesMappingFromDMS throws exception", ex);
                return StatusCode(500);
            }
        }
    }
}
