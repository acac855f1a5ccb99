/*
 * Serves annotation report data over HTTP for the viewer. Each data endpoint first resolves the
 * calling user's time zone id and hands it to AnnotationReportBusiness, which builds the
 * AnnotationsResponceModel. The by-task endpoint also loads the task through IDossierService and
 * narrows the returned rows to that task's submission and time window. A separate GET endpoint
 * reports whether the current user holds the view-annotation-report privilege.
 */
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.API.Viewer.Plugin.Controllers;
using VELTATIA.TRS.API.Viewer.Plugin.Models.Annotation;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Viewer.Dossier.Service.Contract;
using VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers.DossierView
{
    [Route("api/viewer/[controller]")]
    public class AnnotationReportController : ViewerBaseController
    {
        private static ILog _log = LogManager.GetLogger(typeof(AnnotationReportController));
        private AnnotationReportBusiness _annotationReportBusiness;
        private readonly ApiUserService _apiUserService;
        private readonly ApiLoginService _apiLoginService;

        public AnnotationReportController(IHttpContextAccessor httpContextAccessor, AnnotationReportBusiness annotationReportBusiness,
            ApiUserService apiUserService,
            ApiLoginService apiLoginService) : base(httpContextAccessor)
        {
            _annotationReportBusiness = annotationReportBusiness;
            _apiUserService = apiUserService;
            _apiLoginService = apiLoginService;
        }

        [HttpPost]
        [Route("get-all")]
        public IActionResult GetAll([FromBody] AnnotationsReportRequestModel annotationsReportRequestModel)
        {
            // The same time zone id goes to the business call and to the date conversions in the
            // task filter, so report dates and task dates are compared in one zone.
            string timeZoneid = _apiUserService.GetCurrentTimeZoneUser(_apiLoginService.User);
            AnnotationsResponceModel _annotations = _annotationReportBusiness.GetAllData(annotationsReportRequestModel, timeZoneid, "");

            return Ok(_annotations);
        }

        [HttpPost]
        [Route("get-all-by-task")]
        public IActionResult GetAllByTask([FromBody] AnnotationsReportByTaskRequestModel modelReqest)
        {
            string timeZoneid = _apiUserService.GetCurrentTimeZoneUser(_apiLoginService.User);
            // IDossierService is resolved from the container on each request instead of being
            // injected through the constructor.
            var _dossierService = DIContainerAccess.Instance.Resolve<IDossierService>();
            TaskModel task = _dossierService.GetTask(modelReqest.TaskId);
            // An unknown task id returns 404 before any annotation query is run.
            if (task == null)
            {
                return NotFound();
            }

            AnnotationsResponceModel _annotations = _annotationReportBusiness.GetAllData(modelReqest, timeZoneid, "");
            // The counts logged before and after filtering show how many rows the task rule
            // removed.
            _log.Info($"[AnnotationReport] Before filter - TaskId={modelReqest.TaskId}, Count={_annotations.Data.Count}");
            // Only rows whose SequenceNumber equals the task's SubmissionNumber are kept. For an
            // open task a row passes if it was created at or after the task's creation time; for a
            // closed task its creation time must also be at or before the task's ModifiedDate.
            // Both task dates are converted into the user's zone first. Example: task created
            // 09:00 and closed with ModifiedDate 17:00, so a 12:00 row passes and an 18:00 row is
            // dropped, while the 18:00 row would pass if the task were still open.
            _annotations.Data = _annotations.Data.Where(i => 
                (i.CreatedDate >= DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(task.CreatedDate, timeZoneid) 
                && task.Status != "[Closed]"
                && task.SubmissionNumber == i.SequenceNumber)
                || (task.Status == "[Closed]" 
                && i.CreatedDate <= DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone((DateTime)task.ModifiedDate,timeZoneid) 
                && i.CreatedDate >= DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(task.CreatedDate,timeZoneid)
                &&  task.SubmissionNumber == i.SequenceNumber)
            ).ToList();
            _log.Info($"[AnnotationReport] After filter - TaskId={modelReqest.TaskId}, Count={_annotations.Data.Count}");
            return Ok(_annotations);
        }


        [HttpGet]
        [Route("GetPrivViewAnnotationReport")]
        public IActionResult GetPrivViewAnnotationReport()
        {
            var user = _apiLoginService.User.ID;
            // Privileges are looked up by the logged-in user's ID.
            var privilege = _annotationReportBusiness.GetVmlPrivilegeByUser(user);
            var hasPrivViewAnnotationReport =
                privilege.GetPrivilege(VLMPrivileges.PRIV_VIEW_ANNOTATION_REPORT);
            // The privilege check result is returned directly as the response body.
            return Ok(hasPrivViewAnnotationReport);
        }

        [HttpPost]
        [Route("get-by-document")]
        public IActionResult GetSingle([FromBody] AnnotationReportParams reportParams)
        {
            string timeZoneid = _apiUserService.GetCurrentTimeZoneUser(_apiLoginService.User);

            AnnotationsResponceModel _annotations = _annotationReportBusiness.GetBySingle(reportParams, timeZoneid);

            return Ok(_annotations);
        }
    }
}
