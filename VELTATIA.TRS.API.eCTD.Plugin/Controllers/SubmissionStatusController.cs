/*
 * Exposes POST endpoints that lock, unlock or finalize leaves of one submission in an application,
 * or ask whether unlocking them needs confirmation. Each action resolves fresh
 * ApplicationExplorer, Application and SubmissionStatus instances through the factory fields. It
 * loads the application, picks the submission by id and hands the leaf ids to the matching
 * SubmissionStatus method. Lock, unlock and finalize return the reason lists that the business
 * call fills by ref. Every action catches any exception, logs it under its own name and answers
 * 500 with no body.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.Common.Core.Logic;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using Application = VELTATIA.TRS.API.eCTD.Plugin.Business.Application;
using SubmissionStatus = VELTATIA.TRS.API.eCTD.Plugin.Business.SubmissionStatus;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    /// <summary>
    /// Every action sits under api/ectd/SubmissionStatus and takes the leaf ids as a JSON array in
    /// the body.
    /// </summary>
    [Route("api/ectd/[controller]")]
    public class SubmissionStatusController : EctdBaseController
    {
        /// <summary>
        /// A single static logger named after this controller type serves every request and every
        /// action.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(
            MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Public factory fields can be replaced after construction; each call resolves a new
        /// instance from the plugin container.
        /// </summary>
        public Func<SubmissionStatus> submissionStatusBusiness;
        public Func<ApplicationExplorer> applicationExplorerFunc;
        public Func<Application> applicationBusiness;

        /// <summary>
        /// The constructor assigns the factories, so a replacement only takes effect if it is
        /// assigned after construction. No instances are resolved here; resolution happens when an
        /// action invokes a factory.
        /// </summary>
        public SubmissionStatusController(IHttpContextAccessor httpContextAccessor)
            : base(httpContextAccessor)
        {
            submissionStatusBusiness = () => PluginPackage.PluginContainer.Resolve<SubmissionStatus>();
            applicationExplorerFunc = () => PluginPackage.PluginContainer.Resolve<ApplicationExplorer>();
            applicationBusiness = () => PluginPackage.PluginContainer.Resolve<Application>();
        }

        [HttpPost]
        [Route("UpdateLockStatus/{applicationKey}/{submissionId}")]
        public async Task<IActionResult> UpdateLockStatus(long applicationKey, long submissionId, [FromBody]List<long> leafIDs)
        {
            try
            {
                var appExplorerLogic = applicationExplorerFunc();
                // The application is loaded before any status change. If it comes back null,
                // reading Submissions throws, and the catch below turns that into a 500.
                var application = await applicationBusiness().GetApplication(applicationKey, true, null, false, false, false);
                // The as-cast and ?. give null when Submissions is not a SubmissionCollection;
                // that null submission is passed on to the business call unchanged.
                var submission = (application.Submissions as SubmissionCollection)?.GetSubmission(submissionId);

                // The business call fills this list through ref; its contents are returned as
                // "result" in the response body.
                ArrayList reasonListCantLockLeaves = new ArrayList();
                // The application explorer instance, the submission and the leaf ids from the body
                // all go into a single business call. The controller does not check the leaf list
                // itself, so an empty or missing body reaches the business layer as is.
                submissionStatusBusiness().UpdateLockStatus(applicationKey, submissionId, leafIDs, appExplorerLogic, submission, ref reasonListCantLockLeaves);

                return Ok(new { result = reasonListCantLockLeaves });
            }
            catch (Exception e)
            {
                Log.Error($"UpdateLockStatus throws exception", e);
                // The caller gets only the status code; the exception detail goes to the log
                // alone.
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Follows the same steps as UpdateLockStatus, but also passes the isOkOfConfirmation route
        /// segment, bound as a bool, on to the business call.
        /// </summary>
        [HttpPost]
        [Route("UpdateUnlockStatus/{applicationKey}/{submissionId}/{isOkOfConfirmation}")]
        public async Task<IActionResult> UpdateUnlockStatus(long applicationKey, long submissionId, bool isOkOfConfirmation, [FromBody]List<long> leafIDs)
        {
            try
            {
                var appExplorerLogic = applicationExplorerFunc();
                var application = await applicationBusiness().GetApplication(applicationKey, true, null, false, false, false);
                var submission = (application.Submissions as SubmissionCollection)?.GetSubmission(submissionId);

                ArrayList reasonListCantUnlockLeaves = new ArrayList();
                // The unlock variant takes isOkOfConfirmation just after the leaf ids and fills
                // one reason list by ref.
                submissionStatusBusiness().UpdateUnlockStatus(applicationKey, submissionId, leafIDs, isOkOfConfirmation, appExplorerLogic, submission, ref reasonListCantUnlockLeaves);

                return Ok(new { result = reasonListCantUnlockLeaves });
            }
            catch (Exception e)
            {
                Log.Error($"UpdateUnlockStatus throws exception", e);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Finalize uses the same loading steps as lock and unlock but collects three reason lists
        /// instead of one.
        /// </summary>
        [HttpPost]
        [Route("UpdateFinalizeStatus/{applicationKey}/{submissionId}")]
        public async Task<IActionResult> UpdateFinalizeStatus(long applicationKey, long submissionId, [FromBody]List<long> leafIDs)
        {
            try
            {
                var appExplorerLogic = applicationExplorerFunc();
                var application = await applicationBusiness().GetApplication(applicationKey, true, null, false, false, false);
                var submission = (application.Submissions as SubmissionCollection)?.GetSubmission(submissionId);

                // Three separate lists are filled by the finalize call and returned as
                // resultFinalized, resultLocked and resultLocking in that pairing.
                ArrayList reasonListCantFinalizeLeaves = new ArrayList();
                ArrayList reasonListCantLockAndFinalizeLeaves = new ArrayList();
                ArrayList reasonListLockingLeaves = new ArrayList();
                submissionStatusBusiness().UpdateFinalizeStatus(applicationKey, submissionId, leafIDs, appExplorerLogic, submission, ref reasonListCantFinalizeLeaves, ref reasonListCantLockAndFinalizeLeaves, ref reasonListLockingLeaves);

                // The body has three arrays keyed resultFinalized, resultLocked and resultLocking.
                // An empty list is still serialized, so a client can tell "nothing to report"
                // apart from a missing key.
                return Ok(new { resultFinalized = reasonListCantFinalizeLeaves, resultLocked = reasonListCantLockAndFinalizeLeaves, resultLocking = reasonListLockingLeaves });
            }
            catch (Exception e)
            {
                Log.Error($"UpdateFinalizeStatus throws exception", e);
                return StatusCode(500);
            }
        }
        
        /// <summary>
        /// Unlike the other three actions, this one fills no ref lists. It returns whatever the
        /// business call gives back, serialized directly as the response body.
        /// </summary>
        [HttpPost]
        [Route("NeedConfirmationToUnlockContent/{applicationKey}/{submissionId}")]
        public async Task<IActionResult> NeedConfirmationToUnlockContent(long applicationKey, long submissionId, [FromBody]List<long> leafIDs)
        {
            try
            {
                var appExplorerLogic = applicationExplorerFunc();
                var application = await applicationBusiness().GetApplication(applicationKey, true, null, false, false, false);
                var submission = (application.Submissions as SubmissionCollection)?.GetSubmission(submissionId);
                // No isOkOfConfirmation is passed here; the query only reports on the given leaves
                // and changes no status.
                var ret = submissionStatusBusiness().NeedConfirmationToUnlockContent(applicationKey, submissionId, leafIDs, appExplorerLogic, submission);

                return Ok(ret);
            }
            catch (Exception e)
            {
                Log.Error($"NeedConfirmationToUnlockContent throws exception", e);
                return StatusCode(500);
            }
        }
        
    }
}
