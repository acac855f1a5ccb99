/*
 * Serves the caching job and caching log screens of the viewer API. It turns a user's paging and
 * filter request into a job view service query, converts dates between the user's time zone and
 * the server's local zone, and maps the returned rows into report models. Before any query, filter
 * values on the status, job type and dossier type columns are rewritten from display text into
 * comma-separated enum integers. The export path loads jobs, then their logs by job id, replaces
 * log resource IDs with text from a resource dictionary, and hands everything to the job view
 * service to write files and optionally delete. Localized headers, enum labels and log
 * descriptions come from an IStringLocalizer for ViewerPluginResource, obtained through
 * LocalizerFactory.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Extensions.Localization;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.Report;
using log4net;
using VELTATIA.TRS.Viewer.Plugin;
using System.Linq;
using System.IO;
using VELTATIA.TRS.Viewer.JobView.Entity;
using VELTATIA.TRS.Viewer.JobView.Service.Contract;
using VELTATIA.TRS.Viewer.Configuration;
using VELTATIA.TRS.Viewer.Utilities;
using VELTATIA.TRS.Common.Utility;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.API.Viewer.Plugin.Models.CachingJob;
using Microsoft.AspNetCore.Http;
using System.Resources;
using System.Threading;
using System.Globalization;
using VELTATIA.TRS.API.Viewer.Plugin.Resources;
using VELTATIA.TRS.Common.Utility.Helper;
using System.Text.Json;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Viewer.Plugin.Helper;
using VELTATIA.TRS.Viewer.JobView.Interface;
using VELTATIA.TRS.Viewer.JobView.DataAccess.Interface;
using VELTATIA.TRS.API.Viewer.Plugin.Business.Administrator;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business
{
    /// <summary>
    /// Business layer over the job view service and data access for caching jobs and their logs;
    /// all collaborators are resolved on demand from DIContainerAccess rather than injected.
    /// </summary>
    public class CachingJobBusiness : ViewerBaseBusiness
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly LicenseBusiness _licenseBusiness;
        #region Properties
        private const string STATUS_FLAG_COLUMN = "StatusFlag";
        private const string JOB_TYPE_COLUMN = "JobType";
        private const string DOSSIER_TYPE_COLUMN = "DossierType";
        /// <summary>
        /// Sentinel written into a rebuilt filter value when the filter asks for non-empty values
        /// instead of matching enum names.
        /// </summary>
        private const int FILTERTYPE_NOTISEMPTY = -1;
        /// <summary>
        /// Sentinel written when the filter asks for empty values, and also whenever no enum member
        /// matched, so a filter never becomes an empty string.
        /// </summary>
        private const int FILTERTYPE_ISEMPTY = -2;
        private const string CACHINGJOB_EXPORT_FOLDER = "CachingJobExport";
        private const string DATE_TIME_FORMAT = "MM/dd/yyyy HH:mm:ss";

        /// <summary>
        /// Kept as a delegate so the factory is looked up from the request services each time it is
        /// invoked, not once at construction.
        /// </summary>
        protected Func<Microsoft.Extensions.Localization.IStringLocalizerFactory> LocalizerFactory { get; set; }
        #endregion

        public CachingJobBusiness()
        {
            _licenseBusiness = DIContainerAccess.Instance.Resolve<LicenseBusiness>(null);
            // Goes through IHttpContextAccessor, so the factory comes from whichever request is
            // current when the delegate runs.
            LocalizerFactory = () => (IStringLocalizerFactory)DIContainerAccess.Instance.Resolve<IHttpContextAccessor>().HttpContext.RequestServices.GetService(typeof(IStringLocalizerFactory));
        }

        #region InitJobViewBusiness
        /// <summary>
        /// The isTransaction flag reaches the data access through the resolver's argument list.
        /// That data access instance is then the argument for resolving the business object, so the
        /// two resolves must run in this order.
        /// </summary>
        private IJobViewBusiness CreateJobViewBusiness(bool isTransaction = false)
        {
            IJobDBAccess jobViewDataAccess = DIContainerAccess.Instance
                .Resolve<IJobDBAccess>(new List<dynamic>() { isTransaction });
            return DIContainerAccess.Instance
                .Resolve<IJobViewBusiness>(new List<dynamic>() { jobViewDataAccess });
        }
        #endregion

        #region InitLogViewBusiness
        /// <summary>
        /// Same two-step resolve as CreateJobViewBusiness, for the log side: log data access first,
        /// then the log business built on it.
        /// </summary>
        private ILogViewBusiness CreateLogViewBusiness(bool isTransaction = false)
        {
            ILogDBAccess logViewDataAccess = DIContainerAccess.Instance.Resolve<ILogDBAccess>(new List<dynamic>() { isTransaction });
            return DIContainerAccess.Instance.Resolve<ILogViewBusiness>(new List<dynamic>() { logViewDataAccess });
        }
        #endregion

        #region GetCachingJobReport
        /// <summary>
        /// Mutates the incoming condition in place: it sets the user id, converts both dates,
        /// rewrites filter values and fills the region lists, then passes it to the service. Dates
        /// are parsed with DateTime.Parse in the current culture, moved from the user's zone to
        /// local time and reformatted as "yyyy-MM-dd HH:mm:ss", so the service always receives that
        /// sortable form.
        /// </summary>
        public async Task<CachingJobReport> GetCachingJobReport(CachingJobReportPagingCondition condition, string timeZoneid, string timeFormat)
        {
            var searchObjectTypeList = new List<ObjectType>();
            searchObjectTypeList.Add(ObjectType.CachingDocument);
            searchObjectTypeList.Add(ObjectType.CachingFolder);
            searchObjectTypeList.Add(ObjectType.CachingLog);
            searchObjectTypeList.Add(ObjectType.CachingJob);
            condition.UserId = this.CurrentUser.ID.ToString();

            //Get the start time in format yyyy-MM-dd HH:mm:ss
            condition.StartDateTime 
                = VELTATIA.TRS.Common.Utility.Helper.DateTimeHelper.ConvertDateTimeFromUserZoneToLocalZone(DateTime.Parse(condition.StartDateTime), timeZoneid).ToString("yyyy-MM-dd HH:mm:ss");
            //Get the end time in format yyyy-MM-dd HH:mm:ss
            condition.EndDateTime
                = DateTimeHelper.ConvertDateTimeFromUserZoneToLocalZone(DateTime.Parse(condition.EndDateTime), timeZoneid).ToString("yyyy-MM-dd HH:mm:ss");
            // Must run before the service call, since the query compares these columns by enum
            // integer, not by display text.
            RebuildFilterObjectList(condition.FilterObjectList);
            //check listRegionSupporteCTD, listRegionSupporteCTD4 null from client send or not 
            if (string.IsNullOrEmpty(condition.ListRegionSupporteCTD) || string.IsNullOrEmpty(condition.ListRegionSupporteCTD4))
            {
                var licenseBusiness = DIContainerAccess.Instance.Resolve<LicenseBusiness>(null);
                var lstDTDSupport = licenseBusiness.GetListDTDSupport();
                var lstDTDeCTD4Support = licenseBusiness.GetListDTDeCTD4Support();
                var lstDTDEAEUSupport = licenseBusiness.GetListDTDEAEUSupport();
                var isSupportECopy = licenseBusiness.IsSupportNonEctd("eCopy");
                var isSupportEStar = licenseBusiness.IsSupportNonEctd("eStar");

                var listRegionSupporteCTD = string.Join(",", lstDTDSupport.Select(key => key));
                // Keys are joined unquoted here, and the "eCTD4" part is removed, so a key
                // "ABeCTD4" becomes "AB". An empty license list gives "" and is replaced by "None"
                // below.
                var listRegionSupporteCTD4 = string.Join(",", lstDTDeCTD4Support.Select(key => key.Replace("eCTD4", "")));
                var listRegionSupportEAEU = string.Join(",", lstDTDEAEUSupport.Select(key => key));
                condition.ListRegionSupporteCTD = string.IsNullOrEmpty(listRegionSupporteCTD) ? "None" : listRegionSupporteCTD;
                condition.ListRegionSupporteCTD4 = string.IsNullOrEmpty(listRegionSupporteCTD4) ? "None" : listRegionSupporteCTD4;
                condition.ListRegionSupportEAEU = string.IsNullOrEmpty(listRegionSupportEAEU) ? "None" : listRegionSupportEAEU;

                condition.IsSupportECopy = isSupportECopy;
                condition.IsSupportEStar = isSupportEStar;
            }

            CachingJobReport result = null;
            // ResolveFunc runs the lambda against a resolved IJobViewService and returns its
            // result. A null result leaves the method returning null rather than an empty report.
            var cachingJobReport = DIContainerAccess.Instance.ResolveFunc<IJobViewService, JobViewReport>(
              e => e.GetCachingJobReport(condition));
            if (cachingJobReport != null)
            {
                // Null start or end times stay null; other times are converted from local time
                // back to the user's zone and formatted with the caller's timeFormat.
                result = new CachingJobReport
                {
                    JobViewList = cachingJobReport.JobViewList.Select(i => new CachingJobDataItem
                    {
                        DossierType = i.DossierType,
                        EndDateTime = i.EndDateTime == null ? i.EndDateTime?.ToString(timeFormat) : DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(i.EndDateTime.Value, timeZoneid).ToString(timeFormat),
                        FolderName = i.FolderName,
                        Id = i.Id,
                        IsArchivedRepository = i.IsArchivedRepository,
                        JobType = i.JobType,
                        NumberLogRecords = i.NumberLogRecords,
                        RepositoryKey = i.RepositoryKey,
                        RepositoryName = i.RepositoryName,
                        RepositoryPath = i.RepositoryPath,
                        RepositoryType = i.RepositoryType,
                        StartDateTime = i.StartDateTime == null ? i.StartDateTime?.ToString(timeFormat) : DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(i.StartDateTime.Value, timeZoneid).ToString(timeFormat),
                        StatusFlag = i.StatusFlag,
                        UpdatingBy = i.UpdatingBy,
                        Region = i.Region,
                        IsManual = i.isManual,
                    }).ToList(),
                    TotalRecord = cachingJobReport.TotalRecord
                };
            }

            // All work is synchronous; the result is only wrapped in a completed task.
            return await Task.FromResult(result).ConfigureAwait(false);
        }
        #endregion

        #region GetCachingLogReport
        /// <summary>
        /// Queries one page of logs through the service and converts each StartDateTime from local
        /// time to the user's zone. Each item's StringResourceID is filled with the rendered
        /// description text, not the raw resource ID.
        /// </summary>
        public async Task<CachingLogReport> GetCachingLogRecordByLogCondition(CachingLogReportPagingCondition logCondition, HttpContext httpContext, string timeZoneid, string timeFormat)
        {
            //get list caching log
            var logViewBusiness = DIContainerAccess.Instance.ResolveFunc<IJobViewService, LogViewReport>(
                  e => e.GetCachingLogRecordByLogCondition(logCondition));

            DIContainerAccess.Instance.Resolve<IJobViewService>(null);

            // Replaced before the list is built below, because ToList runs the Select, and every
            // GetCachingLogDescriptionStr call in it, right away with this factory.
            LocalizerFactory = () => (IStringLocalizerFactory)httpContext.RequestServices.GetService(typeof(IStringLocalizerFactory));

            return await Task.FromResult(new CachingLogReport
            {
                LogViewList = logViewBusiness.LogViewlList.Select(i => new CachingLogDataItem()
                {
                    Action = i.Action,
                    AddtionalInfo = i.AddtionalInfo,
                    CachingJobId = i.CachingJobId,
                    ErrorMessage = i.ErrorMessage,
                    Id = i.Id,
                    ObjectName = i.ObjectName,
                    ObjectType = i.ObjectType,
                    Param0 = i.Param0,
                    Param1 = i.Param1,
                    Param2 = i.Param2,
                    Param3 = i.Param3,
                    StartDateTime = DateTimeHelper.ConvertDateTimeFromLocalZone2UserZone(i.StartDateTime, timeZoneid).ToString(timeFormat),
                    Status = i.Status,
                    StringResourceID = GetCachingLogDescriptionStr(i, logCondition.Lang),
                }).ToList(),
                TotalRecord = logViewBusiness.TotalRecord
            });
        }

        /// <summary>
        /// Sets the current thread's UI culture to lang so the localizer reads that language; the
        /// culture stays set on the thread afterwards. new CultureInfo throws on a null or unknown
        /// culture name, so lang must be a valid culture.
        /// </summary>
        public string GetCachingLogDescriptionStr(CachingLog item, string lang)
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(lang);
            // LocalizerFactory gives the request's factory (set by the constructor, and again by
            // GetCachingLogRecordByLogCondition from the context it is given).
            var stringLocalizer = LocalizerFactory().Create(typeof(ViewerPluginResource));

            if (item != null && item.StringResourceID != null)
            {
                if (!string.IsNullOrEmpty(item.StringResourceID))
                {
                    // Placeholders map to {0} ObjectName, {1}–{4} Param0–Param3 and {5}
                    // ErrorMessage. A pattern "{0} failed: {5}" with ObjectName "docA" and
                    // ErrorMessage "timeout" gives "docA failed: timeout".
                    var stringPattern = stringLocalizer[item.StringResourceID].Value.ToString();
                    return string.Format(stringPattern, item.ObjectName, item.Param0, item.Param1, item.Param2, item.Param3, item.ErrorMessage);
                }
                else
                {
                    // With an empty resource ID, the five raw fields are joined with single
                    // spaces; null fields become empty text, leaving double spaces.
                    return string.Format("{0} {1} {2} {3} {4}", item.Action, item.ObjectType, item.ObjectName, item.AddtionalInfo, item.ErrorMessage);
                }
            }

            // Reached when StringResourceID is null, so the description is returned as null.
            return item.StringResourceID;
        }
        #endregion

        #region ExportAndDeleteCachingJob
        /// <summary>
        /// Rewrites Value in place on matching filter objects, leaving filters on other columns
        /// untouched. The sequence is enumerated directly, so it must not be null.
        /// </summary>
        private void RebuildFilterObjectList(IEnumerable<FilterObject> filterObjects)
        {
            foreach (var filterObject in filterObjects)
            {
                if (STATUS_FLAG_COLUMN.Equals(filterObject.ColumnName, StringComparison.InvariantCultureIgnoreCase)
                    || JOB_TYPE_COLUMN.Equals(filterObject.ColumnName, StringComparison.InvariantCultureIgnoreCase)
                    || DOSSIER_TYPE_COLUMN.Equals(filterObject.ColumnName, StringComparison.InvariantCultureIgnoreCase))
                {
                    string value = GetObjectIndex(filterObject.Value, filterObject.Type, filterObject.ColumnName);
                    filterObject.Value = value;
                }
            }
        }

        /// <summary>
        /// Maps a filter's text to the integer values of the enum behind the column: JobStatus,
        /// JobType or ApplicationType. Each enum member is tested against the text according to the
        /// filter type, and every match adds its integer value. Name matching ignores case. For
        /// example, StartsWith "comp" on the status column matches only JobStatus.Completed and
        /// yields that member's integer as a string; two matches give "a,b".
        /// </summary>
        private string GetObjectIndex(string value, FilterType filterType, string columnName)
        {
            List<int> lstIndex = new List<int>();
            Type resourceEnum = null;

            if (STATUS_FLAG_COLUMN.Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
            {
                resourceEnum = typeof(JobStatus);
            }
            else if (JOB_TYPE_COLUMN.Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
            {
                resourceEnum = typeof(JobType);
            }
            else if (DOSSIER_TYPE_COLUMN.Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
            {
                resourceEnum = typeof(ApplicationType);
            }

            // An unknown column leaves resourceEnum null, so the result falls through to the
            // empty-match sentinel.
            if (resourceEnum != null)
            {
                foreach (var item in Enum.GetValues(resourceEnum))
                {
                    switch (filterType)
                    {
                        case FilterType.EqualTo:
                            if (item.ToString().Equals(value, StringComparison.InvariantCultureIgnoreCase)) { lstIndex.Add((int)item); }
                            break;
                        case FilterType.Contains:
                            if (item.ToString().ToLower().Contains(value.ToLower())) { lstIndex.Add((int)item); }
                            break;
                        case FilterType.EndsWith:
                            if (item.ToString().EndsWith(value, StringComparison.InvariantCultureIgnoreCase)) { lstIndex.Add((int)item); }
                            break;
                        case FilterType.StartsWith:
                            if (item.ToString().StartsWith(value, StringComparison.InvariantCultureIgnoreCase)) { lstIndex.Add((int)item); }
                            break;
                        // Adds the sentinel once per enum member, so the result repeats it, as in
                        // "-1,-1,-1" for a three-member enum.
                        case FilterType.IsNotEmpty:
                            lstIndex.Add(FILTERTYPE_NOTISEMPTY);
                            break;
                        case FilterType.IsEmpty:
                            if (item.ToString().Equals(value, StringComparison.InvariantCultureIgnoreCase)) { lstIndex.Add((int)item); }
                            break;
                        case FilterType.GreaterThanOrEqualTo:
                            lstIndex.Add(FILTERTYPE_NOTISEMPTY);
                            break;
                        case FilterType.LessThanOrEqualTo:
                            lstIndex.Add(FILTERTYPE_ISEMPTY);
                            break;
                    }
                }
            }

            // No matches produce "-2", the same value as an explicit empty filter.
            if (lstIndex.Count == 0) { lstIndex.Add(FILTERTYPE_ISEMPTY); }

            // Comma-joined with no spaces, e.g. "1,3".
            return string.Join(",", lstIndex.Select(e => e.ToString()).ToArray());
        }

        /// <summary>
        /// Builds a fresh condition from the model instead of reusing it, then loads jobs, loads
        /// their logs, localizes both, and lets the service write the export files. The isDeleted
        /// flag is passed through so the service can also delete the exported jobs. It returns the
        /// file names the service reports.
        /// </summary>
        public async Task<IEnumerable<string>> ExportAndDelete(CachingJobReportPagingCondition model, string timeZoneid, 
            string timeFormat,
            Dictionary<string, string> resources,
            Dictionary<string, string> reportHeaders,
            Dictionary<string, string> reportLogHeaders,
            bool isDeleted = false)
        {
            var licenseBusiness = DIContainerAccess.Instance.Resolve<LicenseBusiness>(null);
            var lstDTDSupport = licenseBusiness.GetListDTDSupport();
            var lstDTDeCTD4Support = licenseBusiness.GetListDTDeCTD4Support();
            var lstDTDEAEUSupport = licenseBusiness.GetListDTDEAEUSupport();
            var isSupportECopy = licenseBusiness.IsSupportNonEctd("eCopy");
            var isSupportEStar = licenseBusiness.IsSupportNonEctd("eStar");

            // Unlike GetCachingJobReport, each key is wrapped in double quotes here, so keys "AB"
            // and "CD" give "\"AB\",\"CD\""; an empty list still becomes "None".
            var listRegionSupporteCTD = string.Join(",", lstDTDSupport.Select(key => "\"" + key + "\""));
            var listRegionSupporteCTD4 = string.Join(",", lstDTDeCTD4Support.Select(key => "\"" + key.Replace("eCTD4", "") + "\""));
            var listRegionSupportEAEU = string.Join(",", lstDTDEAEUSupport.Select(key => "\"" + key + "\""));
            if (model.FilterObjectList != null)
            {
                RebuildFilterObjectList(model.FilterObjectList);
            }
            var conditionCachingJob = new CachingJobReportPagingCondition
            {
                UserId = this.CurrentUser.ID.ToString(),
                JobType = model.JobType,
                DossierType = model.DossierType,
                Status = (model.Status),
                StartDateTime = DateTimeHelper.ConvertDateTimeFromUserZoneToLocalZone(DateTime.Parse(model.StartDateTime), timeZoneid).ToString("yyyy-MM-dd HH:mm:ss"),
                EndDateTime = DateTimeHelper.ConvertDateTimeFromUserZoneToLocalZone(DateTime.Parse(model.EndDateTime), timeZoneid).ToString("yyyy-MM-dd HH:mm:ss"),
                FilterObjectList = model.FilterObjectList,
                ListRegionSupporteCTD = string.IsNullOrEmpty(listRegionSupporteCTD) ? "None" : listRegionSupporteCTD,
                ListRegionSupporteCTD4 = string.IsNullOrEmpty(listRegionSupporteCTD4) ? "None" : listRegionSupporteCTD4,
                ListRegionSupportEAEU = string.IsNullOrEmpty(listRegionSupportEAEU) ? "None" : listRegionSupportEAEU,
                IsSupportECopy = isSupportECopy,
                IsSupportEStar = isSupportEStar,
                IsManual = model.IsManual,
            };
            // Local time with a 12-hour clock and AM/PM, used as the export subfolder name, e.g.
            // "2-05.07.09 PM"-style suffixes; two exports in the same second share one folder.
            var nameDateTime = DateTime.Now.ToString("yyyy-MM-dd hh.mm.ss tt");
            // Built with backslashes under the configured cache location:
            // <cache>\CachingJobExport\<timestamp>.
            var exportLocation = $"{CacheConfiguration.Instance.GetCacheLocation()}\\{CACHINGJOB_EXPORT_FOLDER}\\{nameDateTime}";
            List<string> lstFileName = new ();
            try
            {
                var cachingJobs = CreateJobViewBusiness().GetCachingJobExport(conditionCachingJob, timeZoneid, timeFormat);
                // Passing the exported job ids as FilterObjects limits the log query to those
                // jobs, so this must follow the job query and precede the log query.
                conditionCachingJob.FilterObjects = cachingJobs.Select(x => (object)x.Id).ToList();
                var logViewBusiness = CreateLogViewBusiness().GetCachingLogRecodByJobCondition(conditionCachingJob, timeZoneid, timeFormat);

                // Enum columns become display text looked up in the caller's resources dictionary;
                // dates are copied as the job query returned them.
                List<CachingJobReportCSVModel> cachingJobsReportCSV = cachingJobs.Select(x => new CachingJobReportCSVModel
                {
                    Id = x.Id,
                    DossierType = ResourcesHelper.GetKeyResourceDossierType(x.DossierType, resources),
                    EndDateTime = x.EndDateTime,
                    FolderName = x.FolderName,
                    IsArchivedRepository = x.IsArchivedRepository,
                    JobType = ResourcesHelper.GetKeyResourceJobType(x.JobType, resources),
                    StatusFlag = ResourcesHelper.GetKeyResourceJobStatus(x.StatusFlag, resources),
                    StartDateTime = x.StartDateTime,
                    StartDateTimeString = x.StartDateTimeString,
                    EndDateTimeString = x.EndDateTimeString,
                    UpdatingBy = x.UpdatingBy,
                    RepositoryKey = x.RepositoryKey,
                    RepositoryName = x.RepositoryName
                }).ToList();

                // The null-conditional check skips localization when the log result is null or
                // empty.
                if (logViewBusiness?.LogViewlList.Count > 0)
                {
                    foreach (var item in logViewBusiness.LogViewlList)
                    {
                        //Get keyresource from dictionary
                        if (!string.IsNullOrEmpty(item.StringResourceID))
                        {
                            // Each non-empty resource ID must be a key in resources (the resx holds
                            // every ID the agents' JobLogger writes). Otherwise the dictionary indexer
                            // throws, and the export fails through the general catch below.
                            item.StringResourceID = resources[item.StringResourceID];
                        }
                    }
                }
                // The service writes the files and, when isDeleted is set, removes the jobs; it
                // returns the names of the files it produced.
                lstFileName = DIContainerAccess.Instance.ResolveFunc<IJobViewService, List<string>>(
                   e => e.ExportAndDeleteCachingJob(conditionCachingJob, exportLocation, reportHeaders, reportLogHeaders, cachingJobsReportCSV, logViewBusiness, isDeleted));

                var lstDownloadFileName = new List<string>();
                // Copies the names one by one into a new list; an empty result returns an empty
                // list.
                if (lstFileName.Count > 0)
                {
                    foreach (string fileName in lstFileName)
                    {
                        lstDownloadFileName.Add(fileName);
                    }
                }
                return await Task.FromResult(lstDownloadFileName).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // An export record-limit error is rethrown with only its message so the front end
                // can show it; the original exception and stack are not kept.
                if (ex is JobViewException && (ex as JobViewException).ExceptionCode == "JobView.Export.LimitedRecord")
                {
                    //throw limit exceed exception to front-end
                    throw new Exception(ex.Message);
                }
                // Every other failure is logged and rethrown wrapped, with the original exception
                // as the inner exception.
                Log.Error("failed to get a list file name CachingJob / CachingLog", ex);
                throw new Exception($"ExportAndDelete throw and error: ", ex);
            }
        }

        /// <summary>
        /// Grants export only if the current user holds the CacheConfiguration privilege among the
        /// viewer admin privileges for the AdminTool module.
        /// </summary>
        public async Task<bool> CheckIfUserHasExportPermission()
        {
#pragma warning disable CS1998
            // The privilege lookup is synchronous; the CS1998 warning is suppressed around the
            // Task.FromResult wrapper.
            return await Task.FromResult(
                DIContainerAccess.Instance.ResolveFunc<IUserManagementService, Common.Security.Base.Privileges>(
                    e => PrivilegeHelper.LoadPrivileges(typeof(ViewerAdminPrivileges), e.GetUserViewerAdminPrivileges(this.CurrentUser.ID, (long)ViewerModules.AdminTool, true)))
                .GetPrivilege(ViewerAdminPrivileges.CacheConfiguration));
#pragma warning restore CS1998
        }

        #region GetKeyResource
        /// <summary>
        /// Maps a JobType to its resource key and returns the localized text. Any member not listed
        /// falls to "JobType.Validation", so adding a JobType needs a case here to get its own
        /// label.
        /// </summary>
        public string GetKeyResourceJobType(JobType jobType, IStringLocalizer stringLocalizer)
        {
            var resourceKey = string.Empty;
            switch (jobType)
            {
                case JobType.Discovery:
                    resourceKey = "caching.log.type.discovery";
                    break;
                case JobType.Discovery_DCTM:
                    resourceKey = "caching.log.type.discoveryDctm";
                    break;
                case JobType.Discovery_FD:
                    resourceKey = "caching.log.type.discoveryFD";
                    break;
                case JobType.Discovery_FS:
                    resourceKey = "caching.log.type.discoveryFS";
                    break;
                case JobType.Discovery_SP:
                    resourceKey = "caching.log.type.discoverySP";
                    break;
                case JobType.Discovery_TORTENEX:
                    resourceKey = "caching.log.type.discoveryTortenex";
                    break;
                case JobType.Discovery_XP:
                    resourceKey = "caching.log.type.discoveryXP";
                    break;
                case JobType.EctdCaching:
                    resourceKey = "caching.log.type.ectdCaching";
                    break;
                case JobType.TMF:
                    resourceKey = "caching.log.type.TMFCaching";
                    break;
                case JobType.Discovery_S3:
                    resourceKey = "caching.log.type.discoveryS3";
                    break;
                 case JobType.Discovery_Cara:
                    resourceKey = "caching.log.type.discoveryCara";
                    break;
                default:
                    resourceKey = "JobType.Validation";
                    break;
            }

            return stringLocalizer[resourceKey]?.Value;
        }

        /// <summary>
        /// Only Processing and Completed have their own keys; every other status is labelled with
        /// the failed key.
        /// </summary>
        public string GetKeyResourceJobStatus(JobStatus jobStatus, IStringLocalizer stringLocalizer)
        {
            var resourceKey = string.Empty;
            switch (jobStatus)
            {
                case JobStatus.Processing:
                    resourceKey = "caching.log.status.processing";
                    break;
                case JobStatus.Completed:
                    resourceKey = "caching.log.status.completed";
                    break;
                default:
                    resourceKey = "caching.log.status.failed";
                    break;
            }

            return stringLocalizer[resourceKey]?.Value;
        }

        /// <summary>
        /// Maps each ApplicationType to a "type.dossier.*" key; values outside the listed cases get
        /// the "type.dossier.None" label.
        /// </summary>
        public string GetKeyResourceDossierType(ApplicationType applicationType, IStringLocalizer stringLocalizer)
        {
            var resourceKey = string.Empty;
            switch (applicationType)
            {
                case ApplicationType.EctdApplication:
                    resourceKey = "type.dossier.eCTD";
                    break;
                case ApplicationType.NonEctdApplication:
                    resourceKey = "type.dossier.NonECTD";
                    break;
                case ApplicationType.Tmf:
                    resourceKey = "type.dossier.TMF";
                    break;
                case ApplicationType.Unknown:
                    resourceKey = "type.dossier.Unknow";
                    break;
                case ApplicationType.eCTD4Application:
                    resourceKey = "type.dossier.eCTD4";
                    break;
                case ApplicationType.EAEUApplication:
                    resourceKey = "type.dossier.EAEU";
                    break;
                default:
                    resourceKey = "type.dossier.None";
                    break;
            }

            return stringLocalizer[resourceKey]?.Value;
        }
        #endregion

        #region GetHeaderCachingReport
        /// <summary>
        /// Column headers for the caching job CSV. Keys are CachingJobReportCSVModel property names
        /// except RepositoryKey, IsArchivedRepository and Id. Values are localized from
        /// "cachingjob.report.header." plus the lowercased name, so StatusFlag reads
        /// "cachingjob.report.header.statusflag". Order follows reflection order of the properties.
        /// </summary>
        public Dictionary<string, string> GetHeaderCachingReport(IStringLocalizer stringLocalizer)
        {
            var dicHeaders = new Dictionary<string, string>();
            PropertyInfo[] PropertyInfos = typeof(CachingJobReportCSVModel).GetProperties().
                Where(x => x.Name != "RepositoryKey" && x.Name != "IsArchivedRepository" && x.Name != "Id").
                ToArray();
            foreach (PropertyInfo pi in PropertyInfos)
            {
                dicHeaders.Add(pi.Name, stringLocalizer["cachingjob.report.header." + pi.Name.ToLower()]?.Value);
            }

            return dicHeaders;
        }
        #endregion

        #region GetHeaderCachingLogReport
        /// <summary>
        /// Column headers for the caching log CSV, built from CachingLog properties minus the raw
        /// fields that are folded into the description. Keys use "cachinglog.report.header." plus
        /// the lowercased property name.
        /// </summary>
        public Dictionary<string, string> GetHeaderCachingLogReport(IStringLocalizer stringLocalizer)
        {
            var dicHeaders = new Dictionary<string, string>();
            PropertyInfo[] PropertyInfos = typeof(CachingLog).GetProperties().
                Where(x => x.Name != "Id" && x.Name != "Action"
                && x.Name != "ObjectType" && x.Name != "AddtionalInfo"
                && x.Name != "ErrorMessage" && x.Name != "Param0"
                && x.Name != "Param1" && x.Name != "Param2" && x.Name != "Param3")
                .ToArray();
            foreach (PropertyInfo pi in PropertyInfos)
            {
                dicHeaders.Add(pi.Name, stringLocalizer["cachinglog.report.header." + pi.Name.ToLower()]?.Value);
            }
            // Added last so the rendered description column follows the property-based columns.
            dicHeaders.Add("Description", stringLocalizer["cachinglog.report.header.description"]?.Value);

            return dicHeaders;
        }
        #endregion

        #endregion

        /// <summary>
        /// Returns DateTimeHelper's offset for the given time zone id, wrapped in a completed task.
        /// </summary>
        public async Task<TimeSpan> GetDiffTime(string timeZoneid)
        {
            return await Task.FromResult(DateTimeHelper.GetDiffTime(timeZoneid));
        }
    }
}
