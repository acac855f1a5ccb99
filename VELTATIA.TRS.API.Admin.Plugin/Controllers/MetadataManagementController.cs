/*
 * Lets admins read and maintain metadata lists: the names of manageable metadata, the values under
 * one name, and the creation, update or deletion of a single value. Each action resolves a new
 * MetadataManagement object from the plugin container and uses it inside a using block. The object
 * is disposed only after its awaited call completes. The business result is returned with 200, and
 * exceptions are logged and handed to the base InternalServer helper to build the response.
 */
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.WCF.DB.Objects;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers
{
    [Route("api/admin/[controller]")]
    public class MetadataManagementController : AdminBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);
        /// <summary>
        /// Factory invoked once per action, so no MetadataManagement instance is shared between
        /// requests.
        /// </summary>
        private Func<MetadataManagement> _metadataManagementFunc;
        public MetadataManagementController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _metadataManagementFunc = () => PluginPackage.PluginContainer.Resolve<MetadataManagement>();
        }

        [HttpGet("manageableMetadataName")]
        public async Task<IActionResult> GetManageableMetadataName()
        {
            try
            {
                // The empty sequence only fixes the declared type; the awaited result always
                // replaces it unless an exception jumps to the catch.
                IEnumerable<DescriptiveObject> result = Enumerable.Empty<DescriptiveObject>();
                // The using scope encloses the await, so the service lives until the call's result
                // is available.
                using (var metadataService = _metadataManagementFunc())
                {
                    result = await metadataService.LoadMetadataName();
                }
                return Ok(result);

            }
            catch (Exception ex)
            {
                Log.Error("GetManageableMetadataName throws exception", ex);
                return base.InternalServer(ex);
            }
        }

        /// <summary>
        /// This single-parameter route catches any other one-segment GET. The literal
        /// manageableMetadataName route still wins because literal segments rank above parameters.
        /// </summary>
        [HttpGet("{metadataName}")]
        public async Task<IActionResult> GetMetadataListByName(String metadataName)
        {
            try
            {
                IEnumerable<MetaData> result = Enumerable.Empty<MetaData>();
                using (var metadataService = _metadataManagementFunc())
                {
                    result = await metadataService.LoadMetadataValues(metadataName);
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("GetMetadataListByName throws exception", ex);
                return base.InternalServer(ex);
            }
        }

        [HttpPost("CreateMetadataValue")]
        public async Task<IActionResult> CreateMetadataMaster([FromBody] MetaData md)
        {
            try
            {
                MetaData? result = null;
                using (var metadataService = _metadataManagementFunc())
                {
                    // Only MetadataName and MetadataValue of the posted object reach the business
                    // layer. A missing body makes md null, and the resulting exception goes to the
                    // catch.
                    result = await metadataService.CreateMetadataMaster(md.MetadataName, md.MetadataValue);
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("CreateMetadataMaster throws exception", ex);
                return base.InternalServer(ex);
            }
        }


        [HttpPost("UpdateMetadataValue")]
        public async Task<IActionResult> UpdateMetadataValue([FromBody] MetaData changedData)
        {
            try
            {
                var result = false;
                using (var metadataService = _metadataManagementFunc())
                {
                    // The bool from the business layer is sent back with 200 whether it is true or
                    // false; it is never mapped to an error status.
                    result = await metadataService.UpdateMetadataValue(changedData);
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("UpdateMetadataValue throws exception", ex);
                return base.InternalServer(ex);
            }
        }


        /// <summary>
        /// Deletion uses POST with the key in the route rather than HTTP DELETE.
        /// </summary>
        [HttpPost("DeleteMetadataValue/{metadataKey}")]
        public async Task<IActionResult> DeleteMetadataValue(Int64 metadataKey)
        {
            try
            {
                var result = false;
                using (var metadataService = _metadataManagementFunc())
                {
                    result = await metadataService.DeleteMetadataValue(metadataKey);
                }
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("UpdateMetadataValue throws exception", ex);
                return base.InternalServer(ex);
            }

        }




    }
}
