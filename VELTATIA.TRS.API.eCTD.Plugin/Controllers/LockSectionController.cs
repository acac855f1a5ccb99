/*
 * Exposes endpoints that add, release and check section locks on nodes of a submission, each
 * delegating to a LockSectionBusiness object resolved from the plugin container at call time.
 * Responses are anonymous JSON objects carrying an isSucess or isLocked flag and a message. A
 * FormatException while adding a lock is answered with 200, the exception message and the node ids
 * the client should refresh, while any other failure is logged and returns 500 with generic text.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class LockSectionController : EctdBaseController
	{
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// A factory rather than an instance: each Invoke resolves a new LockSectionBusiness, so
        /// separate calls in one action may use different objects.
        /// </summary>
        private Func<LockSectionBusiness> _lockSectionBusiness;
        public LockSectionController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _lockSectionBusiness = () => PluginPackage.PluginContainer.Resolve<LockSectionBusiness>();
        }

        [HttpPost()]
        [Route("addlocksection/{appId}/{subId}")]
        public async Task<IActionResult> AddLockSection(long appId, long subId, [FromBody] List<long> nodeIds)
        {
            try
            {
                LockSectionBusiness lsb = _lockSectionBusiness.Invoke();
                bool rtn = lsb.AddLockSection(appId, subId, nodeIds);
                return Ok(new { isSucess = rtn, message = string.Empty });
            }
            catch (System.FormatException fex)
            {
                // The instance from the try block is out of scope here, so a new one is resolved
                // to compute the node ids to refresh.
                LockSectionBusiness lsb = _lockSectionBusiness.Invoke();
                List<long> refreshNodeIds = lsb.GetNodeIDToRefresh(appId, subId, nodeIds);
                return Ok(new { isSucess = false, message = fex.Message, nodeIdsToRefresh = refreshNodeIds});
            }
            catch (Exception ex)
            {
                // The error is logged only when Error level is enabled; the client always gets the
                // same fixed 500 text.
                if (Log.IsErrorEnabled)
                {
                    Log.Error("AddLockSection throws exception ", ex);
                }
                return StatusCode(500, "An unexpected error occurred.");
            }
        }

        [HttpPost()]
        [Route("releaselocksection/{appId}/{subId}/{releaseChildren}")]
        public async Task<IActionResult> ReleaseLockSection(long appId, long subId, bool releaseChildren, [FromBody] List<long> nodeIds)
        {
            try
            {
                LockSectionBusiness lsb = _lockSectionBusiness.Invoke();
                // releaseChildren comes from the route and is passed through unchanged.
                bool rtn = lsb.RemoveLockSection(appId, subId, nodeIds, releaseChildren);
                return Ok(new { isSucess = rtn, message = string.Empty });
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("ReleaseLockSection throws exception ", ex);
                }

                return StatusCode(500, "An unexpected error occurred.");
            }
        }

        [HttpPost()]
        [Route("checklocksection/{appId}/{subId}/{needRefresh}")]
        public async Task<IActionResult> CheckLockSection(long appId, long subId, bool needRefresh, [FromBody] List<long> nodeIds)
        {
            try
            {
                List<long> nodeIdsToRefresh = new List<long>();
                // The lock check and the refresh lookup each resolve their own instance; refresh
                // ids are computed only when needRefresh is true, otherwise an empty list is sent.
                if (_lockSectionBusiness.Invoke().IsSectionLockedByAnotherUser(nodeIds))
                {
                    if(needRefresh)
                    {
                        nodeIdsToRefresh = _lockSectionBusiness.Invoke().GetNodeIDToRefresh(appId, subId, nodeIds);
                    }
                    return Ok(new { isLocked = true, message = "This section is locked by another user", nodeIdsToRefresh = nodeIdsToRefresh});
                }
                // The unlocked response carries no nodeIdsToRefresh property at all.
                return Ok(new { isLocked = false, message = ""});
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("CheckLockSection throws exception ", ex);
                }

                return StatusCode(500, "An unexpected error occurred.");
            }
        }
    }
}
