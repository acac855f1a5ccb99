namespace VELTATIA.TRS.API.Val.Plugin.Controllers
{
    using System;
    using System.Collections;
    using System.Linq;
    using System.Net.Http;
    using System.Reflection;
    using System.Threading.Tasks;
    using VELTATIA.TRS.API.Val.Plugin.Business;
    using VELTATIA.TRS.API.Val.Plugin.Business.Commands;
    using VELTATIA.TRS.API.Val.Plugin.Models;
    using VELTATIA.TRS.Common.Core.Interface;
    using VELTATIA.TRS.Common.Data.Domain;
    using VELTATIA.TRS.Job.Logic;
    using log4net;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using global::Unity;

    /// <summary>
    /// For Job manager task
    /// </summary>
    [Route("api/val/[controller]")]
    public class JobManagerController : ValBaseController
    {
        /// <summary>
        /// The logger
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Func<ValJobManager> _valJobQueueFunc;
        private Func<JobQueueManagerDlgLogic> _jobQueueManagerDlgLogic;
        private IUserService userService;

        public JobManagerController(IHttpContextAccessor httpContextAccessor, IUserService userService) : base(httpContextAccessor)
        {
            _jobQueueManagerDlgLogic = () => PluginPackage.PluginContainer.Resolve<JobQueueManagerDlgLogic>();
            _valJobQueueFunc = () => PluginPackage.PluginContainer.Resolve<ValJobManager>();
            this.userService = userService;
        }

        /// <summary>
        /// Gets the jobs.
        /// </summary>
        /// <param name="viewDay">The view day.</param>
        /// <returns></returns>
        [HttpGet]
        [Route("jobs/{viewDay}")]
        public async Task<IActionResult> GetJobs(string viewDay)
        {
            var jobQueueManagerDlgLogic = _valJobQueueFunc();
            try
            {
                if (jobQueueManagerDlgLogic == null)
                {
                    var localizedTextErrorGetJobQueueFailed = ValSLocalizer["ValPlugin.JobQueueNotFound"];
                    return BadRequest(localizedTextErrorGetJobQueueFailed.Value);
                }

                var cmd = PluginPackage.PluginContainer.Resolve<ICommand>("CheckProductPermissionCommandService");
                if (!await cmd.HasPrivilege())
                {
                    return Unauthorized();
                }

                var listJobView = new ArrayList();

                var listVelvovoJobqueue = (await Task.FromResult(jobQueueManagerDlgLogic.GetJobs(viewDay).Select(j => j.DataModel).OrderByDescending(o => o.JobKey)));

                if (listVelvovoJobqueue.ToString().Length > 0)
                {
                    foreach (VelvovoJobqueue jobQueue in listVelvovoJobqueue)
                    {
                        var jobOptions = _jobQueueManagerDlgLogic().GetJobWithID(jobQueue.JobKey).Options;
                        var jobOptionsModel = await jobQueueManagerDlgLogic.ToModel(jobOptions, jobQueue);
                        ////Display all date/time in job center view in the user time zone
                        jobOptionsModel = this.userService.ConvertDateTimeFromLocal2UserBaseonObject(jobOptionsModel);
                        listJobView.Add(jobOptionsModel);
                    }
                }

                return Ok(listJobView);
            }
            catch (Exception ex)
            {
                Log.Error("GetJobs throws exception", ex);
                return StatusCode(500);
            }
        }



        /// <summary>
        /// Gets the jobs with ID
        /// </summary>
        /// <param name="jobKey">The job Key.</param>
        /// <returns></returns>
        [HttpGet]
        [Route("job/{jobKey}")]
        public async Task<IActionResult> GetJobByKey(long jobKey)
        {

            if (jobKey <= 0)
            {
                ModelState.AddModelError("jobKey", "jobKey is invalid.");
                await LogErrorModelState(nameof(GetJobByKey), Log, ModelState);
                return BadRequest(ModelState);
            }

            var jobQueueManagerDlgLogic = _valJobQueueFunc();
            try
            {
                if (jobQueueManagerDlgLogic == null)
                {
                    var localizedTextErrorGetJobQueueFailed = ValSLocalizer["ValPlugin.JobQueueNotFound"];
                    return BadRequest(localizedTextErrorGetJobQueueFailed.Value);
                }

                var cmd = PluginPackage.PluginContainer.Resolve<ICommand>("CheckProductPermissionCommandService");
                if (!await cmd.HasPrivilege())
                {
                    return Unauthorized();
                }

                var job = _jobQueueManagerDlgLogic().GetJobWithID(jobKey);
                if (job == null)
                {
                    return NotFound();
                }

                var options = await jobQueueManagerDlgLogic.ToModel(job.Options, job.DataModel);

                ////Display all date/time in job center view in the user time zone
                options = this.userService.ConvertDateTimeFromLocal2UserBaseonObject(options);

                return Ok(options);
            }
            catch (Exception ex)
            {
                Log.Error("GetJobByKey throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Deletes the jobs.
        /// </summary>
        /// <param name="listJobKey">The List Job key.</param>
        /// <returns></returns>
        [Route("removeJobs")]
        [HttpPost]
        public async Task<IActionResult> DeleteJobs(ArrayList listJobKey)
        {
            if (listJobKey.Count < 0)
            {
                ModelState.AddModelError("jobId", "jobId is invalid.");
                await LogErrorModelState(nameof(DeleteJobs), Log, ModelState);
                return BadRequest(ModelState);
            }

            var cmd = PluginPackage.PluginContainer.Resolve<ICommand>("ValRemoveJobCommandService");
            if (!await cmd.HasPrivilege())
            {
                return Unauthorized();
            }
            var logic = _valJobQueueFunc();
            try
            {
                var result = await logic.DeleteJobs(listJobKey);
                return Ok(result);

            }
            catch (Exception ex)
            {
                Log.Fatal("DeleteJobs throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Requeue Job by JobId
        /// </summary>
        /// <param name="jobId">Job Id</param> 
        /// <returns></returns>
        [Route("RequeueJobById/{jobId}")]
        [HttpPost]
        public async Task<IActionResult> RequeueJobById(long jobId)
        {
            if (jobId < 0)
            {
                ModelState.AddModelError("jobId", "jobId is invalid.");
                await LogErrorModelState(nameof(RequeueJobById), Log, ModelState);
                return BadRequest(ModelState);
            }

            var cmd = PluginPackage.PluginContainer.Resolve<ICommand>("CheckProductPermissionCommandService");
            if (!await cmd.HasPrivilege())
            {
                return Unauthorized();
            }

            var logic = _valJobQueueFunc();
            try
            {
                logic.RequeueJobById(jobId);
                return Ok();

            }
            catch (Exception ex)
            {
                Log.Fatal("RequeueJobById throws exception", ex);
                return InternalServer(ex);
            }
        }



        /// <summary>
        /// Sets the priority of a Job by JobId
        /// </summary>
        /// <param name="jobId">Job Id</param> 
        /// <param name="selectedPriority">Priority Selected.</param> 
        /// <returns></returns>
        [Route("SetPriorityJobById/{jobId}/{selectedPriority}")]
        [HttpPut]
        public async Task<IActionResult> SetPriorityJobById(long jobId, int selectedPriority)
        {
            if (jobId < 0)
            {
                ModelState.AddModelError("jobId", "jobId is invalid.");
                await LogErrorModelState(nameof(SetPriorityJobById), Log, ModelState);
                return BadRequest(ModelState);
            }

            var cmd = PluginPackage.PluginContainer.Resolve<ICommand>("ValChangeValidationPriorityCommand");
            if (!await cmd.HasPrivilege())
            {
                return Unauthorized();
            }

            var logic = _valJobQueueFunc();
            try
            {
                logic.UpdatePriorityByJobId(jobId, selectedPriority);
                return Ok();

            }
            catch (Exception ex)
            {
                Log.Fatal("SetPriorityJobById throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Gets the view day.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("GetViewDay")]
        public async Task<IActionResult> GetViewDay()
        {
            try
            {
                var logic = _valJobQueueFunc();
                var viewDay = await logic.GetViewDay();
                return Ok(viewDay);
            }
            catch (Exception ex)
            {
                Log.Error("GetViewDay throws exception", ex);
                return StatusCode(500);
            }
        }
    }
}
