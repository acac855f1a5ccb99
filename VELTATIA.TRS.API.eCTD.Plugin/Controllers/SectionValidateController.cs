/*
 * Queues leaf compile jobs and serves section validation profiles under api/ectd/sectionvalidate.
 * Business objects come from the plugin container on each call through delegates. Permissions are
 * checked through named ICommand registrations: "CompileCommandService" guards job creation, and
 * "CheckProductPermissionCommandService" guards profile reads. A denied check returns 401 before
 * any business work runs. Profile reads run their synchronous business calls on the thread pool
 * and turn exceptions into 500 responses.
 */
using VELTATIA.TRS.API.Core.Models.Validation;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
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
    public class SectionValidateController : EctdBaseController
    {
        /// <summary>
        /// A shared logger is named after the controller type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public SectionValidateController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            // Only lookups are stored here. Compile and JobQueue are resolved freshly each time
            // the delegates are invoked.
            CompileBusiness = () => PluginPackage.PluginContainer.Resolve<Compile>();
            _jobQueueBusiness = () => PluginPackage.PluginContainer.Resolve<Business.JobQueue>();
        }

        private Func<Business.JobQueue> _jobQueueBusiness;
        private Func<Compile> CompileBusiness { get; set; }

        // POST api/ectd/sectionvalidate
        [HttpPost]
        public async Task<IActionResult> Post([FromBody] Models.JobQueue jobQueue)
        {
            if (ModelState.IsValid == false)
            {
                await LogErrorModelState(nameof(Post), Log, ModelState);
                return BadRequest(ModelState);
            }
            try
            {
                var compileBusiness = CompileBusiness();
                // The named registration is cast to the compile wizard. Initialize receives the
                // job's application and submission ids as strings and is called before
                // HasPrivilege, so the privilege check runs on a wizard set up for this job.
                var selectedCompileWizard = PluginPackage.PluginContainer.Resolve<Business.Commands.ICommand>("CompileCommandService") as Business.Commands.CompileWizardCommand;
                selectedCompileWizard.Initialize(
                    jobQueue.ApplicationId.ToString(),
                    jobQueue.SubmissionId.ToString()
                );
                if (!await selectedCompileWizard.HasPrivilege())
                {
                    return Unauthorized();
                }
                // The null-conditional makes a null list compare as false, the same as an empty
                // one. Either way the method returns 200 without creating any job.
                if (jobQueue.SelectedLeafCompile?.Count > 0)
                {
                    // Each selected leaf gets its own compile job, in list order. A leaf listed
                    // twice is queued twice by this loop.
                    foreach (LeafCompileView leafComplile in jobQueue.SelectedLeafCompile)
                    {
                        compileBusiness.CreateLeafCompileJob(jobQueue, leafComplile);
                    }
                }              
                return Ok();
            }
            catch (Exception ex)
            {
                // Failures here are logged at Fatal level and passed to the base InternalServer
                // helper, which builds the response from the exception.
                Log.Fatal("Post throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// The key and submission number come from the route, and the job details from the body.
        /// The business result is returned unchanged.
        /// </summary>
        [HttpPost("isValidationJobAlreadyQueued/{appKey}/{submissionNumber}")]
        public async Task<IActionResult> IsJobAlreadyQueued(long appKey, string submissionNumber, [FromBody] Models.JobQueue jobQueue)
        {
            if (ModelState.IsValid == false)
            {
                await LogErrorModelState(nameof(Post), Log, ModelState);
                return BadRequest(ModelState);
            }

            // This action has no try/catch, so an exception from the query propagates out of the
            // action.
            var result = await _jobQueueBusiness().IsValidationJobAlreadyQueued(appKey, submissionNumber, jobQueue);

            return Ok(result);
        }

        ///<summary>
        /// Get all SectionValidationProfiles
        /// </summary>
        [HttpGet("allSectionValidationProfiles")]
        public async Task<IActionResult> GetAllSectionValidationProfiles()
        {
            // The permission check comes before any work. Without the privilege the caller gets
            // 401 and the profiles are never loaded.
            if (!await PluginPackage.PluginContainer.Resolve<Business.Commands.ICommand>("CheckProductPermissionCommandService").HasPrivilege())
            {
                return Unauthorized();
            }

            // The synchronous business call runs on the thread pool. The try/catch sits inside the
            // lambda, so an error becomes a 500 result rather than a faulted task.
            var result = await Task.Run<IActionResult>(() =>
            {
                try
                {
                    var compileBusiness = CompileBusiness();
                    return Ok(compileBusiness.GetAllSectionValidationProfiles());
                }
                catch (Exception ex)
                {
                    Log.Error($"{nameof(GetAllSectionValidationProfiles)} throws exception", ex);
                    return StatusCode(500);
                }
            });     

            return result;
        }

        [HttpGet("GetProfileById/{id}")]
        public async Task<IActionResult> GetProfileById(long id)
        {
            // Only negative ids are rejected, so zero passes on to the lookup. The error is
            // recorded under "profileKey" before the state is logged and returned as 400.
            if (id < 0)
            {
                ModelState.AddModelError("profileKey", "profileKey is invalid.");
                await LogErrorModelState(nameof(GetProfileById), Log, ModelState);
                return BadRequest(ModelState);
            }

            // Here the id is validated before the permission check, the reverse of the order in
            // GetXmlProfile.
            if (!await PluginPackage.PluginContainer.Resolve<Business.Commands.ICommand>("CheckProductPermissionCommandService").HasPrivilege())
            {
                return Unauthorized();
            }

            try
            {
                // An exception thrown inside the lambda is rethrown at the await and caught by the
                // outer catch below.
                var profile = await Task.Run(() =>
                {
                    var compileBusiness = CompileBusiness();
                    return compileBusiness.GetProfile(id);
                });
                return Ok(profile);
            }
            catch(Exception ex)
            {
                Log.Error($"{nameof(GetProfileById)} throws exception", ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Gets the XML profile.
        /// </summary>
        /// <param name="region">The Region.</param>
        /// <param name="name">The Name.</param>
        /// <returns>IActionResult.</returns>
        [HttpGet("getXmlProfile/{region}/{name}")]
        public async Task<IActionResult> GetXmlProfile(string region, string name)
        {
            if (!await PluginPackage.PluginContainer.Resolve<Business.Commands.ICommand>("CheckProductPermissionCommandService").HasPrivilege())
            {
                return Unauthorized();
            }

            // A null or empty region or name returns 400 with the current ModelState, and no
            // profile lookup is attempted.
            if (string.IsNullOrEmpty(region) || string.IsNullOrEmpty(name))
            {
                await LogErrorModelState(nameof(GetXmlProfile), Log, ModelState);
                return BadRequest(ModelState);
            }

            // As with the profile list, the try/catch sits inside the thread-pool lambda, so any
            // failure reaches the caller as a 500 result.
            var result = await Task.Run<IActionResult>(() =>
            {
                try
                {
                    var compileBusiness = CompileBusiness();
                    return Ok(compileBusiness.GetXmlProfile(region, name));
                }
                catch (Exception ex)
                {
                    Log.Error($"{nameof(GetXmlProfile)} throws exception", ex);
                    return StatusCode(500);
                }
            });

            return result;
        }
    }
}
