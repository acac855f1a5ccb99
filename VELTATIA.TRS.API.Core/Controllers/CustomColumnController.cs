/*
 * Serves custom-column settings under api/dms/CustomColumn: the current columns, lookups that
 * narrow from driver to volume to document type to attribute, the caller's admin standing, and a
 * POST that applies a list of column changes. Most actions take the CustomColumn object from the
 * injected factory inside a using block and await one of its methods. They return that result
 * after the block has disposed the object. The base DmsBaseController receives the metadata
 * repository factory, and errors are logged and passed to the inherited HandleError.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
namespace VELTATIA.TRS.API.Core.Controllers
{
    [Route("api/dms/[controller]")]
    public class CustomColumnController : DmsBaseController
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Both factories return the instances given to the constructor rather than new ones on
        /// each call.
        /// </summary>
        protected Func<CustomColumn> GetCustomColumn { get; }
        protected Func<IServiceHelper> GetServiceHelper { get; }

        public CustomColumnController(IHttpContextAccessor httpContextAccessor, Func<IDmsMetaRepository> dmsMetaRepositoryFunc, CustomColumn customColumn, IServiceHelper serviceHelper) : base(httpContextAccessor, dmsMetaRepositoryFunc)
        {
            GetCustomColumn = () => customColumn;
            GetServiceHelper = () => serviceHelper;
        }

        [HttpGet]
        public async Task<IActionResult> GetCustomColumns()
        {
            try
            {
                List<DmsCustomColumnModel> result = null;
                // The using block disposes the CustomColumn when the await finishes, whether the
                // call returned or threw. result is declared outside the block so it survives it.
                using (CustomColumn customColumnLogic = GetCustomColumn())
                {
                    result = await customColumnLogic.GetCustomColumns();
                }
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("GetCustomColumns throw an error: ", e);
                return HandleError(e);
            }
        }

        [HttpGet("drivers")]
        public async Task<IActionResult> GetDrivers()
        {
            try
            {
                List<string> drivers = null;
                using (var customColumnLogic = GetCustomColumn())
                {
                    drivers = await customColumnLogic.GetDrivers();
                }
                return Ok(drivers);
            }
            catch (Exception e)
            {
                Log.Error("GetDrivers throw an error: ", e);
                return HandleError(e);
            }
        }

        [HttpGet("volumes")]
        public async Task<IActionResult> GetVolumes([FromQuery] string driverName)
        {
            try
            {
                List<string> volumes = null;
                using (var customColumnLogic = GetCustomColumn())
                {
                    // driverName comes from the query string, e.g. volumes?driverName=D. A missing
                    // parameter binds as null and is passed on unchanged.
                    volumes = await customColumnLogic.GetVolumes(driverName);
                }
                return Ok(volumes);
            }
            catch (Exception e)
            {
                Log.Error("GetVolumes throw an error: ", e);
                return HandleError(e);
            }
        }

        [HttpGet("doc-type")]
        public async Task<IActionResult> GetDocTypes([FromQuery] string driverName, [FromQuery]string volumeName)
        {
            try
            {
                List<string> result = null;
                using (var customColumnLogic = GetCustomColumn())
                {
                    // The lookups form a chain: volumes need a driver, document types need a
                    // driver and a volume, and attributes need all three.
                    result = await customColumnLogic.GetDocTypeAsync(driverName, volumeName);
                }
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("GetDocTypes throw an error: ", e);
                return HandleError(e);
            }
        }

        [HttpGet("attributes")]
        public async Task<IActionResult> GetAttributes([FromQuery] string driverName, [FromQuery]string volumeName, [FromQuery]string docTypeName)
        {
            try
            {
                List<string> result = null;
                using (var customColumnLogic = GetCustomColumn())
                {
                    result = await customColumnLogic.GetAttributesAsync(driverName, volumeName, docTypeName);
                }
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("GetAttributes throw an error: ", e);
                return HandleError(e);
            }
        }

        [HttpGet("user-priv")]
        public async Task<IActionResult> GetUserPriv()
        {
            try
            {
                // Reads the logged-in user from the service helper; if User is null, the member
                // access below throws and the catch answers through HandleError.
                var user = GetServiceHelper().LoginService.User;
                // There is no awaitable work here, and awaiting an already completed task keeps
                // the method async like the other actions without switching threads.
                await Task.CompletedTask;
                // The anonymous object yields two JSON fields: the user's name and isAdmin, taken
                // from user.IsAdmin().
                return Ok(new { user.Name, isAdmin = user.IsAdmin() });
            }
            catch (Exception e)
            {
                Log.Error("GetUserPriv throw an error: ", e);
                return HandleError(e);
            }
        }

        [HttpPost]
        public async Task<IActionResult> ApplyCustomColumnChanges([FromBody] List<DmsCustomColumnModel> dmsCustomColumnModels)
        {
            try
            {
                List<DmsCustomColumnModel> logs = null;
                using (var customColumnLogic = GetCustomColumn())
                {
                    // The whole list from the body is handed over in one call, and the list that
                    // comes back, named logs here, is sent back as the body.
                    logs = await customColumnLogic.ApplyCustomColumnChanges(dmsCustomColumnModels);
                }
                return Ok(logs);
            }
            catch (Exception e)
            {
                Log.Error("ApplyCustomColumnChanges throw an error: ", e);
                return HandleError(e);
            }
        }
    }
}
