/*
 * Exposes job queue operations as HTTP endpoints under api/Job: listing recent jobs, fetching a
 * job's options in a shape that depends on its type, requeueing, reprioritising, deleting, and
 * reading a file by path. Every action gets the queue logic through a stored delegate and passes
 * its route or query values straight to it. Each action catches any exception, logs it and returns
 * it through the base controller's InternalServer response. The requeue, priority and delete
 * actions first reject a negative job ID with a 400 response carrying model state errors.
 */
using VELTATIA.TRS.API.Core.Attributes;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.Common.Core.Interface.Models;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Win.Logic;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.Job.Logic;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.Job.Interface;
using JobOptions = VELTATIA.TRS.Common.Core.Interface.Models.JobOptions;

namespace VELTATIA.TRS.API.Core.Controllers
{
    [Route("api/[controller]")]
    public class JobController : BaseController
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// These delegates only return the instances injected in the constructor, so every Invoke
        /// call in the actions yields the same object for the lifetime of the controller.
        /// </summary>
        private Func<JobQueueManagerDlgLogic> _jobQueueManagerDlgLogic;
        private Func<Business.JobQueue> _jobQueueBusiness;

        private readonly IHubContext<MessageHub> hubContext;
        public JobController(
            IHttpContextAccessor httpContextAccessor, Business.JobQueue jobQueueBusiness,
            IHubContext<MessageHub> hubContext, JobQueueManagerDlgLogic jobQueueManagerDlgLogic) : base(httpContextAccessor)
        {
            _jobQueueManagerDlgLogic = () => jobQueueManagerDlgLogic;
            _jobQueueBusiness = () => jobQueueBusiness;
            this.hubContext = hubContext;
        }

        [HttpGet("{days}")]
        public async Task<IActionResult> Get(string days)
        {
            try
            {
                // Task.FromResult wraps a result computed synchronously, so no work happens off
                // the request thread; the days text goes to GetJobs unparsed, and job keys 12, 9,
                // 15 come back in the order 15, 12, 9.
                var jobs = await Task.FromResult(_jobQueueManagerDlgLogic.Invoke().GetJobs(days).Select(j => j.DataModel).OrderByDescending(o => o.JobKey));

                return Ok(jobs);
            }
            catch (Exception e)
            {
                Log.Fatal("Get throws exception", e);
                return InternalServer(e);
            }
        }

        [HttpGet]
        [Route("JobOptionsById/{jobId}")]
        public async Task<IActionResult> GetJobOptionsById(long jobId)
        {
            try
            {
                // Together the two flags pick one of three shaping paths: the API types leave both
                // false and fall through to PopulateOptions, automation types set jobMod, and
                // every other type sets simpleJob.
                bool simpleJob = false;
                bool jobMod = false;
                var job = _jobQueueManagerDlgLogic.Invoke().GetJobWithID(jobId);
                // If the lookup yields null, reading JobType throws and the catch turns it into a
                // server error response.
                switch (job.JobType)
                {
                    //all api job requests
                    case JobQueueType.API:
                    case JobQueueType.API_EXPORT_CONFIG:
                    case JobQueueType.API_EXPORT_CONFIG_BACKGROUND:
                        {
                            simpleJob = false;
                            break;
                        }
                    //all automation requests
                    case JobQueueType.AUTOMATION:
                    case JobQueueType.AUTOMATION_EXPORT_CONFIG:
                        {
                            jobMod = true;
                            break;
                        }
                    // PDMX automation jobs return a default-constructed options object without
                    // reading any stored options.
                    case JobQueueType.PDMXAutomation:
                        {
                            return Ok(new JobOptions());
                        }
                    //all other requests
                    default:
                        {
                            simpleJob = true;
                            break;
                        }
                }
                if (simpleJob)
                {
                    // The job is looked up a second time just for its Options, and ToModel
                    // receives both those options and the job fetched above.
                    var jobOptions = _jobQueueManagerDlgLogic.Invoke().GetJobWithID(jobId).Options;
                    var model = await _jobQueueBusiness.Invoke().ToModel(jobOptions, job);
                    return Ok(model);
                }
                else if(jobMod)
                {
                    var jobOptions = _jobQueueManagerDlgLogic.Invoke().GetJobWithID(jobId).Options;
                    // Automation jobs are converted from their options alone; the job itself is
                    // not passed.
                    var modelMods = await _jobQueueBusiness.Invoke().ToAutomationModel(jobOptions);
                    return Ok(modelMods);
                }
                else
                {
                    // API jobs have their options filled in by the queue logic from a fresh lookup
                    // of the same ID.
                    var batch = await _jobQueueManagerDlgLogic.Invoke().PopulateOptions(_jobQueueManagerDlgLogic.Invoke().GetJobWithID(jobId));
                    return Ok(batch);
                }
            }
            catch (Exception e)
            {
                Log.Fatal("Get throws exception", e);
                return InternalServer(e);
            }
        }

        [HttpPost]
        [Route("RequeueJobById/{jobId}/{productId}")]
        public async Task<IActionResult> RequeueJobById(long jobId, int productId)
        {
            // Only negative IDs are refused here, so 0 is passed through; -1 produces a logged
            // model state error and a 400 response.
            if (jobId < 0)
            {
                ModelState.AddModelError("jobId", "jobId is invalid.");
                await LogErrorModelState("RequeueJobById", Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                // The product ID is passed along without any range check.
                _jobQueueManagerDlgLogic.Invoke().RequeueJobById(jobId, productId);
                return Ok();
            }
            catch (Exception e)
            {
                Log.Fatal("RequeueJobById throws exception", e);
                return InternalServer(e);
            }
        }

        [HttpPut]
        [Route("SetPriorityJobById/{jobId}/{selectedPriority}")]
        public async Task<IActionResult> SetPriorityJobById(long jobId, int selectedPriority)
        {
            if (jobId < 0)
            {
                ModelState.AddModelError("jobId", "jobId is invalid.");
                await LogErrorModelState("SetPriorityJobById", Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                // Any integer priority is accepted and left to the queue logic to interpret.
                _jobQueueManagerDlgLogic.Invoke().UpdatePriorityByJobId(jobId, selectedPriority);
                return Ok();
            }
            catch (Exception e)
            {
                Log.Fatal("SetPriorityJobById throws exception", e);
                return InternalServer(e);
            }
        }

        [HttpDelete]
        [Route("DeleteJobById/{jobId}")]
        public async Task<IActionResult> DeleteJobById(long jobId)
        {
            if (jobId < 0)
            {
                ModelState.AddModelError("jobId", "jobId is invalid.");
                await LogErrorModelState("DeleteJobById", Log, ModelState);
                return BadRequest(ModelState);
            }

            try
            {
                // A successful call returns an empty 200 response whether or not the queue logic
                // found a matching job.
                _jobQueueManagerDlgLogic.Invoke().DeleteByJobId(jobId);
                return Ok();
            }
            catch (Exception e)
            {
                Log.Fatal("DeleteJobById throws exception", e);
                return InternalServer(e);
            }
        }

        /// <summary>
        /// The response is cached through the TrsResponseCache attribute, given an argument of 30.
        /// </summary>
        [HttpGet("ReadFileFromLink")]
        [TrsResponseCache(30)]
        public async Task<IActionResult> ReadFileFromLink([FromQuery] string fullPath)
        {
            // Only a missing query value is refused; an empty string still reaches
            // GetFileFromLink.
            if (fullPath == null)
            {
                ModelState.AddModelError("fullPath", "fullPath is invalid.");
                await LogErrorModelState("ReadFileFromLink", Log, ModelState);
                return BadRequest(ModelState);
            }

            var requestBusiness = this._jobQueueManagerDlgLogic.Invoke();

            try
            {
                var result = await requestBusiness.GetFileFromLink(fullPath);
                // A null result is turned into an exception so it leaves through the same catch
                // path as other failures, which logs at Error rather than Fatal.
                if (result == null)
                {
                    throw new Exception("File Not Valid");
                }

                // The text is wrapped in ValueWrapper so the client receives it as an object
                // rather than a bare string.
                return Ok(new ValueWrapper<string>(result));
            }
            catch (Exception e)
            {
                Log.Error("ReadFileFromLink throws exception", e);
                return InternalServer(e);
            }
        }
    }
}
