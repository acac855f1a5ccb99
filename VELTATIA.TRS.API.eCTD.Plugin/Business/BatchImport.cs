using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Resources;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Win.Base;
using VELTATIA.TRS.eCTD.Main.Logic;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;
using log4net;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using System.IO;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Queues one import job per selected sequence and validates batch-import input. Validators
    /// return an empty key or message when the input passes.
    /// </summary>
    public class BatchImport
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IStringLocalizer _ectdLocalizer;

        [Dependency]
        public Func<Import> ImportBusiness { get; set; }

        [Dependency]
        public Func<DmsBusiness> DmsBusiness { get; set; }

        [Dependency]
        public Func<ImportLogic> ImportLogic { get; set; }

        [Dependency]
        public Func<IJobOptions> CreateJobOptions { get; set; }

        [Dependency]
        public Func<VELTATIA.TRS.Job.Logic.JobQueue> CreateJobQueue { get; set; }

        [Dependency]
        public Func<IStringLocalizerFactory> LocalizerFactory { get; set; }
        /// <summary>
        /// Created from LocalizerFactory on first read and reused after that.
        /// </summary>
        public IStringLocalizer EctdLocalizer
        {
            get
            {
                if (_ectdLocalizer == null)
                {
                    _ectdLocalizer = LocalizerFactory().Create(typeof(EctdPluginResource));
                }
                return _ectdLocalizer;
            }
        }

        #region SERVICE HELPER
        private IServiceHelper _serviceHelper;

        /// <summary>
        /// Resolved on first read when GetServiceHelper is set. While it is unset or returns null,
        /// this stays null and is retried on the next read.
        /// </summary>
        public IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && this.GetServiceHelper != null)
                {
                    _serviceHelper = this.GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        #endregion

        /// <summary>
        /// One options object is reused across every sequence. Values set for one sequence, such as
        /// ElnerenDtdVersion, IchDtdVersion or FileSizeLimit, carry over to later sequences that don't
        /// set their own.
        /// </summary>
        public void CreateJob(Models.JobQueue jobQueueOptions)
        {
            var import = ImportBusiness();
            var options = CreateJobOptions();
            options.Property.SetValue("Job Type", "Import");

            options.DestinationApplicationName = jobQueueOptions.ApplicationName;
            options.Description = jobQueueOptions.Description;
            options.CopyFolder = jobQueueOptions.DefaultCopyFolder;
            options.OutputFolder = jobQueueOptions.DefaultOutputFolder;
            options.CopyFile = jobQueueOptions.CopyFile;
            options.BypassValidationFail = jobQueueOptions.BypassValidationFail;
            options.SetFinalStatus = jobQueueOptions.SetFinalStatus;
            import.SetValidationOptions(options, jobQueueOptions);

            // Sorting by string matches numeric order only when names share the same zero-padded
            // width, as with "0009" before "0010".
            jobQueueOptions.SelectedSequences = jobQueueOptions.SelectedSequences.OrderBy(x => x.Name).ToList();

            // True only for the first sequence after sorting, so the max file size lookup runs
            // once.
            bool isConfig = true;
            foreach (var sub in jobQueueOptions.SelectedSequences)
            {
                // A non-numeric name throws FormatException and ends the loop. Jobs queued for
                // earlier sequences stay inserted.
                options.DestinationSequenceNumber = int.Parse(sub.Name);
                options.IndexXml = sub.IndexFileXml;

                // A blank version keeps whatever the options already hold.
                if (!string.IsNullOrEmpty(sub.ElnerenVersion))
                {
                    options.ElnerenDtdVersion = sub.ElnerenVersion;
                }
                if (!string.IsNullOrEmpty(sub.IchVersion))
                {
                    options.IchDtdVersion = sub.IchVersion;
                }

                SetRegionInfoOptions(options, sub, isConfig);
                isConfig = false;

                import.SetCluster(options, jobQueueOptions);

                var jobQueue = CreateJobQueue();
                jobQueue.DataModel.JobStatus = (long)VELTATIA.TRS.Job.Interface.Enums.JobQueueStatus.Wait;
                jobQueue.DataModel.CreationDate = DateTime.MaxValue;
                jobQueue.DataModel.StartDate = DateTime.MaxValue;
                jobQueue.DataModel.EndDate = DateTime.MaxValue;
                jobQueue.DataModel.ItemKey = 0;
                jobQueue.DataModel.SubItemKey = 0;
                jobQueue.DataModel.Priority = (long)VELTATIA.TRS.Job.Interface.Enums.JobQueuePriority.Normal;
                jobQueue.DataModel.ServerName = string.Empty;
                jobQueue.DataModel.Parameter = string.Empty;
                jobQueue.Options = options;
                jobQueue.JobType = JobQueueType.Import;
                // Throws NullReferenceException when ServiceHelper could not be resolved.
                jobQueue.DataModel.UserName = ServiceHelper.LoginService.User.Name;
                jobQueue.DataModel.ItemName = options.DestinationApplicationName;
                // Pads to four digits: 7 becomes "0007", while 12345 stays "12345".
                jobQueue.DataModel.SubItemName = options.DestinationSequenceNumber.ToString("0000");
                jobQueue.InsertDb();

                string jobType = Enum.GetName(typeof(JobQueueType), jobQueue.JobType);
                // One audit entry per queued job, written after its insert.
                ServiceHelper.AuditTrailService.Audit(new TrsHistory(
                    subjectId: jobQueue.ID,
                    subjectType: JobEnums.Add,
                    resourceId: "AuditTrail.Job.Queued.3",
                    resourceArgs: new string[] {
                                    jobType,
                                    jobQueue.DataModel.ItemName,
                                    jobQueue.DataModel.SubItemName
                    }));
            }
        }

        /// <summary>
        /// RegionDTD must be "&lt;region&gt; &lt;version&gt;" split on a single space. A null
        /// value, or any other count of parts, leaves Region and RegionalDtdVersion unchanged.
        /// RegionalXml is always set.
        /// </summary>
        private void SetRegionInfoOptions(IJobOptions options, ImportSubmission sub, bool isConfig)
        {
            // Regional dtd will be apply to every sequence because we have duplicate input file name in different sequence
            var regionInfo = sub.RegionDTD?.Split(' ');
            if (regionInfo != null && regionInfo.Length == 2)
            {
                options.Region = regionInfo[0];
                options.RegionalDtdVersion = regionInfo[1];

                if (isConfig)
                {
                    string maxfileSize = ImportBusiness().GetMaxFileSize(options.Region, options.RegionalDtdVersion);
                    if (!string.IsNullOrEmpty(maxfileSize))
                    {
                        // A value that is not a valid UInt32, such as "-1" or text, throws and
                        // aborts CreateJob.
                        options.FileSizeLimit = Convert.ToUInt32(maxfileSize);
                    }
                }
            }
            options.RegionalXml = sub.IndexFileXml;
        }

        /// <summary>
        /// Returns a localization key with no arguments. An empty key means the folder is valid.
        /// </summary>
        public async Task<KeyValuePair<string, string[]>> ValidateFolderPath(string folderPath)
        {
            try
            {
                var folderInfo = this.DmsBusiness().GetFolder(folderPath);
                if (folderInfo == null)
                {
                    return await Task.FromResult(new KeyValuePair<string, string[]>("BatchImport.InvalidFolderPath", null));
                }

                try
                {
                    // Only whether the network path conversion throws matters, since its result is
                    // not used.
                    if (System.IO.Path.IsPathRooted(folderPath))
                    {
                        FileSystemUtil util = new FileSystemUtil();
                        util.ConvertToNetworkPath(folderPath);
                    }
                }
                catch
                {
                    return await Task.FromResult(new KeyValuePair<string, string[]>("BatchImport.CannotFindSpecificedFolder", null));
                }

                return await Task.FromResult(new KeyValuePair<string, string[]>(string.Empty, null));
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled) Log.Error("ValidateFolderPath throws exception", ex);
                // Any other failure, including from GetFolder, is logged and reported as an
                // invalid folder.
                return await Task.FromResult(new KeyValuePair<string, string[]>("BatchImport.InvalidFolderPath", null));
            }
        }

        /// <summary>
        /// Returns an empty string when the name is valid or there is nothing to check against: no
        /// folder, no sequence subfolder, no index.xml or no regional data. Otherwise returns the
        /// error message.
        /// </summary>
        public async Task<string> ValidateFormatApplicationName(string applicationFolder, string applicationName, string seqNumber)
        {
            try
            {
                var folder = this.DmsBusiness().GetFolder(applicationFolder);
                if (folder == null)
                {
                    return await Task.FromResult(string.Empty);
                }

                using (var _ = LogTimerFactory.DMSTimer(Log, nameof(ValidateFormatApplicationName)))
                {
                    using var service = GetServiceHelper().GetDmsMetaRepository();
                    // Only the first child recognised as a sequence folder is inspected. A child
                    // that is not a DmsFolder throws and ends as the generic invalid-name message.
                    var subfolder = service.FolderGetChildren(folder).Cast<DmsFolder>().FirstOrDefault(t => IsSequenceFolder(t));
                    if (subfolder == null)
                    {
                        return await Task.FromResult(string.Empty);
                    }

                    var indexXml = service.FolderGetDmsFileFromPath(subfolder, "index.xml", "xml");
                    if (indexXml != null)
                    {
                        var regionalInfo = ImportLogic().GetRegionalInformation(indexXml.FullPath);
                        if (regionalInfo.Any())
                        {
                            var region = regionalInfo.FirstOrDefault();
                            var region_ver = region.Value.Item1;
                            // Uses the ELNEREN version of the entry flagged by Item4. Falls back to
                            // the first entry's, or null when neither exists.
                            var elneren_ver = regionalInfo.Values.FirstOrDefault(r => r.Item4)?.Item2 ?? regionalInfo.Values.FirstOrDefault()?.Item2;
                            if (!ImportLogic().IsApplicationNameFormatValid(applicationName, region_ver, elneren_ver, out var errorMessage, seqNumber))
                            {
                                // errorMessage carries a {0} placeholder for the field label.
                                return await Task.FromResult(string.Format(errorMessage, "Application Name"));
                            }
                        }
                    }
                }

                return await Task.FromResult(string.Empty);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled) Log.Error("ValidateFormatApplicationName throws exception", ex);
                return await Task.FromResult(EctdLocalizer["BatchImport.InvalidApplicationName"].Value);
            }
        }

        private bool IsSequenceFolder(DmsFolder folder)
        {
            return folder != null && this.ImportLogic().IsSequenceFolder(folder.Name);
        }

        public async Task<string> ValidateSequenceNumbers(string applicationName, string[] sequenceNumbers)
        {
            var message = string.Empty;
            // Uses 1.5 times the core count, rounded up: 8 cores give 12 and 1 core gives 2.
            var options = new ParallelOptions() { MaxDegreeOfParallelism = Convert.ToInt32(Math.Ceiling(Environment.ProcessorCount * 0.75 * 2.0)) };
            Parallel.ForEach(sequenceNumbers, options, (sequenceNumber, state) =>
            {
                var validateResult = this.ImportLogic().ValidateSequenceNumber(applicationName, sequenceNumber);
                if (!string.IsNullOrEmpty(validateResult.Key))
                {
                    if (validateResult.Value != null)
                    {
                        // Concurrent failures each overwrite message, so with several invalid
                        // numbers the one reported may be any of them.
                        message = string.Format(EctdLocalizer[validateResult.Key].Value, validateResult.Value);
                    }
                    else
                    {
                        message = EctdLocalizer[validateResult.Key].Value;
                    }
                    // Break stops new iterations from starting, but ones already running still
                    // finish.
                    state.Break();
                }
            });
            // Empty when every number passes or the array is empty.
            return await Task.FromResult(message);
        }
    }
}
