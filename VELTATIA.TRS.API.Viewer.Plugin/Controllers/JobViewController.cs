/*
 * Serves HTTP endpoints under api/viewer/JobView for caching job and caching log records:
 * querying, paging, adding, updating, deleting, exporting to files and downloading those files.
 * Most actions copy the request model field by field into the entity condition type the business
 * layer takes, resolve a new business object and data-access object from the DI container, and
 * wrap the result in Ok, turning failures into status 502. Report filtering first rewrites text
 * filters on enum-backed columns into comma-separated enum numbers through GetObjectIndex. Export
 * runs under the request's language culture and writes into a timestamped folder under the cache
 * location, and downloads are limited to files under that export root.
 */
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Services;
using VELTATIA.TRS.API.Viewer.Plugin.Business;
using VELTATIA.TRS.API.Viewer.Plugin.Filters.CorrespondenceSetting;
using VELTATIA.TRS.API.Viewer.Plugin.Models.JobView;
using VELTATIA.TRS.API.Viewer.Plugin.Resources;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Entity.Report;
using VELTATIA.TRS.Viewer.JobView.DataAccess.Interface;
using VELTATIA.TRS.Viewer.JobView.Interface;
using VELTATIA.TRS.Viewer.Plugin;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Viewer.Plugin.Controllers
{
    [Microsoft.AspNetCore.Mvc.Route("api/viewer/[controller]")]
    public class JobViewController : ViewerBaseController
    {
        #region Fields

        /// <summary>
        /// The three messages below are the first item of the tuple the export action returns; the
        /// error text is also returned when no caching job matched, not only on failure.
        /// </summary>
        public const string EXPORT_DELETE_SUCCESSFUL = "Export and delete caching job and related caching log records successfully.";
        public const string EXPORT_CACHINGJOB_SUCCESSFUL = "Export caching job and related caching log records successfully.";
        public const string EXPORT_CACHINGJOB_ERROR = "Error occurs when exporting & deleting caching job and related caching log. Please try again.";
        /// <summary>
        /// Column names that GetObjectIndex matches without regard to case to pick which enum a
        /// text filter is resolved against.
        /// </summary>
        private const string JOB_TYPE_COLUMN = "JobType";
        private const string STATUS_FLAG_COLUMN = "StatusFlag";
        private const string DOSSIER_TYPE_COLUMN = "DossierType";
        /// <summary>
        /// Written into a filter value in place of enum numbers; IsNotEmpty adds -1 and IsEmpty
        /// adds -2, and -2 is also the fallback when nothing matched.
        /// </summary>
        private const int FILTERTYPE_NOTISEMPTY = -1;
        private const int FILTERTYPE_ISEMPTY = -2;
        private ApiLoginService _apiLoginService;
        private ApiUserService _apiUserService;
        private readonly Dashboard _dashboardService;
        /// <summary>
        /// The export action and IsInExportFolder both build their paths from the cache location
        /// plus this folder name, so the two must stay in sync or downloads of fresh exports will
        /// be refused.
        /// </summary>
        private const string CACHINGJOB_EXPORT_FOLDER = "CachingJobExport";
        private readonly CachingJobBusiness _cachingJobBusiness;
        private readonly ILog _log = LogManager.GetLogger(typeof(JobViewController));

        #endregion Fields

        #region Constructor
        /// <summary>
        /// Dependencies are resolved from the static DI container here rather than injected; only
        /// the HTTP context accessor comes through the constructor, and it goes to the base
        /// controller.
        /// </summary>
        public JobViewController(IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _apiUserService = DIContainerAccess.Instance.Resolve<ApiUserService>();
            _apiLoginService = DIContainerAccess.Instance.Resolve<ApiLoginService>();
            _cachingJobBusiness = DIContainerAccess.Instance.Resolve<CachingJobBusiness>();
            _dashboardService = DIContainerAccess.Instance.Resolve<Dashboard>();
            // Kept as a lambda so HttpContext.RequestServices is read when an export runs inside a
            // request, not while the controller is being constructed.
            this.LocalizerFactory = () => (IStringLocalizerFactory)this.HttpContext.RequestServices.GetService(typeof(IStringLocalizerFactory));
        }

        private Func<IStringLocalizerFactory> LocalizerFactory { get; set; }

        /// <summary>
        /// Reads the configuration on every access; the export path reads it several times per
        /// request, so a configuration change between reads can alter the limit mid-export.
        /// </summary>
        private int MaxRecordsToExport
        {
            get
            {
                int maxRecordsToExport = 100000;
                // The null-conditional chain turns a missing configuration, settings collection or
                // key into an empty check, leaving the default of 100000.
                if (!string.IsNullOrEmpty(ViewerAppSettings.Configuration?.AppSettings.Settings?["CachingJob.MaxRecordsToExport"]?.Value))
                {
                    try
                    {
                        // A value such as "250000" gives 250000; a non-numeric or out-of-range
                        // value makes Convert.ToInt32 throw, which is logged below and leaves the
                        // default in place.
                        maxRecordsToExport = Convert.ToInt32(ViewerAppSettings.Configuration?.AppSettings.Settings?["CachingJob.MaxRecordsToExport"].Value);
                    }
                    catch (Exception ex)
                    {
                        this._log.Error($"Invalid format to get 'CachingJob.LimitedRecordExport' from Web.config - {ex.Message}.  So by default: {maxRecordsToExport}", ex);
                    }
                }

                return maxRecordsToExport;
            }
        }

        #endregion Constructor

        #region Utilities
        /// <summary>
        /// Each call resolves a new data-access object, built with the transaction flag, and a new
        /// business object wrapping it, so separate calls never share a data-access instance.
        /// </summary>
        private IJobViewBusiness CreateJobViewBusiness(bool isTransaction = false)
        {
            IJobDBAccess dataAccess = DIContainerAccess.Instance.Resolve<IJobDBAccess>(new List<object> { isTransaction });
            return DIContainerAccess.Instance.Resolve<IJobViewBusiness>(new List<object> { dataAccess });
        }
        private JobCachingBusiness CreateJobCachingBusiness(bool isTransaction = false)
        {
            IJobDBAccess dataAccess = DIContainerAccess.Instance.Resolve<IJobDBAccess>(new List<object> { isTransaction });
            return DIContainerAccess.Instance.Resolve<JobCachingBusiness>(new List<object> { dataAccess });
        }

        /// <summary>
        /// The data-access object is always resolved with false here, whatever isTransaction is
        /// passed.
        /// </summary>
        private ILogViewBusiness CreateLogViewBusiness(bool isTransaction = false)
        {
            ILogDBAccess dataAccess = DIContainerAccess.Instance.Resolve<ILogDBAccess>(new List<object> { false });
            return DIContainerAccess.Instance.Resolve<ILogViewBusiness>(new List<object> { dataAccess });
        }
        #endregion Utilities

        #region Actions
        /// <summary>
        /// Returns true when GetCachingJobExport finds no job for the filter or every job found has
        /// the NA status name; any other status makes it false.
        /// </summary>
        [HttpPut]
        [Route("IsJobProcessings")]
        public async Task<IActionResult> IsJobProcessings([FromBody] CachingJobReportPagingCondition condition)
        {
            try
            {
                var result = false;
                var cachingJobReportPagingCondition = new VELTATIA.TRS.Viewer.JobView.Entity.CachingJobReportPagingCondition();
                cachingJobReportPagingCondition.DossierType = condition.DossierType;
                cachingJobReportPagingCondition.JobType = condition.JobType;
                cachingJobReportPagingCondition.EndDateTime = condition.EndDateTime;
                cachingJobReportPagingCondition.StartDateTime = condition.StartDateTime;
                cachingJobReportPagingCondition.Status = condition.Status;
                // The two empty strings are passed through to the business layer as they stand;
                // only the five filter fields copied above shape the query.
                var res = CreateJobViewBusiness().GetCachingJobExport(cachingJobReportPagingCondition, string.Empty, string.Empty);
                if (IsProcessing(res))
                {
                    result = true;
                }

                IActionResult actionResult = null;
                // The Ok result is created on a thread-pool task and awaited, so the action
                // completes asynchronously even though the business call above ran synchronously.
                await Task.Factory.StartNew(() =>
                {
                    actionResult = Ok(result);
                });

                return actionResult;
            }
            catch (Exception ex)
            {
                this._log.Error("failed to get GetCachingJobExport", ex);
                return StatusCode(502);
            }
        }

        /// <summary>
        /// Starts at true and stops at the first job whose StatusFlag is not the NA name of
        /// DossierStage; an empty list therefore yields true, and a null StatusFlag would throw.
        /// </summary>
        private bool IsProcessing(List<VELTATIA.TRS.Viewer.JobView.Entity.CachingJob> jobExportList)
        {
            var processing = true;
            foreach (var item in jobExportList)
            {
                if (!item.StatusFlag.Equals(System.Enum.GetName(typeof(DossierStage), DossierStage.NA)))
                {
                    processing = false;
                    break;
                }
            }

            return processing;
        }

        /// <summary>
        /// Copies the filter fields and the Id into the entity condition and returns, with status
        /// 200, the integer the business delete reports; any exception becomes 502.
        /// </summary>
        [HttpDelete]
        [Route("DeleteCachingJobRecord")]
        public async Task<IActionResult> DeleteCachingJobRecord([FromBody] CachingJobReportPagingCondition condition)
        {
            // Starts at -1, but it is only returned after the business call has replaced it; the
            // catch path returns 502 instead.
            int result = -1;
            try
            {
                var cachingJobReportPagingCondition = new VELTATIA.TRS.Viewer.JobView.Entity.CachingJobReportPagingCondition();
                cachingJobReportPagingCondition.DossierType = condition.DossierType;
                cachingJobReportPagingCondition.JobType = condition.JobType;
                cachingJobReportPagingCondition.EndDateTime = condition.EndDateTime;
                cachingJobReportPagingCondition.StartDateTime = condition.StartDateTime;
                cachingJobReportPagingCondition.Status = condition.Status;
                cachingJobReportPagingCondition.Id = condition.Id;
                result = CreateJobViewBusiness().DeleteCachingJobRecord(cachingJobReportPagingCondition);
                IActionResult actionResult = null;
                await Task.Factory.StartNew(() =>
                {
                    actionResult = Ok(result);
                });

                return actionResult;
            }
            catch (Exception exception)
            {
                this._log.Error("Failed to delete Caching Job & Caching Log data", exception);
                return StatusCode(502);
            }
        }

        /// <summary>
        /// Copies paging, sorting, date, type and status fields plus every filter object, converts
        /// the enum-backed filters to numbers, and returns the paged report.
        /// </summary>
        [HttpPost]
        [Route("GetCachingJobReport")]
        public async Task<IActionResult> GetCachingJobReport([FromBody] CachingJobReportPagingCondition condition)
        {
            var result = new VELTATIA.TRS.Viewer.JobView.Entity.JobViewReport();
            try
            {
                var cachingJobReportPagingCondition = new VELTATIA.TRS.Viewer.JobView.Entity.CachingJobReportPagingCondition();
                cachingJobReportPagingCondition.DossierType = condition.DossierType;
                cachingJobReportPagingCondition.JobType = condition.JobType;
                cachingJobReportPagingCondition.EndDateTime = condition.EndDateTime;
                cachingJobReportPagingCondition.StartDateTime = condition.StartDateTime;
                cachingJobReportPagingCondition.Status = condition.Status;
                cachingJobReportPagingCondition.PageIndex = condition.PageIndex;
                cachingJobReportPagingCondition.PageSize = condition.PageSize;
                cachingJobReportPagingCondition.SortColumn = condition.SortColumn;
                cachingJobReportPagingCondition.SortType = condition.SortType;
                // Filters are copied in request order, and the index-based rewrite below depends
                // on that order being kept.
                condition.FilterObjectList.ForEach(item => cachingJobReportPagingCondition.FilterObjectList.Add(new VELTATIA.TRS.Viewer.Entity.Report.FilterObject
                {
                    ColumnName = item.ColumnName,
                    DataType = item.DataType,
                    Type = item.Type,
                    Value = item.Value
                }));
                // Assumes the client sends at least eight filters in fixed positions: index 0 is
                // job type, 3 is dossier type and 7 is status flag; a shorter list throws and the
                // action returns 502.
                cachingJobReportPagingCondition.FilterObjectList[0].Value = GetObjectIndex(cachingJobReportPagingCondition.FilterObjectList[0].Value, cachingJobReportPagingCondition.FilterObjectList[0].Type, JOB_TYPE_COLUMN);
                cachingJobReportPagingCondition.FilterObjectList[3].Value = GetObjectIndex(cachingJobReportPagingCondition.FilterObjectList[3].Value, cachingJobReportPagingCondition.FilterObjectList[3].Type, DOSSIER_TYPE_COLUMN);
                cachingJobReportPagingCondition.FilterObjectList[7].Value = GetObjectIndex(cachingJobReportPagingCondition.FilterObjectList[7].Value, cachingJobReportPagingCondition.FilterObjectList[7].Type, STATUS_FLAG_COLUMN);
                result = CreateJobViewBusiness().GetCachingJobReport(cachingJobReportPagingCondition);

                IActionResult actionResult = null;
                await Task.Factory.StartNew(() =>
                {
                    actionResult = Ok(result);
                });

                return actionResult;
            }
            catch (Exception exception)
            {
                this._log.Error("Failed to get Caching Job report", exception);
                return StatusCode(502);
            }
        }

        /// <summary>
        /// Turns a text filter into a comma-separated list of enum numbers by testing each member
        /// name of the enum chosen for the column. For IsEmpty each member adds -2, so a
        /// three-member enum gives "-2,-2,-2"; a column outside the three known names, or no match
        /// at all, gives "-2".
        /// </summary>
        public string GetObjectIndex(string value, FilterType filterType, string columnName)
        {
            var valueList = new List<int>();
            Type enumType = null;
            // Column names are matched with a case-insensitive invariant comparison, so
            // "statusflag" selects JobStatus just as "StatusFlag" does.
            if (STATUS_FLAG_COLUMN.Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
            {
                enumType = typeof(JobStatus);
            }
            else if (JOB_TYPE_COLUMN.Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
            {
                enumType = typeof(JobType);
            }
            else if (DOSSIER_TYPE_COLUMN.Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
            {
                enumType = typeof(ApplicationType);
            }

            if (enumType != null)
            {
                // Iterates the enum's defined values; the (int) casts below require an int-backed
                // enum.
                foreach (var item in Enum.GetValues(enumType))
                {
                    switch (filterType)
                    {
                        case FilterType.Contains:
                            // Contains and DoesnotContain compare lower-cased text, so value must
                            // be non-null here or ToLower throws.
                            if (item.ToString().ToLower().Contains(value.ToLower()))
                            {
                                valueList.Add((int)item);
                            }

                            break;

                        case FilterType.DoesnotContain:
                            if (!item.ToString().ToLower().Contains(value.ToLower()))
                            {
                                valueList.Add((int)item);
                            }

                            break;

                        case FilterType.EndsWith:
                            if (item.ToString().EndsWith(value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                valueList.Add((int)item);
                            }

                            break;

                        case FilterType.StartsWith:
                            if (item.ToString().StartsWith(value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                valueList.Add((int)item);
                            }

                            break;

                        case FilterType.EqualTo:
                            if (item.ToString().Equals(value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                valueList.Add((int)item);
                            }

                            break;

                        case FilterType.NotEqualTo:
                            if (!item.ToString().Equals(value, StringComparison.InvariantCultureIgnoreCase))
                            {
                                valueList.Add((int)item);
                            }

                            break;

                        // IsNotEmpty and IsEmpty ignore the value and add their sentinel once per
                        // enum member, so the list repeats the same number.
                        case FilterType.IsNotEmpty:
                            valueList.Add(FILTERTYPE_NOTISEMPTY);
                            break;

                        case FilterType.IsEmpty:
                            valueList.Add(FILTERTYPE_ISEMPTY);
                            break;
                    }
                }
            }

            // Filter types not handled by the switch, or a value that matched no member, leave the
            // list empty, so -2 is used.
            if (valueList.Count == 0)
            {
                valueList.Add(FILTERTYPE_ISEMPTY);
            }

            // Numbers are joined with commas and no spaces, for example "1,3".
            return string.Join(",", valueList.Select(e => e.ToString()).ToArray());
        }

        /// <summary>
        /// Looks up a single caching job by its id and returns it with status 200, or 502 if the
        /// lookup throws.
        /// </summary>
        [Route("getById/{id}")]
        public async Task<IActionResult> GetById(long id)
        {
            VELTATIA.TRS.Viewer.JobView.Entity.CachingJob job = null;
            try
            {
                job = CreateJobViewBusiness().GetById(id);

                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(job);
                });

                return result;
            }
            catch (Exception exception)
            {
                this._log.Error("Failed to get CachingJob By Job Id", exception);
                return StatusCode(502);
            }
        }

        /// <summary>
        /// The API exports (and optionally deletes) records in Caching Job and Caching Log table.
        /// Then returns the result message and the list of exported file paths.
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="isDeleted"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("ExportAndDeleteCachingJob/{isDeleted}")]
        public async Task<IActionResult> ExportAndDeleteCachingJob([FromBody] CachingJobReportPagingCondition condition, bool isDeleted = false)
        {
            // filePaths is what the response carries; listFilePath receives the export helper's
            // result and is copied into it.
            string strResult = string.Empty;
            List<string> filePaths = new List<string>();
            List<string> listFilePath = new List<string>();

            // Inside the folder path is divided into directories by date.
            string currentTime = DateTime.Now.ToString("yyyy-MM-dd hh.mm.ss tt");
            // The folder is cache location \ CachingJobExport \ timestamp; the stamp uses a
            // 12-hour clock with an AM/PM designator and dots instead of colons, so it is usable
            // as a folder name.
            var dataPathDestination = string.Format("{0}\\{1}\\{2}", CacheConfiguration.Instance.GetCacheLocation(), CACHINGJOB_EXPORT_FOLDER, currentTime);

            try
            {
                var viewerApi = new VELTATIA.TRS.Viewer.JobView.Entity.CachingJobReportPagingCondition();
                viewerApi.DossierType = condition.DossierType;
                viewerApi.JobType = condition.JobType;
                viewerApi.EndDateTime = condition.EndDateTime;
                viewerApi.StartDateTime = condition.StartDateTime;
                viewerApi.Status = condition.Status;
                viewerApi.Lang = condition.Lang;

                // Exceptions from the helper, including the record-limit JobViewException, are
                // rethrown there and end in the 502 below.
                listFilePath = ExportAndDeleteCachingJob(viewerApi, dataPathDestination, isDeleted);
                if (listFilePath.Count > 0)
                {
                    foreach (var filePath in listFilePath)
                    {
                        filePaths.Add(filePath);
                    }

                    // Any returned path counts as success; the message then depends only on
                    // whether deletion was requested.
                    strResult = isDeleted ? EXPORT_DELETE_SUCCESSFUL : EXPORT_CACHINGJOB_SUCCESSFUL;
                }
                else
                {
                    // Reached when no caching job matched the filter, because the helper then
                    // exports nothing and returns an empty list; the response is still 200.
                    strResult = EXPORT_CACHINGJOB_ERROR;
                }

                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(new Tuple<string, List<string>>(strResult, filePaths));
                });

                return result;
            }
            catch (Exception exception)
            {
                this._log.Error("Failed to get a list of CachingJob / CachingLog export file", exception);
                return StatusCode(502);
            }
        }

        /// <summary>
        /// Resolves the given path to an absolute path and sends the file's bytes only when it lies
        /// under the export root; otherwise UnauthorizedAccessException is thrown.
        /// </summary>
        public FileResult DownloadFiles(string filePath)
        {
            // GetFullPath resolves relative parts such as "..", so the prefix check below sees the
            // real target rather than the text the caller sent.
            var fullPath = Path.GetFullPath(filePath);
            if (!IsInExportFolder(fullPath))
            {
                throw new UnauthorizedAccessException("The requested file is not an export file.");
            }

            // The download name comes from the raw path argument, while the bytes are read from
            // the resolved full path.
            var fileName = GetFileName(filePath);
            byte[] fileContent = System.IO.File.ReadAllBytes(fullPath);
            return this.File(fileContent, "application/x-msdownload", fileName);
        }

        private bool IsInExportFolder(string fullPath)
        {
            // The trailing separator is trimmed and one is appended again, so the root always ends
            // with exactly one separator and a sibling folder such as "CachingJobExportOld" cannot
            // pass the prefix test.
            var exportFolder = Path.GetFullPath(string.Format("{0}\\{1}", CacheConfiguration.Instance.GetCacheLocation(), CACHINGJOB_EXPORT_FOLDER))
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Case-insensitive because Windows paths are; the check compares text only and does
            // not test that the file exists.
            return fullPath.StartsWith(exportFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the text after the last backslash, so "C:\\x\\job.csv" gives "job.csv"; with no
        /// backslash LastIndexOf is -1 and Substring(0) returns the whole string.
        /// </summary>
        public string GetFileName(string filePath)
        {
            int index = filePath.LastIndexOf("\\");
            return filePath.Substring(index + 1);
        }
        
        /// <summary>
        /// Fetches the matching caching jobs and their logs, localizes headers and enum columns for
        /// the requested language, enforces the record limit, and hands everything to a
        /// transactional business call that writes the files and optionally deletes. Returns the
        /// file paths, or an empty list when no job matched.
        /// </summary>
        public List<string> ExportAndDeleteCachingJob(VELTATIA.TRS.Viewer.JobView.Entity.CachingJobReportPagingCondition condition, string exportLocation, bool isDeleted = false)
        {
            List<string> listFilePath = new List<string>();
            try
            {
                // Sets the UI culture of the current thread so the localizer below returns strings
                // in condition.Lang; an unknown culture name makes the constructor throw, which is
                // logged and rethrown.
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(condition.Lang);
                // The full filtered list is loaded here; its size is what the record limit is
                // checked against.
                var cachingJobResultList = this.CreateJobViewBusiness(false).GetCachingJobExport(condition, string.Empty, string.Empty);

                // Resolves its own CachingJobBusiness, shadowing the controller field of the same
                // name for the rest of this method.
                var _cachingJobBusiness = DIContainerAccess.Instance.Resolve<CachingJobBusiness>();
                var stringLocation = this.LocalizerFactory().Create(typeof(ViewerPluginResource));
                var cachingStrHeader = _cachingJobBusiness.GetHeaderCachingReport(stringLocation);
                var cachingLogStrHeader = _cachingJobBusiness.GetHeaderCachingLogReport(stringLocation);

                // Replaces dossier type, job type and status values with their localized resource
                // text for the CSV rows; all other fields are copied as they are.
                var cachingJobExportModelList = cachingJobResultList.Select(x => new VELTATIA.TRS.Viewer.JobView.Entity.CachingJobReportCSVModel
                {
                    Id = x.Id,
                    DossierType = _cachingJobBusiness.GetKeyResourceDossierType(x.DossierType, stringLocation),
                    EndDateTime = x.EndDateTime,
                    FolderName = x.FolderName,
                    IsArchivedRepository = x.IsArchivedRepository,
                    JobType = _cachingJobBusiness.GetKeyResourceJobType(x.JobType, stringLocation),
                    StatusFlag = _cachingJobBusiness.GetKeyResourceJobStatus(x.StatusFlag, stringLocation),
                    StartDateTime = x.StartDateTime,
                    UpdatingBy = x.UpdatingBy,
                    StartDateTimeString = x.StartDateTimeString,
                    EndDateTimeString = x.EndDateTimeString,
                    RepositoryKey = x.RepositoryKey,
                }).ToList();

                // Logs are fetched with the same condition before the job count is checked, so
                // they are loaded even when there are no jobs or the limit is exceeded.
                var cachingLogExportModelList = this.CreateLogViewBusiness(false).GetCachingLogRecodByJobCondition(condition, string.Empty, string.Empty);
                if (cachingJobResultList.Count > 0)
                {
                    // With the default limit, 100001 jobs throw and 100000 are allowed; the
                    // exception carries the resource key "JobView.Export.LimitedRecord".
                    if (cachingJobResultList.Count > this.MaxRecordsToExport)
                    {
                        throw new JobViewException("JobView.Export.LimitedRecord", $"Please be narrow down records by changing filter because records are limited by {this.MaxRecordsToExport} records by configuration.");
                    }

                    // Stores the Id of the last job in the fetched order on the condition before
                    // it is passed to the export call.
                    condition.Id = cachingJobResultList[cachingJobResultList.Count - 1].Id;

                    // Uses a business object whose data access was resolved with the transaction
                    // flag set; the limit is passed on together with the headers, rows, logs and
                    // the delete flag.
                    listFilePath = this.CreateJobViewBusiness(true).ExportAndDeleteCachingJob(condition, exportLocation, this.MaxRecordsToExport, cachingStrHeader, cachingLogStrHeader, cachingJobExportModelList, cachingLogExportModelList, isDeleted);
                }
            }
            catch (Exception ex)
            {
                this._log.Error("Failed to get a list of CachingJob / CachingLog export file", ex);
                // Rethrows after logging so the calling action can turn the failure into a 502
                // response.
                throw;
            }

            return listFilePath;
        }

        /// <summary>
        /// Copies the posted job fields into the entity and returns whatever AddCachingJob gives
        /// back; EndDateTime is not copied.
        /// </summary>
        [HttpPost]
        [Route("AddCachingJob")]
        public async Task<IActionResult> AddCachingJob([FromBody] CachingJob job)
        {
            try
            {
                var cachingJob = new VELTATIA.TRS.Viewer.JobView.Entity.CachingJob();
                cachingJob.JobType = job.JobType;
                cachingJob.StartDateTime = job.StartDateTime;
                cachingJob.StatusFlag = job.StatusFlag;
                cachingJob.UpdatingBy = job.UpdatingBy;
                cachingJob.FolderName = job.FolderName;
                cachingJob.DossierType = job.DossierType;
                cachingJob.RepositoryKey = job.RepositoryKey;
                cachingJob.IsArchivedRepository = job.IsArchivedRepository;

                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // The business call runs inside the awaited task, so its exceptions surface at
                    // the await and reach the catch below.
                    result = Ok(CreateJobViewBusiness().AddCachingJob(cachingJob));
                });

                return result;
            }
            catch (Exception exception)
            {
                // Any failure, including one from the business call, returns 502 and the exception
                // is not logged.
                return StatusCode(502);
            }
        }

        /// <summary>
        /// Updates only the end time and status of the job identified by JobId and returns the
        /// business result.
        /// </summary>
        [HttpPut]
        [Route("UpdateCachingJob")]
        public async Task<IActionResult> UpdateCachingJob([FromBody] CachingJob cachingJob)
        {
            try
            {
                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    // EndDateTime.Value throws InvalidOperationException when no end time is
                    // posted, which ends in the 502 below.
                    result = Ok(CreateJobViewBusiness().UpdateCachingJob(cachingJob.JobId, cachingJob.EndDateTime.Value, cachingJob.StatusFlag));
                });

                return result;
            }
            catch (Exception exception)
            {
                return StatusCode(502);
            }
        }

        /// <summary>
        /// Returns the caching logs that belong to jobs matching the filter fields and Id; no
        /// paging, sorting or filter objects are copied.
        /// </summary>
        [HttpPut]
        [Route("GetCachingLogRecodByJobCondition")]
        public async Task<IActionResult> GetCachingLogRecodByJobCondition([FromBody] CachingJobReportPagingCondition condition)
        {
            var result = new VELTATIA.TRS.Viewer.JobView.Entity.LogViewReport();
            try
            {
                var cachingJobReportPagingCondition = new VELTATIA.TRS.Viewer.JobView.Entity.CachingJobReportPagingCondition();
                cachingJobReportPagingCondition.DossierType = condition.DossierType;
                cachingJobReportPagingCondition.JobType = condition.JobType;
                cachingJobReportPagingCondition.EndDateTime = condition.EndDateTime;
                cachingJobReportPagingCondition.StartDateTime = condition.StartDateTime;
                cachingJobReportPagingCondition.Status = condition.Status;
                cachingJobReportPagingCondition.Id = condition.Id;
                // The business object's data access is resolved with false, as in every
                // CreateLogViewBusiness call.
                result = CreateLogViewBusiness().GetCachingLogRecodByJobCondition(cachingJobReportPagingCondition, string.Empty, string.Empty);

                IActionResult actionResult = null;
                await Task.Factory.StartNew(() =>
                {
                    actionResult = Ok(result);
                });

                return actionResult;
            }
            catch (Exception exception)
            {
                this._log.Error("Failed to get Caching Log by CachingJobReportPagingCondition", exception);
                return StatusCode(502);
            }
        }

        /// <summary>
        /// Pages the logs of one job, named by JobId, with the client's sorting and column filters,
        /// then localizes each log entry's text before returning it.
        /// </summary>
        [HttpPost]
        [Route("GetCachingLogRecordByLogCondition")]
        public async Task<IActionResult> GetCachingLogRecordByLogCondition([FromBody] CachingJobReportPagingCondition condition)
        {
            var result = new VELTATIA.TRS.Viewer.JobView.Entity.LogViewReport();
            try
            {
                var cachingLogReportPagingCondition = new VELTATIA.TRS.Viewer.JobView.Entity.CachingLogReportPagingCondition();
                cachingLogReportPagingCondition.PageSize = condition.PageSize;
                cachingLogReportPagingCondition.PageIndex = condition.PageIndex;
                cachingLogReportPagingCondition.SortColumn = condition.SortColumn;
                cachingLogReportPagingCondition.SortType = condition.SortType;
                // The request's JobId becomes the log condition's CachingJobId; the filter objects
                // are passed on as they are, with no enum conversion.
                cachingLogReportPagingCondition.CachingJobId = condition.JobId;
                condition.FilterObjectList.ForEach(item => cachingLogReportPagingCondition.FilterObjectList.Add(new VELTATIA.TRS.Viewer.Entity.Report.FilterObject
                {
                    ColumnName = item.ColumnName,
                    DataType = item.DataType,
                    Type = item.Type,
                    Value = item.Value
                }));
                result = CreateLogViewBusiness().GetCachingLogRecordByLogCondition(cachingLogReportPagingCondition);

                foreach (var log in result.LogViewlList)
                {
                    // Overwrites each log's StringResourceID with the text the business returns
                    // for condition.Lang, so clients receive display text in that field rather
                    // than the stored resource ID.
                    log.StringResourceID = this._cachingJobBusiness.GetCachingLogDescriptionStr(log, condition.Lang);
                }

                IActionResult actionResult = null;
                await Task.Factory.StartNew(() =>
                {
                    actionResult = Ok(result);
                });

                return actionResult;
            }
            catch (Exception exception)
            {
                this._log.Error("Failed to get Caching Log by CachingLogReportPagingCondition", exception);
                return StatusCode(502);
            }
        }

        /// <summary>
        /// Returns the business result for the given job id; this action has no try/catch, so a
        /// failure is not turned into 502 here.
        /// </summary>
        [HttpGet]
        [Route("IsAllLogSuccess/{jobId}")]
        public async Task<IActionResult> IsAllLogSuccess(long jobId)
        {
            IActionResult result = null;
            await Task.Factory.StartNew(() =>
            {
                result = Ok(CreateLogViewBusiness().IsAllLogSuccess(jobId));
            });
            return result;
        }

        /// <summary>
        /// Copies every posted log field into the entity and returns the result of AddCachingLog,
        /// or 502 on any failure.
        /// </summary>
        [HttpPost]
        [Route("AddCachingLog")]
        public async Task<IActionResult> AddCachingLog([FromBody] CachingLog log)
        {
            try
            {
                var cachingJob = new VELTATIA.TRS.Viewer.JobView.Entity.CachingLog();
                cachingJob.CachingJobId = log.CachingJobId;
                cachingJob.StartDateTime = log.StartDateTime;
                cachingJob.Action = log.Action;
                cachingJob.ObjectType = log.ObjectType;
                cachingJob.ObjectName = log.ObjectName;
                cachingJob.Status = log.Status;
                cachingJob.AddtionalInfo = log.AddtionalInfo;
                cachingJob.ErrorMessage = log.ErrorMessage;
                cachingJob.StringResourceID = log.StringResourceID;
                cachingJob.Param0 = log.Param0;
                cachingJob.Param1 = log.Param1;
                cachingJob.Param2 = log.Param2;
                cachingJob.Param3 = log.Param3;

                IActionResult result = null;
                await Task.Factory.StartNew(() =>
                {
                    result = Ok(CreateLogViewBusiness().AddCachingLog(cachingJob));
                });
                return result;
            }
            catch (Exception exception)
            {
                return StatusCode(502);
            }
        }

        /// <summary>
        /// Loads the recent caching-job widgets for the signed-in user and the given tab; the
        /// CachingJobPermission filter runs before the action.
        /// </summary>
        [HttpGet("widget-caching")]
        [CachingJobPermission]
        public async Task<List<VELTATIA.TRS.Viewer.JobView.Entity.CachingJobWiget>> GetRecentWidget([FromQuery] string tabName)
        {
            var user = this._apiLoginService.User;
            var timeZoneid = this._apiUserService.GetCurrentTimeZoneUser(user);
            // The user's time-zone offset is computed here and passed to the business, along with
            // the raw time zone id.
            TimeSpan diffTime = DateTimeHelper.GetDiffTime(timeZoneid);
            // Widget settings are loaded from the dashboard service first, and the business call
            // receives them together with the user's ID as a string.
            WidgetSettingModel[] Widgets = await _dashboardService.LoadWidgetSettings();
            return await this.CreateJobCachingBusiness().GetCachingJobWidgets(this._apiLoginService.User.ID.ToString(), diffTime, tabName, Widgets, timeZoneid);
        }
        #endregion Actions
    }
}
