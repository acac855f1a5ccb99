/*
 * Maintains comment types and statuses under api/CommentManagement: it lists both, adds, renames
 * and deletes entries, and reports whether an entry is in use or is a system entry. Every action
 * forwards its route values to the one injected CommentManagement instance, awaits it and wraps
 * what comes back in a 200 response. All but the two list actions and the two is-system actions
 * also pass the CommonLocalizer inherited from BaseController. The list actions reshape each item
 * into an anonymous object of six fields before serialising, and any exception is logged with the
 * action's name and answered with status 500.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.Common.Core.Logic;

namespace VELTATIA.TRS.API.Core.Controllers
{
    /// <summary>
    /// The [controller] token makes the base route api/CommentManagement, and each action's
    /// template is appended to it, e.g. api/CommentManagement/status-list.
    /// </summary>
    [Route("api/[controller]")]
    public class CommentManagementController : BaseController
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Returns the instance passed to the constructor each time it is called, so all actions of
        /// one controller work on the same object.
        /// </summary>
        private Func<CommentManagement> _commentManagementFunc;
        public CommentManagementController(IHttpContextAccessor httpContextAccessor, CommentManagement commentManagement) : base(httpContextAccessor)
        {
            _commentManagementFunc = () => commentManagement;
        }

        /// <summary>
        /// Get Status List
        /// </summary>
        /// <returns></returns>
        [HttpGet("status-list")]
        public async Task<IActionResult> GetStatusList()
        {
            try
            {
                // Any item in the awaited list that is not a CustomStatus makes Cast throw
                // InvalidCastException, which yields a 500. The projection keeps only ID,
                // IsSystem, Name, StatusKey, StatusType and Description, and that fixes the JSON
                // shape sent to the client.
                var data = (await _commentManagementFunc().GetStatusList()).Cast<CustomStatus>().Select(x => new { x.ID, x.IsSystem, x.Name, x.StatusKey, x.StatusType, x.Description }).ToList();
                return Ok(data);
            }
            catch (Exception e)
            {
                Log.Error("GetStatusList throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Get Type List
        /// </summary>
        /// <returns></returns>
        [HttpGet("type-list")]
        public async Task<IActionResult> GetTypeList()
        {
            try
            {
                // Types go through the same CustomStatus cast and six-field projection as
                // statuses, so both lists reach the client in one shape.
                var data = (await _commentManagementFunc().GetTypeList()).Cast<CustomStatus>().Select(x => new { x.ID, x.IsSystem, x.Name, x.StatusKey, x.StatusType, x.Description }).ToList();
                return Ok(data);
            }
            catch (Exception e)
            {
                Log.Error("GetTypeList throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Save Type
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        [HttpPost("save-type/{typeName}")]
        public async Task<IActionResult> SaveType(string typeName)
        {
            try
            {
                // No validation happens here. The route value goes straight to SaveType with
                // CommonLocalizer, and its result is returned as the 200 body whatever it holds;
                // only an exception changes the status code.
                var result = await _commentManagementFunc().SaveType(typeName, CommonLocalizer);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("SaveType throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Delete Type
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        [HttpDelete("delete-type/{typeName}")]
        public async Task<IActionResult> DeleteType(string typeName)
        {
            try
            {
                // This action does not call IsTypeUsed or IsTypeSystem itself before deleting, so
                // a client that wants those checks must call is-type-used or is-type-system first.
                var result = await _commentManagementFunc().DeleteType(typeName, CommonLocalizer);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("DeleteType throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Is Type Used
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        [HttpGet("is-type-used/{typeName}")]
        public async Task<IActionResult> IsTypeUsed(string typeName)
        {
            try
            {
                // Answers over GET with whatever IsTypeUsed returns for the named type, passing
                // the same localizer as the write actions.
                var result = await _commentManagementFunc().IsTypeUsed(typeName, CommonLocalizer);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("IsTypeUsed throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Update Type
        /// </summary>
        /// <param name="oldTypeName"></param>
        /// <param name="newTypeName"></param>
        /// <returns></returns>
        [HttpPut("update-type/{oldTypeName}/{newTypeName}")]
        public async Task<IActionResult> UpdateType(string oldTypeName, string newTypeName)
        {
            try
            {
                // Both names come from consecutive path segments, e.g. PUT
                // api/CommentManagement/update-type/A/B passes oldTypeName "A" and newTypeName
                // "B". Their order decides which entry is renamed.
                var result = await _commentManagementFunc().UpdateType(oldTypeName, newTypeName, CommonLocalizer);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("UpdateType throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Delete Status
        /// </summary>
        /// <param name="statusName"></param>
        /// <returns></returns>
        [HttpDelete("delete-status/{statusName}")]
        public async Task<IActionResult> DeleteStatus(string statusName)
        {
            try
            {
                // Like DeleteType, this does not call IsStatusUsed or IsStatusSystem itself before
                // deleting.
                var result = await _commentManagementFunc().DeleteStatus(statusName, CommonLocalizer);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("DeleteStatus throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Is Status Used
        /// </summary>
        /// <param name="statusName"></param>
        /// <returns></returns>
        [HttpGet("is-status-used/{statusName}")]
        public async Task<IActionResult> IsStatusUsed(string statusName)
        {
            try
            {
                // A failure is logged and becomes a bare 500, as in every action here.
                var result = await _commentManagementFunc().IsStatusUsed(statusName, CommonLocalizer);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("IsStatusUsed throws exception", e);
                return StatusCode(500);
            }
           
        }

        /// <summary>
        /// Update Status
        /// </summary>
        /// <param name="oldStatusName"></param>
        /// <param name="newStatusName"></param>
        /// <returns></returns>
        [HttpPut("update-status/{oldStatusName}/{newStatusName}")]
        public async Task<IActionResult> UpdateStatus(string oldStatusName, string newStatusName)
        {
            try
            {
                // As with types, the old name is the first path segment and the new name the
                // second.
                var result = await _commentManagementFunc().UpdateStatus(oldStatusName, newStatusName, CommonLocalizer);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("UpdateStatus throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Save Status
        /// </summary>
        /// <param name="statusName"></param>
        /// <returns></returns>
        [HttpPost("save-status/{statusName}")]
        public async Task<IActionResult> SaveStatus(string statusName)
        {
            try
            {
                // Adds a status by the name in the path, mirroring SaveType for types.
                var result = await _commentManagementFunc().SaveStatus(statusName, CommonLocalizer);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("SaveStatus throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Is Type System
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        [HttpGet("is-type-system/{typeName}")]

        public async Task<IActionResult> IsTypeSystem(string typeName)
        {
            try
            {
                // Unlike the other single-name actions, the system checks receive only the name
                // and no localizer.
                var result = await _commentManagementFunc().IsTypeSystem(typeName);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("IsTypeSystem throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Is Status System
        /// </summary>
        /// <param name="statusName"></param>
        /// <returns></returns>
        [HttpGet("is-status-system/{statusName}")]

        public async Task<IActionResult> IsStatusSystem(string statusName)
        {
            try
            {
                // Returns IsStatusSystem's answer as the body of a 200 response.
                var result = await _commentManagementFunc().IsStatusSystem(statusName);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("IsStatusSystem throws exception", e);
                return StatusCode(500);
            }
        }
    }
}
