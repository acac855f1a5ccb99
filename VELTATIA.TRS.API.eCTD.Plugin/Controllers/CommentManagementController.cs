using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.Common.Core.Logic;
using log4net;
using Unity;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    /// <summary>
    ///  This provides the services for CommentManagement.
    /// </summary>
    [Route("api/ectd/[controller]")]
    public class CommentManagementController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<CommentManagement> _commentManagementFunc;

        public CommentManagementController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _commentManagementFunc = () => PluginPackage.PluginContainer.Resolve<CommentManagement>();
        }
        [HttpGet("status-list")]
        public async Task<IActionResult> GetStatusList()
        {
            try
            {
                CustomStatusCollection statusList = await _commentManagementFunc().GetStatusList();
                return Ok(statusList);
            }
            catch (Exception ex)
            {
                Log.Error("GetStatusList throws exception", ex);
                return StatusCode(500);
            }
        }
        [HttpGet("type-list")]
        public async Task<IActionResult> GetTypeList()
        {
            try
            {
                CustomStatusCollection statusList = await _commentManagementFunc().GetTypeList();
                return Ok(statusList);
            }
            catch (Exception ex)
            {
                Log.Error("GetTypeList throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost("save-type/{typeName}")]
        public async Task<IActionResult> SaveType(string typeName)
        {
            try
            {
                object result = await _commentManagementFunc().SaveType(typeName);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("SaveType throws exception", ex);
                return StatusCode(500);
            }
        }
        [HttpDelete("delete-type/{typeName}")]
        public async Task<IActionResult> DeleteType(string typeName)
        {
            try
            {
                object result = await _commentManagementFunc().DeleteType(typeName);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("DeleteType throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet("is-type-used/{typeName}")]
        public async Task<IActionResult> IsTypeUsed(string typeName)
        {
            try
            {
                object result = await _commentManagementFunc().IsTypeUsed(typeName);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("IsTypeUsed throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPut("update-type/{oldTypeName}/{newTypeName}")]
        public async Task<IActionResult> UpdateType(string oldTypeName, string newTypeName)
        {
            try
            {
                object result = await _commentManagementFunc().UpdateType(oldTypeName, newTypeName);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("UpdateType throws exception", ex);
                return StatusCode(500);
            }
        }
        [HttpDelete("delete-status/{statusName}")]
        public async Task<IActionResult> DeleteStatus(string statusName)
        {
            try
            {
                object result = await _commentManagementFunc().DeleteStatus(statusName);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("DeleteStatus throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet("is-status-used/{statusName}")]
        public async Task<IActionResult> IsStatusUsed(string statusName)
        {
            try
            {
                object result = await _commentManagementFunc().IsStatusUsed(statusName);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("IsStatusUsed throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPut("update-status/{oldStatusName}/{newStatusName}")]
        public async Task<IActionResult> UpdateStatus(string oldStatusName, string newStatusName)
        {
            try
            {
                object result = await _commentManagementFunc().UpdateStatus(oldStatusName, newStatusName);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("UpdateStatus throws exception", ex);
                return StatusCode(500);
            }
        }
        [HttpPost("save-status/{statusName}")]
        public async Task<IActionResult> SaveStatus(string statusName)
        {
            try
            {
                object result = await _commentManagementFunc().SaveStatus(statusName);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("SaveStatus throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet("is-type-system/{typeName}")]
        public async Task<IActionResult> IsTypeSystem(string typeName)
        {
            try
            {
                bool result = await _commentManagementFunc().IsTypeSystem(typeName);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("IsTypeSystem throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpGet("is-status-system/{statusName}")]
        public async Task<IActionResult> IsStatusSystem(string statusName)
        {
            try
            {
                bool result = await _commentManagementFunc().IsStatusSystem(statusName);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error("IsStatusSystem throws exception", ex);
                return StatusCode(500);
            }
        }
    }
}
