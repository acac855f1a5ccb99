/*
 * Lists, converts, deletes, requeues, reprioritizes and creates job-queue entries through injected
 * factories. GetJobs merges Validation and RegionValidation jobs within a view-day window that
 * ConvertViewDay derives from the JobQueue.ViewDays setting. ToModel copies job options and
 * queue-row fields into a JobOptions model. CreateJob first runs GetJobOptions, which parses the
 * submission DTD, the folder path and the module bit mask and reads region package settings. It
 * then runs AddNewJobQueue, which fills default row values, inserts the row and writes an audit
 * entry. The job service and the object generator are created on first use and cached per
 * instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using VELTATIA.TRS.API.Val.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.Validation.Core.Interface;
using VELTATIA.TRS.Validation.Region.Core.Interface;
using Unity;

namespace VELTATIA.TRS.API.Val.Plugin.Business
{
    public class ValJobManager : BaseValLogic
    {
        #region Dependency - Configuration

        private IJob _jobqueue;

        [Dependency]
        public Func<IJob> CreateJobFunc { get; set; }
        [Dependency]
        public Func<IJobOptions> CreateJobOptionsFunc { get; set; }
        [Dependency]
        public Func<JobQueue> CreateJobQueueFunc { get; set; }

        /// <summary>
        /// Creates the job service on first access and reuses it afterwards, and stays null when no
        /// factory was injected.
        /// </summary>
        protected IJob JobQueueService
        {
            get
            {
                if (_jobqueue == null && CreateJobFunc != null)
                {
                    _jobqueue = CreateJobFunc();
                }

                return _jobqueue;
            }
        }

        [Dependency]
        public Func<JobQueueManagerDlgLogic> CreateJobQueueManagerDlgLogic { get; set; }
        [Dependency]
        public Lazy<ITrsApplication> GetTrsApplication { get; set; }

        private IObjectGenerator _objectGenerator;

        [Dependency]
        public Func<IObjectGenerator> CreateObjectGenerator { get; set; }

        /// <summary>
        /// Uses the same create-once caching as JobQueueService, here for the object generator that
        /// GetMaxFileSize reads configuration from.
        /// </summary>
        public IObjectGenerator ObjectGeneratorInstance
        {
            get
            {
                if (_objectGenerator == null && CreateObjectGenerator != null)
                {
                    _objectGenerator = CreateObjectGenerator();
                }

                return _objectGenerator;
            }
        }

        [Dependency]
        public Func<IReportJob> ReportJob { get; set; }

        #endregion
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()
                .DeclaringType);

        #region Val Job Manager Action
        /// <summary>
        /// Validation jobs come first, followed by RegionValidation jobs, and both use the same
        /// cutoff. The list is assigned only after both queries succeed, so any exception
        /// (including a null job service) is logged and an empty list is returned, which looks the
        /// same as having no jobs.
        /// </summary>
        public IList<IJob> GetJobs(string viewDay)
        {
            IList<IJob> gridData = new List<IJob>();
            try
            {
                gridData = JobQueueService.GetJobQueueList(JobQueueType.Validation, ConvertViewDay(viewDay))
                    .Concat(JobQueueService.GetJobQueueList(JobQueueType.RegionValidation, ConvertViewDay(viewDay))).ToList();
            }
            catch (Exception ex)
            {
                Log.Error("GetJobs", ex);
            }

            return gridData;
        }

        /// <summary>
        /// Copies each public IJobOptions property onto the same-named JobOptions property,
        /// skipping names with no settable match. Returns null when jobOptions is null; otherwise
        /// job must be non-null.
        /// </summary>
        public async Task<JobOptions> ToModel(IJobOptions jobOptions, VelvovoJobqueue job)
        {
            JobOptions result = null;

            if (jobOptions == null)
            {
                return await Task.FromResult(result);
            }
            var prps = typeof(IJobOptions).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty);
            var prtc = typeof(JobOptions).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty);
            result = new JobOptions();

            foreach (var prop in prps)
            {
                var target = prtc.FirstOrDefault(x => x.Name == prop.Name);
                if (target != null)
                {
                    // Same-named properties whose types do not fit make SetValue throw, so the two
                    // types must keep their shared property types compatible.
                    target.SetValue(result, prop.GetValue(jobOptions));
                }
            }
            // These queue-row values overwrite any same-named values copied from the options
            // above.
            result.JobKey = job.JobKey;
            result.ItemName = job.ItemName;
            result.SubItemName = job.SubItemName;
            result.JobStatus = job.JobStatus;
            result.Priority = job.Priority;
            result.StartDate = job.StartDate;
            result.EndDate = job.EndDate;
            result.UserName = job.UserName;
            result.Error = job.Error;
            result.Warning = job.Warning;
            result.Information = job.Information;
            result.ProductKey = job.ProductKey;
            result.JobType = job.JobType;
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Each entry of listJobKey must be a string holding a numeric job id, or the foreach cast
        /// or the conversion throws. Jobs are deleted one by one, each followed by its audit entry.
        /// If a later entry fails, the earlier deletions stay done.
        /// </summary>
        public async Task<bool> DeleteJobs(ArrayList listJobKey)
        {
            foreach (string item in listJobKey)
            {
                var job = CreateJobQueueManagerDlgLogic().GetJobWithID(Convert.ToInt64(item));
                job.DeleteDb();
                var jobType = Enum.GetName(typeof(JobQueueType), job.JobType);

                // The history entry records the job owner's name rather than the current user,
                // together with the id, the job type name and the item and sub-item names.
                GetServiceHelper().AuditTrailService.AuditAsync(
                            new TrsHistory(job.UserName, Convert.ToInt64(item),
                             12, "AuditTrail.Job.Deleted.3", jobType, job.DataModel.ItemName,
                                             job.DataModel.SubItemName));
            }

            return await Task.FromResult(true);
        }

        /// <summary>
        /// The work runs synchronously, and the Task only wraps the new job id for the async
        /// signature.
        /// </summary>
        public async Task<long> CreateJob(ValidationJobModel jobQueueOptions)
        {
            return await Task.FromResult(AddNewJobQueue(GetJobOptions(jobQueueOptions), jobQueueOptions.ProductId));
        }

        private IJobOptions GetJobOptions(ValidationJobModel jobQueueOptions)
        {
            var options = CreateJobOptionsFunc();
            options.IndexXml = jobQueueOptions.SubmissionLocation;

            // Convert.ToInt32 with base 16 parses these as hex, so the masks are 0x1, 0x10, 0x100,
            // 0x1000 and 0x10000, one hex digit per module. For example, ValidatedModules 0x101
            // sets only RetainM1 and RetainM3.
            options.RetainM1 = (jobQueueOptions.ValidatedModules & Convert.ToInt32("0x00001", 16)) > 0;
            options.RetainM2 = (jobQueueOptions.ValidatedModules & Convert.ToInt32("0x00010", 16)) > 0;
            options.RetainM3 = (jobQueueOptions.ValidatedModules & Convert.ToInt32("0x00100", 16)) > 0;
            options.RetainM4 = (jobQueueOptions.ValidatedModules & Convert.ToInt32("0x01000", 16)) > 0;
            options.RetainM5 = (jobQueueOptions.ValidatedModules & Convert.ToInt32("0x10000", 16)) > 0;

            // SubmissionDtd needs at least two space-separated tokens, region then version, and
            // extra tokens are ignored. A single token throws IndexOutOfRangeException. A double
            // space, as in "A  1.0", yields an empty version, because Trim only strips the ends.
            string[] DTDArray = jobQueueOptions.SubmissionDtd.Trim().Split(' ');
            string regionType = DTDArray[0], regionVersion = DTDArray[1];

            options.Region = regionType;
            options.RegionalDtdVersion = regionVersion;
            options.ValidationReport = jobQueueOptions.DoesExport;
            options.ClusterName = string.Empty;

            #region Destination Application Name and Sequence Number

            // Try to find the true index name in region package configuration <AppSetting> element.

            string isEmedsIndexName = ((IMefPackage)GetRegionMefPackage(regionType, regionVersion))?.Configuration?.AppSettings?.Settings?["R022IndexName"]?.Value;

            string indexName = string.Empty;

            // The index file name resolves to index-r-022.xml when the location ends with it.
            // Otherwise it is the package's R022IndexName setting, if that is set and the location
            // ends with it, and index.xml in every other case.
            if (string.IsNullOrEmpty(isEmedsIndexName))
            {
                indexName = jobQueueOptions.SubmissionLocation.EndsWith(@"index-r-022.xml") ? "index-r-022.xml" : "index.xml";
            }
            else
            {
                indexName = jobQueueOptions.SubmissionLocation.EndsWith(@"index-r-022.xml")
                        ? @"index-r-022.xml"
                        : jobQueueOptions.SubmissionLocation.EndsWith(isEmedsIndexName)
                                  ? isEmedsIndexName
                                  : "index.xml";
            }

            // Try to find folers named as XXXX. They should be SubmissionUnit and SequenceNumber. Sample \0104\0001\index.xml
            IList<string> pieces = jobQueueOptions.SubmissionLocation.Split('\\');

            // Trace: C:\data\0104\0001\index.xml splits into [C:, data, 0104, 0001, index.xml],
            // where index.xml sits at position 4, giving application 0104 and sequence 1. When the
            // name is absent, the location is taken to be the sequence folder itself, using its
            // last two pieces. A trailing backslash or a non-numeric sequence piece throws
            // FormatException. Only '\' separates the pieces.
            if (pieces.IndexOf(indexName) > 0)
            {
                options.DestinationApplicationName = pieces[pieces.IndexOf(indexName) - 2];
                options.DestinationSequenceNumber = Convert.ToInt32(pieces[pieces.IndexOf(indexName) - 1]);
            }
            else
            {
                options.DestinationApplicationName = pieces[pieces.Count - 2];
                options.DestinationSequenceNumber = Convert.ToInt32(pieces[pieces.Count - 1]);
            }
            #endregion

            options.ProfileRegion = jobQueueOptions.ProfileRegion;
            options.ProfileVersion = jobQueueOptions.ProfileVersion;
            options.ProfileId = jobQueueOptions.ProfileId.ToString();
            options.ProfileXmlId = jobQueueOptions.ProfileName;
            options.SkipValidationForPDFA = jobQueueOptions.SkipValidationForPDFA;

            // Config max file size of application.
            string maxFileSizeStr = GetMaxFileSize(regionType, regionVersion);
            // FileSizeLimit keeps its default when no MaxFileSize is configured, and a non-numeric
            // or negative setting throws on conversion to UInt32.
            if (!string.IsNullOrEmpty(maxFileSizeStr))
            {
                options.FileSizeLimit = Convert.ToUInt32(maxFileSizeStr);
            }

            // Copies the categories into a new string-keyed dictionary exposed as a non-generic
            // IDictionary for ValidateDataset.
            IDictionary ValidatedCategoryList = new Dictionary<string, string>();
            foreach (var kv in jobQueueOptions.ValidatedCategories)
            {
                ValidatedCategoryList.Add(kv.Key, kv.Value);
            }
            options.ValidateDataset = ValidatedCategoryList;

            return options;
        }

        /// <summary>
        /// Builds a queue row with Waiting status, priority 2, zero item keys and DateTime.MaxValue
        /// for all three dates. It then attaches the options, inserts the row with the optional
        /// product id, audits the queueing and returns the row's ID. The job type is set to
        /// Validation regardless of region.
        /// </summary>
        private long AddNewJobQueue(IJobOptions options, int? productId = null)
        {
            var newJob = CreateJobQueueFunc();

            newJob.DataModel.JobStatus = (long)JobQueueStatus.Waiting;
            newJob.DataModel.CreationDate = DateTime.MaxValue;
            newJob.DataModel.StartDate = DateTime.MaxValue;
            newJob.DataModel.EndDate = DateTime.MaxValue;
            newJob.DataModel.ItemKey = 0;
            newJob.DataModel.SubItemKey = 0;
            newJob.DataModel.Priority = 2;
            newJob.DataModel.ServerName = "";
            newJob.DataModel.Parameter = "";

            newJob.Options = options;
            newJob.JobType = JobQueueType.Validation;
            newJob.DataModel.UserName = ServiceHelper.LoginService.User.Name;
            newJob.DataModel.ItemName = options.DestinationApplicationName;
            // The sequence number is zero-padded to four digits, so 1 becomes "0001".
            newJob.DataModel.SubItemName = options.DestinationSequenceNumber.ToString("0000");

            GetServiceHelper().LoginService.User = LoggedinUser;
            newJob.InsertDb(JobQueueStatus.Waiting, productId);
            var jobType = Enum.GetName(typeof(JobQueueType), newJob.JobType);

            ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(newJob.ID,
                                            12, "AuditTrail.Job.Queued.3", jobType, newJob.DataModel.ItemName,
                                            newJob.DataModel.SubItemName));

            return newJob.ID;
        }

        /// <summary>
        /// Delegates to a newly created JobQueueManagerDlgLogic and writes no audit entry.
        /// </summary>
        public void UpdatePriorityByJobId(long jobId, int selectedPriority)
        {
            CreateJobQueueManagerDlgLogic().UpdatePriorityByJobId(jobId, selectedPriority);
        }

        public void RequeueJobById(long jobId)
        {
            // The login service's user is set to LoggedinUser before the requeue call runs.
            GetServiceHelper().LoginService.User = LoggedinUser;
            CreateJobQueueManagerDlgLogic().RequeueJobById(jobId, -1);
        }
        #endregion

        /// <summary>
        /// Yields false when the package or setting is missing or when the text is not a
        /// bool.TryParse-accepted true or false, which ignores case.
        /// </summary>
        public async Task<bool> GetDisplayValidationReport(string region, string dtdVersion)
        {
            bool result = false;
            if (!bool.TryParse(((IMefPackage)GetRegionMefPackage(region, dtdVersion))?.Configuration?.AppSettings?.Settings?["DisplayValidationReport"]?.Value, out result))
            {
                result = false;
            }

            return await Task.FromResult(result);
        }

        /// <summary>
        /// The cast goes through object. A null package passes through as null, while a package
        /// that is not an IValClientMefPackage throws InvalidCastException.
        /// </summary>
        public IValClientMefPackage GetRegionMefPackage(string regionType, string regionDTDVersion)
        {
            return (IValClientMefPackage)(object)GetTrsApplication.Value.FindRegionMefPackage(regionType, regionDTDVersion);
        }

        /// <summary>
        /// Returns the raw setting, which may be null, and ConvertViewDay turns it into a cutoff
        /// date.
        /// </summary>
        public async Task<string> GetViewDay()
        {
            return await Task.FromResult(ConfigurationManager.AppSettings["JobQueue.ViewDays"]);
        }

        /// <summary>
        /// Turns a day count into a date that many days before now, so "7" gives now minus 7 days
        /// and "-3" gives three days ahead. Empty input, as judged by StringHelper, returns null.
        /// Text that fails Int16 conversion, including values beyond ±32767, also returns null, and
        /// GetJobs passes that null on to GetJobQueueList.
        /// </summary>
        public DateTime? ConvertViewDay(string viewDay)
        {
            if (StringHelper.IsNullOrEmpty(viewDay, true))
                return null;

            var day = 0;
            try
            {
                day = -Convert.ToInt16(viewDay);
            }
            catch
            {
                return null;
            }
            return DateTime.Now.AddDays(day);
        }

        /// <summary>
        /// Overridable. Requires a cached object generator and a non-null configuration for the
        /// region and version, and returns an empty string when MaxFileSize is absent or empty.
        /// </summary>
        public virtual string GetMaxFileSize(string regionName, string dtdVersion)
        {
            string maxFileSize = ObjectGeneratorInstance.GetConfiguration(regionName, dtdVersion).AppSettings.Settings["MaxFileSize"]?.Value;
            if (!string.IsNullOrEmpty(maxFileSize))
            {
                return maxFileSize;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// A job key of zero or less returns an empty string without calling the report service.
        /// Otherwise a new IReportJob from the factory renders the preview.
        /// </summary>
        public string GetPreviewJob(long jobKey)
        {
            string result = string.Empty;

            if (jobKey > 0)
            {
                result = ReportJob().PreviewReport(jobKey);
            }

            return result;
        }
    }
}
