using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using log4net;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Data of the eCTD dashboard widgets: the user's reviews, submissions by status, job times by
    /// region and application type, and dossiers processed by region. Rows of applications the
    /// user is not granted are left out.
    /// </summary>
    public class WidgetsBusiness : BaseLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string Ectdxpress = "eCTDXPress";
        private const string SubmissionStatusType = "Submission Status";
        private const string CommentStatusType = "Comment Status";
        /// <summary>Days (or records) a widget covers when its setting is missing.</summary>
        private const int DefaultRecords = 7;

        #region Unity Dependency

        [Dependency]
        public Func<Dashboard> GetDashboardFunc { get; set; }

        [Dependency]
        public Func<IDBJobQueueRepository> GetDBJobQueueRepository { get; set; }

        [Dependency]
        public Func<IDBMyReviewRepository> GetDBMyReviewRepository { get; set; }

        [Dependency]
        public Func<IGrantedEctdApplication> GetGrantedEctdApplication { get; set; }

        [Dependency]
        public Func<ICustomStatus> GetCustomStatusService { get; set; }

        #endregion

        #region My review

        /// <summary>
        /// The open reviews assigned to the user, newest first, up to the "my-review" widget's
        /// record count.
        /// </summary>
        public async Task<List<MyReviewViewModel>> GetMyReviewResource(string tabName, CancellationToken token)
        {
            var recordCount = await GetRecordCount("my-review");
            if (token.IsCancellationRequested)
            {
                return new List<MyReviewViewModel>();
            }

            var statusNames = GetStatusNames(CommentStatusType);
            return GetMyReviews()
                .OrderByDescending(review => review.CreationDate)
                .Take(recordCount)
                .Select(review => new MyReviewViewModel
                {
                    Key = review.CommentKey,
                    Subject = review.Subject,
                    Documment = review.Documment,
                    Status = statusNames.TryGetValue(review.CommentStatus, out var name) ? name : review.CommentStatus.ToString(),
                    ApplicationKey = review.ApplicationKey,
                    ApplicationName = review.ApplicationName,
                    SequenceNumber = review.SequenceNumber,
                    CreatedDate = review.CreationDate
                }).ToList();
        }

        /// <summary>
        /// The user's reviews as the My Review widget lists them: the comment, its application and
        /// sequence.
        /// </summary>
        public Task<List<MyReviewWidgetModel>> GetWidgetMyReviewData()
        {
            var result = GetMyReviews()
                .OrderByDescending(review => review.CreationDate)
                .Select(review => new MyReviewWidgetModel
                {
                    ID = review.CommentKey,
                    ItemName = review.ApplicationName,
                    SubItem = review.SequenceNumber,
                    Title = review.Subject
                }).ToList();
            return Task.FromResult(result);
        }

        private List<MyReviewDbModel> GetMyReviews()
        {
            var table = GetDBMyReviewRepository().GetWidgetMyReviewData(LoggedinUser.ID);
            var granted = GetGrantedApplicationKeys();
            return table.AsEnumerable()
                .Select(row => new MyReviewDbModel
                {
                    CommentKey = Convert.ToInt64(row["COMMENTKEY"]),
                    Subject = Convert.ToString(row["SUBJECT"]),
                    Documment = Convert.ToString(row["DOCUMMENT"]),
                    AssignedUserKey = Convert.ToInt64(row["ASSIGNEDUSERKEY"]),
                    CommentStatus = Convert.ToInt32(row["COMMENTSTATUS"]),
                    CreationDate = Convert.ToDateTime(row["CREATIONDATE"]),
                    ApplicationKey = Convert.ToInt64(row["APPLICATIONKEY"]),
                    ApplicationName = Convert.ToString(row["APPLICATIONNAME"]),
                    SequenceNumber = Convert.ToString(row["SEQUENCENUMBER"]),
                    SubmissionKey = Convert.ToInt64(row["SUBMISSIONKEY"])
                })
                .Where(review => granted.Contains(review.ApplicationKey))
                .ToList();
        }

        #endregion

        #region Submission status

        /// <summary>
        /// The number of submissions of the granted applications per submission status, split by
        /// region.
        /// </summary>
        public Task<IEnumerable<SubmissionStatusModel>> GetSubmissionStatusWidget(CancellationToken token)
        {
            var statusNames = GetStatusNames(SubmissionStatusType);
            var submissions = new List<ISubmission>();
            using (var grantedApplications = GetGrantedEctdApplication())
            {
                foreach (IGrantedEctdApplication granted in grantedApplications.GetGrantedApplications(LoggedinUser, true))
                {
                    if (token.IsCancellationRequested)
                    {
                        return Task.FromResult(Enumerable.Empty<SubmissionStatusModel>());
                    }
                    if (granted.Application?.Submissions != null)
                    {
                        submissions.AddRange(granted.Application.Submissions.Cast<ISubmission>().Where(sub => sub != null));
                    }
                }
            }

            var result = submissions
                .GroupBy(sub => sub.Status)
                .Select(byStatus =>
                {
                    var statusName = statusNames.TryGetValue(byStatus.Key, out var name) ? name : byStatus.Key.ToString();
                    return new SubmissionStatusModel
                    {
                        StatusId = byStatus.Key,
                        StatusName = statusName,
                        Regions = byStatus.GroupBy(sub => sub.Region)
                            .Select(byRegion => new Models.Region { StatusName = statusName, RegionName = byRegion.Key, Count = byRegion.Count() })
                            .ToList()
                    };
                }).ToList();
            return Task.FromResult<IEnumerable<SubmissionStatusModel>>(result);
        }

        #endregion

        #region Job queue

        /// <summary>
        /// Average processing time per job type, over all regions and per region, for the jobs of
        /// the days the "jobqueue-by-region" widget covers.
        /// </summary>
        public async Task<JobqueueByByRegionViewModel> GetTimeProcessJobQueueByRegion()
        {
            var days = await GetRecordCount("jobqueue-by-region");
            var jobs = GetDBJobQueueRepository().GetTimeProcessJobQueueWidgetByRegion(days).AsEnumerable()
                .Select(row => new JobqueueByRegionDbModel
                {
                    ApplicationKey = Convert.ToInt64(row["APPLICATIONKEY"]),
                    JobType = Convert.ToInt32(row["JOBTYPE"]),
                    Region = Convert.ToString(row["REGION"]),
                    ProductName = Convert.ToString(row["PRODUCTNAME"]),
                    TotalSecond = Convert.ToInt32(row["TOTALSECOND"])
                }).ToList();
            jobs = FilterGranted(jobs, job => job.ApplicationKey, job => job.ProductName);

            var jobTypes = jobs.Select(job => job.JobType).Distinct().OrderBy(type => type).ToList();
            var regions = jobs.Select(job => job.Region).Distinct().OrderBy(region => region).ToArray();
            var totals = jobTypes.Select(type => new BarChartJobTypeViewModel
            {
                JobType = FormatJobType(type),
                Total = Average(jobs.Where(job => job.JobType == type))
            }).ToList();

            return new JobqueueByByRegionViewModel
            {
                Region = regions,
                JobTypeTotal = totals,
                BarChart = new ChartBarAllRegion
                {
                    TotalJobType = totals,
                    RegionData = regions.Select(region =>
                    {
                        var regionJobs = jobs.Where(job => job.Region == region).ToList();
                        return new RegionData
                        {
                            Region = region,
                            JobTypeData = jobTypes.Select(type => Average(regionJobs.Where(job => job.JobType == type))).ToArray(),
                            Total = Average(regionJobs)
                        };
                    }).ToList()
                },
                PieChart = regions.Length == 1
                    ? new ChartPieByRegion { RegionName = regions[0], Data = totals }
                    : null,
                IsShowAllRegion = regions.Length != 1
            };
        }

        /// <summary>
        /// The number of dossiers processed per region in the days the widget covers.
        /// </summary>
        public async Task<List<ApplicationRegions>> GetDossiersProcessedByRegion()
        {
            var days = await GetRecordCount("dossiers-processed-by-region");
            var rows = GetDBJobQueueRepository().GetDossiersProcessedByRegion(days).AsEnumerable()
                .Select(row => new
                {
                    ApplicationKey = Convert.ToInt64(row["APPLICATIONKEY"]),
                    Region = Convert.ToString(row["REGION"]),
                    ProductName = Convert.ToString(row["PRODUCTNAME"])
                }).ToList();
            return FilterGranted(rows, row => row.ApplicationKey, row => row.ProductName)
                .GroupBy(row => row.Region)
                .Select(byRegion => new ApplicationRegions { RegionName = byRegion.Key, Count = byRegion.Select(row => row.ApplicationKey).Distinct().Count() })
                .OrderBy(region => region.RegionName)
                .ToList();
        }

        /// <summary>
        /// The jobs of the days the widget covers with the application type (a regional metadata
        /// value) of their application.
        /// </summary>
        public async Task<List<TopApplicationTypeDbModel>> GetListTopApplicationTypesDB(CancellationToken token)
        {
            var days = await GetRecordCount("top-application-types-take-long-time");
            if (token.IsCancellationRequested)
            {
                return new List<TopApplicationTypeDbModel>();
            }
            var rows = GetDBJobQueueRepository().GetTopApplicationTypesThatTakeLongTime(days).AsEnumerable()
                .Select(row => new TopApplicationTypeDbModel
                {
                    ApplicationKey = Convert.ToInt64(row["APPLICATIONKEY"]),
                    JobType = Convert.ToInt32(row["JOBTYPE"]),
                    TotalSecond = Convert.ToInt32(row["TOTALSECOND"]),
                    ProductName = Convert.ToString(row["PRODUCTNAME"]),
                    Region = Convert.ToString(row["REGION"]),
                    RegionVersion = Convert.ToString(row["REGIONVERSION"]),
                    MetaDataName = Convert.ToString(row["METADATANAME"]),
                    MetaDataValue = Convert.ToString(row["METADATAVALUE"])
                }).ToList();
            return FilterGranted(rows, row => row.ApplicationKey, row => row.ProductName);
        }

        /// <summary>
        /// Average job time per job type, and per application type (its description where the
        /// region has one) the average per job type, slowest application types first.
        /// </summary>
        public Task<TopApplicationTypesThatTakeLongTimeModel> GetTopApplicationTypesThatTakeLongTime(List<TopApplicationTypeDbModel> jobs, CancellationToken token)
        {
            var jobTypes = jobs.Select(job => job.JobType).Distinct().OrderBy(type => type).ToList();
            var result = new TopApplicationTypesThatTakeLongTimeModel
            {
                JobTypes = jobTypes.Select(type => new JobTypeModel { JobType = FormatJobType(type), Total = Average(jobs.Where(job => job.JobType == type)) }).ToList(),
                ApplicationTypes = jobs
                    .GroupBy(job => job.MetaDataValue)
                    .Select(byType => new ApplicationTypeModel
                    {
                        MetaDataName = byType.Key,
                        DescriptiveMetaData = byType.Select(job => job.DescriptiveMetaData).FirstOrDefault(text => !string.IsNullOrEmpty(text)) ?? byType.Key,
                        JobTypeData = jobTypes.Select(type => Average(byType.Where(job => job.JobType == type))).ToArray(),
                        Total = Average(byType)
                    })
                    .OrderByDescending(type => type.Total)
                    .ToList()
            };
            return Task.FromResult(result);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The record (or day) count of the widget's setting; the default when it has none.
        /// </summary>
        protected async Task<int> GetRecordCount(string widgetName)
        {
            using (var dashboard = GetDashboardFunc())
            {
                var widgets = await dashboard.LoadWidgetSettings();
                var widget = widgets?.FirstOrDefault(setting => setting.Name == widgetName) as MultiRecordsWidgetSettingModel;
                return widget?.Records ?? DefaultRecords;
            }
        }

        /// <summary>
        /// Keys of the applications the user is granted.
        /// </summary>
        protected HashSet<long> GetGrantedApplicationKeys()
        {
            using (var grantedApplications = GetGrantedEctdApplication())
            {
                return new HashSet<long>(grantedApplications.GetGrantedApplications(LoggedinUser, true)
                    .Cast<IGrantedEctdApplication>()
                    .Where(granted => granted.Application != null)
                    .Select(granted => granted.Application.ID));
            }
        }

        /// <summary>
        /// Keeps eCTDXPress rows of granted applications and rows of other products; eCTDXPress rows
        /// without an application are kept as well.
        /// </summary>
        protected List<T> FilterGranted<T>(List<T> rows, Func<T, long> applicationKey, Func<T, string> productName)
        {
            var granted = GetGrantedApplicationKeys();
            return rows.Where(row => productName(row) != Ectdxpress || applicationKey(row) == 0 || granted.Contains(applicationKey(row))).ToList();
        }

        protected Dictionary<long, string> GetStatusNames(string statusType)
        {
            return GetCustomStatusService().GetCustomStatusCollection(statusType).Cast<ICustomStatus>()
                .GroupBy(status => status.ID)
                .ToDictionary(byId => byId.Key, byId => byId.First().Name);
        }

        private static int Average(IEnumerable<JobqueueByRegionDbModel> jobs)
        {
            var list = jobs.ToList();
            return list.Count == 0 ? 0 : list.Sum(job => job.TotalSecond) / list.Count;
        }

        private static int Average(IEnumerable<TopApplicationTypeDbModel> jobs)
        {
            var list = jobs.ToList();
            return list.Count == 0 ? 0 : list.Sum(job => job.TotalSecond) / list.Count;
        }

        private static string FormatJobType(int jobType)
        {
            return Enum.IsDefined(typeof(JobQueueType), jobType) ? ((JobQueueType)jobType).ToString() : jobType.ToString();
        }

        #endregion

        public override void Dispose()
        {
            GetDashboardFunc = null;
            GetDBJobQueueRepository = null;
            GetDBMyReviewRepository = null;
            GetGrantedEctdApplication = null;
            GetCustomStatusService = null;
            base.Dispose();
        }
    }
}
