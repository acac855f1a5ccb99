/*
 * Serves the viewer's caching job report endpoints under api/viewer/CachingJob by passing each
 * request on to CachingJobBusiness. Report, log and export actions first build a TrsUser from the
 * current user's name. They then ask ApiUserService for that user's time zone offset and date
 * format, so the business layer can shift and format times for that user. Export also passes
 * localized text and column header dictionaries from ResourcesHelper. The download action streams
 * one of the exported files back as CSV. Every action catches any exception, logs it through the
 * shared static logger and returns a bare 500 status with no body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.API.Viewer.Plugin.Helper;
using VELTATIA.TRS.API.Viewer.Plugin.Models.CachingJob;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Viewer.Entity.Report;
using VELTATIA.TRS.Viewer.JobView.Entity;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{
    [Route("api/viewer/[controller]")]
    public class CachingJobController : ViewerBaseController
    {
        /// <summary>
        /// Business layer shared by all actions; every report, export and permission call goes
        /// through it.
        /// </summary>
        private readonly CachingJobBusiness CachingJobBusiness;
        private readonly ApiUserService _apiUserService;
        private ApiLoginService _apiLoginService;
        private static ILog _log = LogManager.GetLogger(typeof(CachingJobController));
        public CachingJobController(IHttpContextAccessor httpContextAccessor,
                CachingJobBusiness cachingJobBusiness,
                ApiUserService apiservice) : base(httpContextAccessor)
        {
            this.CachingJobBusiness = cachingJobBusiness;
            _apiUserService = apiservice;
        }

        [HttpPost("get-cachingjob")]
        public async Task<IActionResult> GetCachingJob([FromBody] CachingJobReportPagingCondition model)
        {
            try
            {
                // Only the name is set, so the user service lookups below work from the user name
                // alone.
                TrsUser trsUser = new TrsUser()
                {
                    Name = CurrentUser.UserName

                };
                // Offset and format are looked up again on each request, so a change to the user's
                // settings applies to the next call.
                var timeDifference = _apiUserService.GetCurrentTimeZoneUser(trsUser);
                var userDateFormat = _apiUserService.GetUserDateTimeFormat(trsUser);
                var result = await CachingJobBusiness.GetCachingJobReport(model, timeDifference, userDateFormat);
                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return StatusCode(500);
            }
        }
        [HttpGet("getdifftime")]
        public async Task<IActionResult> Getdifftime()
        {
            try
            {
                TrsUser trsUser = new TrsUser()
                {
                    Name = CurrentUser.UserName

                };
                var timeDifference = _apiUserService.GetCurrentTimeZoneUser(trsUser);
                var result = await CachingJobBusiness.GetDiffTime(timeDifference);
                // Only the Hours and Minutes of the result are sent, as an anonymous object.
                return Ok(new {
                    Hours = result.Hours,
                    Minutes = result.Minutes
                });
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// The route flag reaches ExportAndDelete unchanged; for example, export-cachingjob/true
        /// passes true and export-cachingjob/false passes false.
        /// </summary>
        [HttpPost("export-cachingjob/{isDelete}")]
        public async Task<IActionResult> ExportAndDeleteCachingJob([FromBody] CachingJobReportPagingCondition model, [FromRoute] bool isDelete)
        {
            try
            {
                TrsUser trsUser = new TrsUser()
                {
                    Name = CurrentUser.UserName

                };
                var timeDifference = _apiUserService.GetCurrentTimeZoneUser(trsUser);
                var userDateFormat = _apiUserService.GetUserDateTimeFormat(trsUser);
                var dictResources = new Dictionary<string, string>();
                dictResources = ResourcesHelper.GetResource(ViewerLocalizer);

                // Separate localized header sets are passed for the caching report columns and the
                // caching log columns.
                var dictHeaderCaching = ResourcesHelper.GetHeaderCachingReport(ViewerLocalizer);
                var dictHeaderCachingLog = ResourcesHelper.GetHeaderCachingLogReport(ViewerLocalizer);

                var result = await CachingJobBusiness.ExportAndDelete(model, timeDifference, userDateFormat, dictResources, dictHeaderCaching, dictHeaderCachingLog, isDelete);
                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return StatusCode(500);
            }
        }
        [HttpGet("caching-job-file")]
        public async Task<IActionResult> DowloadCachingJobFile([FromQuery] string filePath)
        {
            try
            {
                // Only the export files, which the export writes under the temp file folder, are served.
                if (!Path.GetFullPath(filePath).StartsWith(Path.GetFullPath(VELTATIA.TRS.WCF.DMS.Utilities.TempFile.Folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    // This exception is caught below like any other, so the caller gets a 500
                    // rather than a distinct refusal status.
                    throw new UnauthorizedAccessException("The requested file is outside the export folder.");
                }
                // The file is copied fully into memory, so the file handle is released before the
                // response is written.
                var memory = new MemoryStream();
                using (var stream = new FileStream(filePath, FileMode.Open))
                {
                    await stream.CopyToAsync(memory);
                }
                // Rewinding is needed because the copy leaves the position at the end; without it
                // the response body would be empty.
                memory.Position = 0;

                return File(memory, "text/csv");

            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return StatusCode(500);
            }
        }
        [HttpPost("get-cachinglog")]
        public async Task<IActionResult> GetCachingLog(CachingLogReportPagingCondition condition)
        {
            try
            {
                TrsUser trsUser = new TrsUser()
                {
                    Name = CurrentUser.UserName

                };
                var timeDifference = _apiUserService.GetCurrentTimeZoneUser(trsUser);
                var userDateFormat = _apiUserService.GetUserDateTimeFormat(trsUser);
                // Unlike the other actions, the current HttpContext is also handed to the business
                // layer.
                var result = await CachingJobBusiness.GetCachingLogRecordByLogCondition(condition, HttpContext,timeDifference, userDateFormat);
                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return StatusCode(500);
            }
        }

        [HttpGet("export-privilege")]
        public async Task<IActionResult> CheckIfUserHasExportPermission()
        {
            try
            {
                // No user lookup happens here; the business method takes no arguments, so any user
                // context it needs is not supplied by this action.
                var result = await CachingJobBusiness.CheckIfUserHasExportPermission();
                return Ok(result);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return StatusCode(500);
            }
        }
    }
}
