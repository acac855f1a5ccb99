/*
 * Serves GET requests under api/nees/cluster, returning the cluster names for a job type in sorted
 * order. Each request resolves a ClusterManager from the plugin container and picks the manager
 * that matches the login service's Service value.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Security.Interface;
using log4net;
using System.Reflection;
using Unity;
using VELTATIA.TRS.Job.Logic.Clustering;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq;

namespace VELTATIA.TRS.API.NeeS.Plugin.Controllers
{
    [Route("api/nees/[controller]")]
    public class ClusterController : NeeSBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<ClusterManager> ClusterManager { get; set; }
        private Func<ILoginService> GetLoginService { get; set; }

        public ClusterController(ILoginService loginService, IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            // Resolution happens each time the delegate is invoked, not once at construction.
            ClusterManager = () => PluginPackage.PluginContainer.Resolve<ClusterManager>();
            GetLoginService = () => loginService;
        }

        [HttpGet("{jobtype}")]
        public async Task<IActionResult> Get(string jobtype)
        {
            try
            {
                // Copying into an ArrayList allows an in-place sort with the default comparer.
                var result = new ArrayList(ClusterManager().GetClusterManager(GetLoginService().Service).GetClusterNames(jobtype));
                result.Sort();
                // The array is already computed; awaiting the completed task adds no asynchronous
                // work.
                return Ok(await Task.FromResult(result.ToArray()));
            }
            catch (Exception ex)
            {
                // Any failure is logged and answered with a bare 500 status.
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
