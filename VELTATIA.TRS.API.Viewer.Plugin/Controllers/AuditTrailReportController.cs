/*
 * Exposes three HTTP endpoints under api/viewer/AuditTrailReport for the audit trail report: the
 * list of user names, one page of audit records for a posted paging condition, and whether the
 * caller may export. Each action awaits a single call on the injected AuditTrailBusiness and
 * returns its result as 200 OK. On any exception it logs the error and answers with a bare status
 * code, so error details reach only the log.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Viewer.AuditTrail.Entity;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{

    [Route("api/viewer/[controller]")]
    public class AuditTrailReportController : ViewerBaseController
    {
        private readonly ILog _log = LogManager.GetLogger(typeof(AuditTrailController));
        private readonly AuditTrailBusiness auditTrailBusiness;
        public AuditTrailReportController(IHttpContextAccessor httpContextAccessor,
            AuditTrailBusiness _audiTrailBusiness)
            : base(httpContextAccessor)
        {
            // Every action depends on this injected instance, so AuditTrailBusiness has to be
            // registered with the dependency injection container for the controller to be created.
            auditTrailBusiness = _audiTrailBusiness;
        }

        [HttpGet]
        [Route("GetUserNameList")]
        public async Task<IActionResult> GetUserNameList()
        {
            try
            {
                var result = await auditTrailBusiness.GetUserNameList();
                return Ok(result);
            }
            catch (Exception err)
            {
                _log.Error("Fail to get UserName List on AuditTrail Report", err);
                // Any failure from the business layer becomes 502 Bad Gateway with an empty body,
                // so clients see one code for every kind of error.
                return StatusCode((int)HttpStatusCode.BadGateway);
            }
        }

        [HttpPost]
        [Route("GetAuditTrailRecordByPaging")]
        public async Task<IActionResult> GetAuditTrailRecordByPaging([FromBody] AuditTrailReportPagingCondition condition)
        {
            try
            {
                // The posted condition goes through unchanged, together with ViewerLocalizer from
                // the base controller.
                var result = await auditTrailBusiness.GetAuditTrailRecordByPaging(condition, ViewerLocalizer);
                return Ok(result);
            }
            catch (Exception err)
            {
                _log.Error("Fail to get AuditTrail Report", err);
                return StatusCode((int)HttpStatusCode.BadGateway);

            }
        }

        [HttpGet("export-privilege")]
        public async Task<IActionResult> CheckIfUserHasExportPermission()
        {
            try
            {
                var result = await auditTrailBusiness.CheckIfUserHasExportPermission();
                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                // Unlike the other two actions, a failure here returns 500 rather than 502.
                return StatusCode(500);
            }
        }
    }
}
