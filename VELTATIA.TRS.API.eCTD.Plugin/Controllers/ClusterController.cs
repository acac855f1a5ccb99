using System.Collections;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using log4net;
using Unity;

using VELTATIA.TRS.Common.Security.Interface;
using System;
using System.Linq;


namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    /// <summary>
    ///  This provides the services for ClusterManager.
    /// </summary>
    [Route("api/ectd/[controller]")]
    public class ClusterController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private System.Func<Job.Logic.Clustering.ClusterManager> ClusterManager    { get; set; }
        private System.Func<ILoginService>                       GetLoginService    { get; set; }


        public ClusterController(ILoginService loginService, IHttpContextAccessor httpContextAccessor)
            : base(httpContextAccessor)
        {
            ClusterManager = () => PluginPackage.PluginContainer.Resolve<Job.Logic.Clustering.ClusterManager>();
            GetLoginService = () => loginService;
        }

        /// <summary>
        /// Retrieves a list of ClusterManager names.
        /// </summary>
        /// <returns>A sorted list of ClusterManager names wrapped in an IActionResult.</returns>
        [HttpGet("{jobtype}")]
        public async Task<IActionResult> Get(string jobtype)
        {
            try
            {
                var clusterManagerNames = new ArrayList(ClusterManager().GetClusterManager(GetLoginService().Service).GetClusterNames(jobtype));
                clusterManagerNames.Sort();
                return Ok(await Task.FromResult(clusterManagerNames.ToArray()));
            }
            catch (System.Exception ex)
            {
                Log.Fatal("Post throws exception", ex);
                return StatusCode(500);
            }
        }

        [HttpPost]
        public void Post([FromBody] string value)
        {
        }

        [HttpPut("{id}")]
        public void Put(int id, [FromBody] string value)
        {
        }

        [HttpDelete("{id}")]
        public void Delete(int id)
        {
        }
    }
}
