using VELTATIA.TRS.API.eCTD.Plugin.Business;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class JobController : EctdBaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<JobQueue> _jobQueueBusiness;

        public JobController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _jobQueueBusiness = () => PluginPackage.PluginContainer.Resolve<JobQueue>();
        }

        [HttpGet]
        [Route("LogById/{jobId}")]
        public async Task<IActionResult> GetLogById(long jobId)
        {
            try
            {
                var builtIn = EctdLocalizer["Job.Option.Built.In"].Value;
                var result = await Task.FromResult(_jobQueueBusiness().GetAllLogsByJobId(jobId, builtIn));
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Fatal("GetLogById throws exception", ex);
                return InternalServer(ex);
            }

        }

        [HttpGet]
        [Route("IsJobAlreadyQueued/{appKey}/{submissionNumber}")]
        public async Task<IActionResult> IsJobAlreadyQueued(long appKey, string submissionNumber)
        {
            var result = await _jobQueueBusiness().IsJobAlreadyQueued(appKey, submissionNumber);
            return Ok(result);
        }

        [HttpGet]
        [Route("ErrorLeaf")]
        public async Task<IActionResult> GetProcessLogForErrorLeaf(
            [FromQuery] long appID,
            [FromQuery] long subID,
            [FromQuery] string leafID
        )
        {
            try
            {
                var result = await Task.FromResult(_jobQueueBusiness().GetProcessLogForErrorLeaf(appID, subID, leafID));
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Fatal("GetProcessLogForErrorLeaf throws exception", ex);
                return InternalServer(ex);
            }
        }

    }
}
