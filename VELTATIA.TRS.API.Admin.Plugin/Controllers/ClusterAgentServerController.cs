/*
 * Exposes cluster and agent-server administration as HTTP endpoints under
 * api/admin/ClusterAgentServer, forwarding each request to a ClusterAgentServer business object
 * that is fetched from the plugin container only when an action runs. Every action follows the
 * same shape: call one business method, return its value with 200, and on any exception log it and
 * answer with a bare 500. Most POST actions receive a name as a JSON string array and read only
 * its first element. The two agent-server write actions at the end first pass a privilege check
 * through a named ICommand and validate the body before the business object is touched.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Admin.Plugin.Business;
using VELTATIA.TRS.API.Admin.Plugin.Business.Commands;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Unity;

namespace VELTATIA.TRS.API.Admin.Plugin.Controllers
{
    /// <summary>
    /// The [controller] token becomes ClusterAgentServer, so for example Refresh is served at GET
    /// api/admin/ClusterAgentServer/Refresh.
    /// </summary>
    [Route("api/admin/[controller]")]
    public class ClusterAgentServerController : AdminBaseController
    {
        /// <summary>
        /// One logger per type, shared by all controller instances; every catch block below writes
        /// to it.
        /// </summary>
        private  static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Holds a factory, not an instance: each action asks the container again, so a failed
        /// resolution happens inside that action's try block and is logged and answered with 500.
        /// </summary>
        private Func<ClusterAgentServer> _clusterFunc;

        /// <summary>
        /// Only stores the factory; nothing is resolved during construction.
        /// </summary>
        public ClusterAgentServerController(IHttpContextAccessor httpContextAccessor):base(httpContextAccessor)
        {
            _clusterFunc = () =>
            {
                return PluginPackage.PluginContainer.Resolve<ClusterAgentServer>();
            };
        }

        [HttpGet, Route("Refresh")]
        public async Task<IActionResult> Refresh()
        {
            try
            {
                // Refresh runs synchronously here and Task.FromResult just wraps the finished
                // value, so the await completes at once; the same holds wherever Task.FromResult
                // appears below.
                var result = await Task.FromResult(_clusterFunc().Refresh());
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("Refresh throw error: ", e);
                return StatusCode(500);
            }
        }
        
        [HttpGet, Route("GetClusterAll")]
        public async Task<IActionResult> GetClusterAll()
        {
            try
            {
                // GetClusterAll returns a real task, so this await can yield while the lookup
                // runs.
                List<ClusterManagementModel> result = await _clusterFunc().GetClusterAll();
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("GetClusterAll throw error: ", e);
                return StatusCode(500);
            }
        }
        [HttpPost, Route("SearchCluster")]
        public async Task<IActionResult> SearchCluster([FromBody]string[] clusterName)
        {
            try
            {
                // Only the first element is used: a body of ["A","B"] searches for "A", while an
                // empty array or null array throws and ends in the 500 branch rather than a 400.
                List<ClusterManagementModel> result = await _clusterFunc().SearchCluster(clusterName[0]);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("GetClusterAll throw error: ", e);
                return StatusCode(500);
            }
        }
        
        [HttpPost, Route("GetClustersByAgentServerName")]
        public async Task<IActionResult> GetClustersByAgentServerName([FromBody] string[] agentServerName)
        {
            try
            {
                // Same first-element rule as SearchCluster; the agent-server name filters which
                // clusters come back.
                List<ClusterManagementModel> result = await _clusterFunc().GetClustersByAgentServerName(agentServerName[0]);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("GetClustersByAgentServerName throw error: ", e);
                return StatusCode(500);
            }
        }

        [HttpPost, Route("DeleteCluster")]
        public async Task<IActionResult> DeleteCluster([FromBody]string[] clusterName)
        {
            try
            {
                // The bool from DeleteClusterToDB is the response body, so a false result still
                // arrives as HTTP 200 and the client must read the body to tell success.
                bool result = await _clusterFunc().DeleteClusterToDB(clusterName[0]);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("DeleteCluster throw error: ", e);
                return StatusCode(500);
            }
        }

        [HttpPost, Route("SaveCluster")]
        public async Task<IActionResult> SaveCluster([FromBody]ClusterAgentServerModel clusterSave)
        {
            try
            {
                // The whole bound model is handed over unchanged; any validation of its fields is
                // left to SaveCluster.
                var result = await Task.FromResult(_clusterFunc().SaveCluster(clusterSave));
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("SaveCluster throw error: ", e);
                return StatusCode(500);
            }
        }

        [HttpPost, Route("AddClusterDefault")]
        public async Task<IActionResult> AddClusterDefault()
        {
            try
            {
                // Takes no request data; whatever AddCluster creates and returns becomes the 200
                // body.
                var result = await _clusterFunc().AddCluster();
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("AddClusterDefault throw error: ", e);
                return StatusCode(500);
            }
        }
        
        [HttpPut, Route("RenameCluster")]
        public async Task<IActionResult> RenameCluster([FromBody]ClusterAgentServerModel clusterRename)
        {
            try
            {
                // Only ClusterNameOld and ClusterNameNew are read from the model; a null body
                // makes the property access throw, which lands in the 500 branch.
                var result = await Task.FromResult(_clusterFunc().RenameCluster(clusterRename.ClusterNameOld,clusterRename.ClusterNameNew));
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("AddClusterDefault throw error: ", e);
                return StatusCode(500);
            }
        }
        
        [HttpPost, Route("AddClusterAgentServer")]
        public async Task<IActionResult> AddClusterAgentServer([FromBody]ClusterAgentServerModel clusterAgentServer)
        {
            try
            {
                var result = await Task.FromResult(_clusterFunc().AddClusterAgentServer(clusterAgentServer));
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("AddClusterAgentServer throw error: ", e);
                return StatusCode(500);
            }
        }
        
        [HttpPost, Route("DeleteClusterAgentServer")]
        public async Task<IActionResult> DeleteClusterAgentServer([FromBody]ClusterAgentServerModel clusterAgentServer)
        {
            try
            {
                // Removes one cluster/agent-server pairing identified by ClusterName and
                // AgentServerName; other model fields are ignored.
                var result = await Task.FromResult(_clusterFunc().DeleteClusterAgentServer(clusterAgentServer.ClusterName,clusterAgentServer.AgentServerName));
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("DeleteClusterAgentServer throw error: ", e);
                return StatusCode(500);
            }
        }

        [HttpPost, Route("GetClusterJobtype")]
        public async Task<IActionResult> GetClusterJobtype([FromBody]string[] clusterName)
        {
            try
            {
             
                 // Cluster name again comes from element 0 of the body array; the lookup is
                 // awaited as a real task.
                 var result = await _clusterFunc().GetJobTypeByClusterName(clusterName[0]);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("AddClusterAgentServer throw error: ", e);
                return StatusCode(500);
            }
        }
        
        /// <summary>
        /// The job type comes from the route and the cluster from the body, e.g. POST
        /// …/AddClusterJobtype/T1 with body ["C1"] calls AddClusterJobType("C1","T1").
        /// </summary>
        [HttpPost, Route("AddClusterJobtype/{jobType}")]
        public async Task<IActionResult> AddClusterJobtype([FromBody]string[] clusterName,string jobType)
        {
            try
            {
                var result = await Task.FromResult(_clusterFunc().AddClusterJobType(clusterName[0],jobType));
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("AddClusterAgentServer throw error: ", e);
                return StatusCode(500);
            }
        }
        
        [HttpPost, Route("DeleteClusterJobtype/{jobType}")]
        public async Task<IActionResult> DeleteClusterJobtype([FromBody]string[] clusterName,string jobType)
        {
            try
            {
                // Same pairing as AddClusterJobtype: route segment is the job type, body element 0
                // is the cluster.
                var result = await Task.FromResult(_clusterFunc().DeleteClusterJobType(clusterName[0],jobType));
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("AddClusterAgentServer throw error: ", e);
                return StatusCode(500);
            }
        }
        
        [HttpGet, Route("GetAgentServerAll")]
        public async Task<IActionResult> GetAgentServerAll()
        {
            try
            {
                var result = await _clusterFunc().GetAgentServerAll();
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("GetAgentServerAll throw error: ", e);
                return StatusCode(500);
            }
        }
        
        [HttpPost, Route("SearchAgentServer")]
        public async Task<IActionResult> SearchAgentServer([FromBody]string[] agentServerName)
        {
            try
            {
                // Returns the same ClusterManagementModel list type as the cluster searches,
                // filtered by the first agent-server name in the body.
                List<ClusterManagementModel> result = await _clusterFunc().SearchAgentServer(agentServerName[0]);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("GetClusterAll throw error: ", e);
                return StatusCode(500);
            }
        }
        
        [HttpPost, Route("GetAgentServerByClusterName")]
        public async Task<IActionResult> GetAgentServerByClusterName([FromBody] string[] clusterName)
        {
            try
            {
                List<ClusterManagementModel> result = await _clusterFunc().GetAgentServerByClusterName(clusterName[0]);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("GetAgentServerByClusterName throw error: ", e);
                return StatusCode(500);
            }
        }

        [HttpPost, Route("DeleteAgentServer")]
        public async Task<IActionResult> DeleteAgentServerByName([FromBody] string[] agentServerName)
        {
            // The privilege check runs before validation and outside the try block, so a caller
            // without privilege gets 401 even with a bad body, and an exception thrown by the
            // check is not turned into 500 by this method.
            bool hasPrivilege = await PluginPackage.PluginContainer.Resolve<ICommand>("ClusterManagementCommandService").HasPrivilege();
            if (!hasPrivilege)
            {
                return Unauthorized();
            }

            // Unlike the read actions, a null or empty array is caught up front and answered with
            // 400 carrying ModelState, after the base class logs it.
            if (agentServerName == null  || agentServerName.Length == 0)
            {
                await LogErrorModelState("DeleteAgentServerByName", Log, this.ModelState);
                return BadRequest(ModelState);
            }
            try
            {
                // Safe to index here because the guard above proved at least one element exists.
                var result = await _clusterFunc().DeleteAgentServerByName(agentServerName[0]);
                return Ok(result);
            }
            catch (Exception e)
            {
                Log.Error("DeleteAgentServerByName throw error: ", e);
                return StatusCode(500);
            }
        }
        
        [HttpPost, Route("AddAgentServer")]
        public async Task<IActionResult> AddAgentServer([FromBody] string[] agentServerName)
        {
            // Same named command and same ordering as DeleteAgentServerByName: privilege first,
            // then input validation.
            bool hasPrivilege = await PluginPackage.PluginContainer.Resolve<ICommand>("ClusterManagementCommandService").HasPrivilege();
            if (!hasPrivilege)
            {
                return Unauthorized();
            }

            if (agentServerName == null  || agentServerName.Length == 0)
            {
                await LogErrorModelState("AddAgentServer", Log, this.ModelState);
                return BadRequest(ModelState);
            }
            try
            {
                var result = await _clusterFunc().AddAgentServerToDB(agentServerName[0]);
                return Ok(result);
            }
            catch (VELTATIA.TRS.WCF.DB.Objects.CustomException e)
            {
                Log.Error("AddAgentServer throw error: ", e);
                return BadRequest(e.Message);
            }
            catch (Exception e)
            {
                Log.Error("AddAgentServer throw error: ", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Drops the factory so it is no longer reachable from this controller, then lets the base
        /// class finish disposal.
        /// </summary>
        public override void Dispose()
        {
            _clusterFunc = null;
            base.Dispose();
        }
    }
}
