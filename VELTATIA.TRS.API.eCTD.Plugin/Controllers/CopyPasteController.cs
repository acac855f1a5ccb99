/*
 * Exposes HTTP endpoints under api/ectd/CopyPaste for copying and pasting eCTD leaves, and for the
 * checks a client runs before a paste. Single-target actions load the application by key and find
 * the submission inside it. They hand both, with the target leaf id, to an ApplicationExplorer
 * that is disposed when the call ends. Multi-target actions instead pass the raw keys and the
 * request body to CopyPasteBusiness, which does its own loading. Every action catches any
 * exception, logs it and returns the base controller's InternalServer result, so callers get
 * either an Ok payload or that error response.
 */
using VELTATIA.TRS.API.Core;
using VELTATIA.TRS.API.eCTD.Plugin.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Reflection;
using Unity;
using System.Threading.Tasks;
using Application = VELTATIA.TRS.API.eCTD.Plugin.Business.Application;

namespace VELTATIA.TRS.API.eCTD.Plugin.Controllers
{
    [Route("api/ectd/[controller]")]
    public class CopyPasteController : EctdBaseController
    {
        /// <summary>
        /// These fields are factories, not instances: each call resolves from the plugin's Unity
        /// container at the moment an action invokes it, so resolution happens per action rather
        /// than once per controller.
        /// </summary>
        public Func<ApplicationExplorer> applicationExplorerBusiness;
        public Func<Application> applicationBusiness;
        public Func<CopyPasteBusiness> CopyPasteBusiness;
        /// <summary>
        /// A static logger named after the declaring type, shared by every controller instance and
        /// used only in the catch blocks.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The constructor only wires up the factories, so building the controller performs no
        /// container lookup and touches no business object.
        /// </summary>
        public CopyPasteController(IHttpContextAccessor httpContextAccessor)
            : base(httpContextAccessor)
        {
            this.applicationExplorerBusiness = () => PluginPackage.PluginContainer.Resolve<ApplicationExplorer>();
            this.applicationBusiness = () => PluginPackage.PluginContainer.Resolve<Application>();
            this.CopyPasteBusiness = () => PluginPackage.PluginContainer.Resolve<CopyPasteBusiness>();
        }

        [HttpPost]
        [Route("CopyLeaves/{applicationKey}/{submissionId}/{targetleafId}")]
        public async System.Threading.Tasks.Task<IActionResult> CopyLeaves(long applicationKey, long submissionId, long targetleafId, [FromBody] CopyInfoObject copiedLeavesObj)
        {            
            try
            {
                // If no application matches the key and null comes back, reading Submissions on
                // the next line throws, and the request ends in the catch as a server error.
                IEctdApplication application = await this.applicationBusiness().GetApplication(applicationKey);
                // The cast requires Submissions to be a SubmissionCollection or the call throws.
                // The null-conditional only guards a null collection, in which case submission is
                // null and is passed on as null.
                ISubmission submission = ((SubmissionCollection)application.Submissions)?.GetSubmission(submissionId);

                // The using block disposes the explorer even when CopyLeaves throws, before the
                // catch builds the error response.
                using (ApplicationExplorer appExplorerBusiness = this.applicationExplorerBusiness())
                {
                    await appExplorerBusiness.CopyLeaves(application, submission, copiedLeavesObj, targetleafId, false);
                }

                // The response body is the constant true; the only other outcome is the error
                // response from the catch.
                return Ok(true);
            }
            catch (Exception ex)
            {
                Log.Error($"CopyLeaves throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Unlike CopyLeaves, the body here is a plain list of node data objects rather than a
        /// CopyInfoObject, while the route keys still load the application and submission that
        /// contain the target leaf.
        /// </summary>
        [HttpPost]
        [Route("PasteLeavesForDifferentApp/{applicationKey}/{submissionId}/{targetleafId}")]
        public async System.Threading.Tasks.Task<IActionResult> PasteLeavesForDifferentApp(long applicationKey, long submissionId, long targetleafId, [FromBody] List<EctdNodeDataObject> copiedLeaves)
        {
            try
            {
                IEctdApplication application = await this.applicationBusiness().GetApplication(applicationKey);
                ISubmission submission = ((SubmissionCollection)application.Submissions)?.GetSubmission(submissionId);

                using (ApplicationExplorer appExplorerBusiness = this.applicationExplorerBusiness())
                {
                    appExplorerBusiness.PasteLeavesForDifferentApp(application, submission, copiedLeaves, targetleafId);
                }

                return Ok(true);
            }
            catch (Exception ex)
            {
                Log.Error($"PasteLeavesForDifferentApp throws exception", ex);
                return InternalServer(ex);
            }
        }

        [HttpGet]
        [Route("IsPasteButtonEnabled/{applicationKey}/{submissionId}/{targetleafId}")]
        public async System.Threading.Tasks.Task<IActionResult> IsPasteButtonEnabled(long applicationKey, long submissionId, long targetleafId)
        {
            try
            {
                bool isEnable = false;
                using (ApplicationExplorer appExplorerBusiness = this.applicationExplorerBusiness())
                {
                    // Unlike the other explorer checks, this one receives the raw keys and loads
                    // no application or submission in the controller, so an unknown key is handled
                    // however the explorer handles it.
                    isEnable = await appExplorerBusiness.IsPasteButtonEnabled(applicationKey, submissionId, targetleafId);
                }
                return Ok(isEnable);
            }
            catch (Exception ex)
            {
                Log.Error($"IsPasteButtonEnabled throws exception", ex);
                return InternalServer(ex);
            }
        }

        [HttpGet]
        [Route("IsFolderStatusChanged/{applicationKey}/{submissionId}/{targetleafId}")]
        public async System.Threading.Tasks.Task<IActionResult> IsFolderStatusChanged(long applicationKey, long submissionId, long targetleafId)
        {
            try
            {
                bool isStatusChanged = false;
                IEctdApplication application = await this.applicationBusiness().GetApplication(applicationKey);
                ISubmission submission = ((SubmissionCollection)application.Submissions)?.GetSubmission(submissionId);
                using (ApplicationExplorer appExplorerBusiness = this.applicationExplorerBusiness())
                {
                    // The status check needs the loaded application and submission, so the same
                    // lookup and the same null and cast behaviour as in CopyLeaves apply before it
                    // runs.
                    isStatusChanged = appExplorerBusiness.IsFolderStatusChanged(application, submission, targetleafId);
                }

                return Ok(isStatusChanged);
            }
            catch (Exception ex)
            {
                Log.Error($"IsFolderStatusChanged throws exception", ex);
                return InternalServer(ex);
            }
        }

        [HttpGet]
        [Route("IsShowUploadFileDialog/{applicationKey}/{submissionId}/{targetleafId}")]
        public async System.Threading.Tasks.Task<IActionResult> IsShowUploadFileDialog(long applicationKey, long submissionId, long targetleafId)
        {
            try
            {
                // Declared as object, so whatever IsShowUploadFileDialog returns is serialized
                // as-is into the Ok body rather than being forced to a bool.
                object isShowUploadDialog = false;
                IEctdApplication application = await this.applicationBusiness().GetApplication(applicationKey);
                ISubmission submission = ((SubmissionCollection)application.Submissions)?.GetSubmission(submissionId);
                using (ApplicationExplorer appExplorerBusiness = this.applicationExplorerBusiness())
                {
                    isShowUploadDialog = appExplorerBusiness.IsShowUploadFileDialog(application, submission, targetleafId);
                }

                return Ok(isShowUploadDialog);
            }
            catch (Exception ex)
            {
                Log.Error($"IsShowUploadFileDialog throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// This is a POST although it only answers a yes/no question, because the decision also
        /// depends on the copied leaves sent in the body.
        /// </summary>
        [HttpPost]
        [Route("IsShowConfirmationOfSortOrderByAlphabetical/{applicationKey}/{submissionId}/{targetleafId}")]
        public async System.Threading.Tasks.Task<IActionResult> IsShowConfirmationOfSortOrderByAlphabetical(long applicationKey, long submissionId, long targetleafId, [FromBody] List<EctdNodeDataObject> copiedLeaves)
        {
            try
            {
                bool isShowConfirm = false;
                IEctdApplication application = await this.applicationBusiness().GetApplication(applicationKey);
                ISubmission submission = ((SubmissionCollection)application.Submissions)?.GetSubmission(submissionId);
                using (ApplicationExplorer appExplorerBusiness = this.applicationExplorerBusiness())
                {
                    isShowConfirm = appExplorerBusiness.IsShowConfirmationOfSortOrderByAlphabetical(application, submission, targetleafId, copiedLeaves);
                }

                return Ok(isShowConfirm);
            }
            catch (Exception ex)
            {
                Log.Error($"IsShowConfirmationOfSortOrderByAlphabetical throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// Multi-target checks go to CopyPasteBusiness with keys only, and no target leaf appears
        /// in the route. The reply is a response model rather than a bool, and it is returned
        /// unchanged.
        /// </summary>
        [HttpPost]
        [Route("CheckAllowCopyPasteToTargetNodes/{applicationKey}/{submissionId}")]
        public async System.Threading.Tasks.Task<IActionResult> CheckAllowCopyPasteToTargetNodes(long applicationKey, long submissionId, [FromBody] CheckSortOrderModel model)
        {
            try
            {
                CopyPasteValResponseModel response = await this.CopyPasteBusiness().CheckAllowCopyPasteToTargetNodes(applicationKey, submissionId, model);
                return Ok(response);
            }
            catch (Exception ex)
            {
                Log.Error($"CheckAllowCopyPasteToTargetNodes throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// The keys and the sort-order model are passed as received, and the bool decides whether
        /// the client shows a sort-order confirmation.
        /// </summary>
        [HttpPost]
        [Route("IsShowConfirmOfSortOrder/{applicationKey}/{submissionId}")]
        public async System.Threading.Tasks.Task<IActionResult> IsShowConfirmOfSortOrder(long applicationKey, long submissionId, [FromBody] CheckSortOrderModel model)
        {
            try
            {
                bool isShowConfirm = await this.CopyPasteBusiness().IsShowConfirmOfSortOrder(applicationKey, submissionId, model);
                return Ok(isShowConfirm);
            }
            catch (Exception ex)
            {
                Log.Error($"IsShowConfirmOfSortOrder throws exception", ex);
                return InternalServer(ex);
            }
        }

        /// <summary>
        /// The target folders travel inside the CopyInfoObject body instead of the route, and the
        /// business result is passed through, so false still reaches the client with a 200 status.
        /// </summary>
        [HttpPost]
        [Route("CopyLeavesToTargetFolders/{applicationKey}/{submissionId}")]
        public async System.Threading.Tasks.Task<IActionResult> CopyLeavesToTargetFolders(long applicationKey, long submissionId,  [FromBody] CopyInfoObject copiedLeavesObj)
        {
            try
            {
                bool result = await this.CopyPasteBusiness().CopyLeavesToTargetFolders(applicationKey, submissionId, copiedLeavesObj);
                return Ok(result);
            }
            catch (Exception ex)
            {
                Log.Error($"CopyLeavesToTargetFolders throws exception", ex);
                return InternalServer(ex);
            }
        }
    }
}
