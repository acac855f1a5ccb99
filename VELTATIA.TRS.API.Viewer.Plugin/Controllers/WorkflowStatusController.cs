/*
 * Exposes workflow status operations for dossier sequences and section documents: a workflow
 * report, transition rules, status updates, recalculation and status lookups. Each action runs its
 * synchronous business call inside Task.Factory.StartNew and stores the Ok result in a local that
 * the lambda sets, then returns it after the await. An exception thrown in the lambda resurfaces
 * at the await and reaches the catch. The status rule list is returned directly and is null on
 * failure. The file also holds StringLocalizerHelper, which fills an ErrorMessage from a localizer
 * and maps WorkflowStatusEnum values to display names and numeric codes.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionWorkflow;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Action = System.Action;
using Microsoft.Extensions.Localization;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.API.Viewer.Plugin.Business.DossierReview;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{
    /// <summary>
    /// Routes resolve under api/viewer/WorkflowStatus. Most failures here return a bare 502
    /// BadGateway.
    /// </summary>
    [Route("api/viewer/[controller]")]
    public class WorkflowStatusController : ViewerBaseController
    {
        private readonly DossierReviewReportBusiness _dossierReviewReportBusiness;
        static ILog _log = LogManager.GetLogger(typeof(WorkflowStatusController));
        private readonly DossierReviewTransitionBusiness _workflowStatusTransitionBusiness;

        /// <summary>
        /// Both business objects are injected here, while the DMS repository factory is only
        /// forwarded to the base controller.
        /// </summary>
        public WorkflowStatusController(IHttpContextAccessor httpContextAccessor,
            Func<IDmsMetaRepository> dmsMetaRepositoryFunc,
            DossierReviewTransitionBusiness workflowStatusTransitionBusiness,
            DossierReviewReportBusiness dossierReviewReportBusiness) : base(httpContextAccessor, dmsMetaRepositoryFunc)
        {
            this._dossierReviewReportBusiness = dossierReviewReportBusiness;
            _workflowStatusTransitionBusiness = workflowStatusTransitionBusiness;
        }

        /// <summary>
        /// Get Dossier sequence, section documents and workflow status
        /// </summary>
        [HttpPost("getWorkflowReport")]
        public async Task<IActionResult> GetWorkflowReport(Models.WorkflowStatus.GetWorkflowReport model)
        {
            // result starts as null and is assigned inside the lambda. Awaiting the task ensures
            // that assignment has finished before the value is returned.
            IActionResult result = null;
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    Models.WorkflowStatus.WorkflowReportResult workflowStatusReportResult = _dossierReviewReportBusiness.GetWorkflowReport(model);

                    result = Ok(workflowStatusReportResult);
                });

                return result;
            }
            catch (Exception ex)
            {
                _log.Error("GetWorkflowReport throw an error: ", ex);
                // A failure is answered with a bare 500.
                return StatusCode(500);
            }
        }


        /// <summary>
        /// Get Transition rule list
        /// </summary>
        [HttpGet("get-status-rules")]
        public async Task<List<TransitionStatusRule>> GetStatusRulesAsync()
        {
            // If reading the setting throws, statusRules stays null. The error is logged and null
            // is returned instead of an error status, so callers must handle a null list.
            List<TransitionStatusRule> statusRules = null;
            try
            {
                // A new settings reader is created for each request, and its rules are read on a
                // worker thread.
                ViewerTransitionRulesSetting setting = new ViewerTransitionRulesSetting();
                await Task.Factory.StartNew(() =>
                {
                    statusRules = setting.GetStatusRulesSetting();
                });
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get status rules.", ex);
            }
            return statusRules;
        }

        /// <summary>
        /// Update Dossier Sequence Status. Validate Dossier Sequence And Status
        /// </summary>
        [HttpPost("updateDossierSequenceStatus")]
        public async Task<IActionResult> UpdateDossierSequenceStatus(Models.WorkflowStatus.WorkflowDossierSequenceStatusRequest model)
        {
            IActionResult result = null;
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    // Whatever the business call returns is sent with status 200; only an
                    // exception leads to the 502 path.
                    result = Ok(_workflowStatusTransitionBusiness.UpdateDossierSequenceStatus(model));
                });


                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Workflow Status UpdateDossierSequenceStatus.", ex);
                return StatusCode((int)HttpStatusCode.BadGateway);
            }
        }

        /// <summary>
        /// Update Section Document Status. Validate Section Document Status.
        /// </summary>
        [HttpPost("updateSectionDocumentStatus")]
        public async Task<IActionResult> UpdateSectionDocumentStatus(Models.WorkflowStatus.WorkflowSectionDocumentRequest model)
        {
            IActionResult result = null;
            try
            {

                await Task.Factory.StartNew(() =>
                {
                    // This follows the same pattern as the sequence update: the business result
                    // goes out as 200, and an exception gives 502.
                    result = Ok(_workflowStatusTransitionBusiness.UpdateSectionDocumentStatus(model));
                });

                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Workflow Status UpdateSectionDocumentStatus.", ex);
                return StatusCode((int)HttpStatusCode.BadGateway);
            }
        }

        /// <summary>
        /// Re-Calculate Workflow status from Section Document Status.
        /// </summary>
        [HttpPost("recalculate")]
        public async Task<IActionResult> Recalculate(Models.WorkflowStatus.WorkflowSectionDocumentRequest model)
        {
            IActionResult result = null;
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    // This uses the same request model as the section document update but calls
                    // the recalculation method, and its result is returned with 200.
                    result = Ok(_workflowStatusTransitionBusiness.ExecuteRecaculcate(model));
                });

                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Workflow Status For Dossier.", ex);
                return StatusCode((int)HttpStatusCode.BadGateway);
            }
        }

        /// <summary>
        /// Get Workflow Status For Dossier
        /// </summary>
        [HttpGet("getWorkflowStatusForDossier/{dossierKey}/{dossierType}")]
        public async Task<IActionResult> GetWorkflowStatusForDossier(long dossierKey, string dossierType)
        {
            IActionResult result = null;
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    //Execute Process
                    result = Ok(_workflowStatusTransitionBusiness.GetWorkflowStatusForDossier(dossierKey, dossierType));
                });

                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Workflow Status For Dossier.", ex);
                return StatusCode((int)HttpStatusCode.BadGateway);
            }
        }

        /// <summary>
        /// Get Workflow Status For Submission
        /// </summary>
        [HttpGet("getWorkflowStatusForSubmission/{dossierKey}/{submissionNumber}")]
        public async Task<IActionResult> GetWorkflowStatusForSubmission(long dossierKey, string submissionNumber)
        {
            IActionResult result = null;
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    //Execute Process
                    result = Ok(_workflowStatusTransitionBusiness.GetWorkflowStatusForSubmission(dossierKey, submissionNumber));
                });

                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot Get Workflow Status For Dossier.", ex);
                return StatusCode((int)HttpStatusCode.BadGateway);
            }
        }

        /// <summary>
        /// Get Transition rule by using Workflow Type, From Status, To Status. Especially for determining Section Document Status and Dossier Sequence Status.
        /// </summary>
        [HttpPost("getTransitionRule")]
        public async Task<IActionResult> GetTransitionRule(Models.WorkflowStatus.ValidationRuleRequest model)
        {
            IActionResult result = null;
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    //Execute Process
                    result = Ok(_workflowStatusTransitionBusiness.GetTransitionRule(model.WorkflowType, model.FromStatus, model.ToStatus));
                });

                return result;
            }
            catch (Exception ex)
            {
                _log.Error("Cannot get setting rule.", ex);
                return StatusCode((int)HttpStatusCode.BadGateway);
            }
        }
    }

    public static class StringLocalizerHelper
    {

        public static void FormatMessage(ErrorMessage msg, IStringLocalizer localizer)
        {
            // Params is set to an empty list first, so the message always leaves with a non-null
            // Params, even when the lookup fails.
            if (msg.Params == null)
            {
                msg.Params = new List<string>();
            }
            // MessageSubject is the resource key used for the lookup.
            var localizedString = localizer[msg.MessageSubject];
            // When the localizer has no resource for the subject, Message keeps whatever text it
            // already held.
            if (localizedString == null || localizedString.ResourceNotFound)
            {
                return;
            }

            msg.Message = localizedString.Value;
            // Formatting runs only when there are parameters, so braces in a resource are kept as
            // written when Params is empty. Otherwise {0}, {1} are filled in order: "Sequence {0}
            // is locked" with Params ["0002"] becomes "Sequence 0002 is locked". A placeholder
            // index beyond the list makes string.Format throw FormatException.
            if (msg.Params.Count > 0)
            {
                msg.Message = string.Format(msg.Message, msg.Params.ToArray());
            }
        }

        /// <summary>
        /// Returns a display name paired with a numeric code. NotStart gives ("Not Started", 1),
        /// InReview ("In-Review", 2), OnHold ("On Hold", 3) and Completed ("Completed", 4).
        /// </summary>
        public static Tuple<string, int> GetWFStatusName(WorkflowStatusEnum workflowStatusEnum)
        {
            string progressStatusName = string.Empty;
            int workflowStatus = 0;


            switch (workflowStatusEnum)
            {
                case WorkflowStatusEnum.NotStart:
                    progressStatusName = "Not Started";
                    workflowStatus = 1;
                    break;
                case WorkflowStatusEnum.InReview:
                    progressStatusName = "In-Review";
                    workflowStatus = 2;
                    break;
                case WorkflowStatusEnum.OnHold:
                    progressStatusName = "On Hold";
                    workflowStatus = 3;
                    break;
                case WorkflowStatusEnum.Completed:
                    progressStatusName = "Completed";
                    workflowStatus = 4;
                    break;
                // Any other value, including an undefined number cast to the enum, falls to
                // ("None", 5).
                default:
                    progressStatusName = "None";
                    workflowStatus = 5;
                    break;
            }


            return Tuple.Create(progressStatusName, workflowStatus);
        }
    }
}
