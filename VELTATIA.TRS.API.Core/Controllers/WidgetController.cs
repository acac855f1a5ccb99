/*
 * Serves dashboard widget data from WidgetsBusiness under api/Widget: the current user's job queue
 * for a named tab, and processing times for each job type. The alias at the top selects the eCTD
 * plugin's JobqueueByTypeViewModel for the second result.
 */
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.Common.Data.Domain;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using JobqueueByTypeViewModel = VELTATIA.TRS.API.eCTD.Plugin.Models.JobqueueByTypeViewModel;


namespace VELTATIA.TRS.API.Core.Controllers
{
    [Route("api/[controller]")]
    public class WidgetController : BaseController
    {
        private readonly IConfiguration _config;
        /// <summary>
        /// Wraps the injected instance, so each call gets that same WidgetsBusiness.
        /// </summary>
        private Func<WidgetsBusiness> _widgetBusinessCore;

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public WidgetController(IHttpContextAccessor httpContextAccessor,
                                IConfiguration configuration,
                                WidgetsBusiness widgetBusinessCore)
                : base(httpContextAccessor)
        {
            _widgetBusinessCore = () => widgetBusinessCore;
            _config = configuration;
        }

        /// <summary>
        /// ASP.NET Core binds the token to the request's abort signal, and it is passed on to the
        /// business call. Any exception, including one raised by cancellation, is logged as fatal
        /// and answered through the base InternalServer.
        /// </summary>
        [HttpGet("my-job-queue")]
        public async Task<IActionResult> GetJobQueueResource([FromQuery] string tabName, CancellationToken token)
        {
            try
            {
                List<VelvovoJobqueue> jobQueueList = await _widgetBusinessCore().GetJobQueueResource(CurrentUser, tabName, token);
                return Ok(jobQueueList);
            }
            catch (Exception ex)
            {
                Log.Fatal("GetJobQueueResource throws exception", ex);
                return InternalServer(ex);
            }

        }

        /// <summary>
        /// Failures are logged and return a bare 500 with no body, unlike the job-queue action.
        /// </summary>
        [HttpGet("time-process-jobqueue-bytype")]
        public async Task<IActionResult> GetTimeProcessJobQueueByJobtype()
        {
            try
            {
                List<JobqueueByTypeViewModel> documentInfo = await _widgetBusinessCore().GetTimeProcessJobQueueByJobType();
                return Ok(documentInfo);
            }
            catch (Exception e)
            {
                Log.Error("GetTimeProcessJobQueueByJobtype throws exception", e);
                return StatusCode(500);
            }
        }


    }
}
