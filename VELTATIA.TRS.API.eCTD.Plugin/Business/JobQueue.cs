/*
 * Builds the process-log rows shown for a queued job and answers whether a job is already queued.
 * GetAllLogsByJobId loads a job's logs, formats each description, folds a numbered path prefix in
 * it, attaches an option label and converts dates to the user's time. GetProcessLogForErrorLeaf
 * does the same for one leaf, without options. The option label comes from one of two
 * instance-held sources: for validation-style jobs, category names read from the report template's
 * validation tree; otherwise per-resource options read from merged JobQueueOptions metadata files.
 * GetAllLogsByJobId stores the built-in label before either source is read, so both fallbacks
 * depend on it running first.
 */
#region USING_DIRECTIVES

using VELTATIA.TRS.Common.Data.Interface;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Logging.LogEntry.Helper;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.Validation.Core.Base;
using VELTATIA.TRS.Validation.Core.Interface;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.Common.Core.Logic;
using System.Text.RegularExpressions;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using System.Threading.Tasks;
using Unity;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
#endregion

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Extends the core job queue with eCTD log views. The option caches below live as long as the
    /// instance, so reusing one instance across jobs shares them.
    /// </summary>
    public class JobQueue : VELTATIA.TRS.API.Core.Business.JobQueue
    {
        /// <summary>
        /// Maps a category description from the report template to the validator identifiers listed
        /// under it. It is rebuilt on each LoadOptionsCategory call.
        /// </summary>
        private Dictionary<string, List<string>> _dicOptions;
        /// <summary>
        /// Option returned when a log has no entry of its own. It is set from the metadata's
        /// default element and is empty until then.
        /// </summary>
        private string _defaultOption = string.Empty;
        /// <summary>
        /// Label meaning the built-in option, supplied by the caller of GetAllLogsByJobId and used
        /// as the fallback text for both option sources.
        /// </summary>
        private string _builtIn = string.Empty;
        /// <summary>
        /// Maps a process-log string resource id to its option text. GetOption fills it on first
        /// use, and it is kept while it holds entries.
        /// </summary>
        private NameValueCollection _optionsCol;

        /// <summary>
        /// Unity injects these factories as properties; each is invoked where it is used rather
        /// than once here.
        /// </summary>
        [Dependency]
        public System.Func<ITrsApplication> GetClientMEFPackageFunc { get; set; }
        [Dependency]
        public System.Func<VELTATIA.TRS.eCTD.Region.Core.Base.Logic.MetaData> CreateCommonMetadata { get; set; }
        [Dependency]
        public System.Func<IProcessLog> CreateProcessLog { get; set; }
        [Dependency]
        public System.Func<Formatter> CreateFormatter { get; set; }
        [Dependency]
        public System.Func<JobQueueManagerDlgLogic> CreateJobQueueManagerDlgLogic { get; set; }
        [Dependency]
        public Lazy<Application> GetApplication { get; set; }
        [Dependency]
        public Func<IReportJob> GetReportJobService { get; set; }

        IReportJob _reportJob = null;
        /// <summary>
        /// Resolves the report job once and caches it. It stays null while no factory was injected,
        /// and a later access then retries.
        /// </summary>
        protected IReportJob ReportJobService
        {
            get
            {
                if (_reportJob == null && GetReportJobService != null)
                {
                    _reportJob = GetReportJobService();
                }
                return _reportJob;
            }
        }

        [Dependency]
        public Lazy<IUserService> UserService { get; set; }

        /// <summary>
        /// Resolved under the "Regional" registration name.
        /// </summary>
        [Dependency("Regional")]
        public Lazy<ILicenseService> LicenseService { get; set; }
        /// <summary>
        /// Returns every category whose validator list contains the log's short id, joined with ";
        /// ". For example, if OnlyAllow sits under categories A and B, the result is "A; B". Ids
        /// without an Error., Warning. or Information. prefix, and ids that match nothing, get the
        /// built-in label.
        /// </summary>
        public string GetOptionCategory(IProcessLog log)
        {
            if (log is null || _dicOptions is null || _dicOptions.Count == 0)
            {
                return _builtIn;
            }
            string opions = string.Empty;
            string stringResourceID = log.DataModel.StringResourceId;
            if (stringResourceID.StartsWith("Error.") || stringResourceID.StartsWith("Warning.") || stringResourceID.StartsWith("Information."))
            {
                stringResourceID = ReplaceStringResourceId(stringResourceID);
                foreach (var item in _dicOptions.ToList())
                {
                    if (item.Value.Any(x => x == stringResourceID))
                    {
                        opions = string.IsNullOrEmpty(opions) ? item.Key : opions + "; " + item.Key;
                    }
                }
                if (opions.IsNullOrEmpty())
                {
                    opions = _builtIn;
                }
            }
            else
            {
                opions = _builtIn;
            }
            return opions;
        }

        /// <summary>
        /// Looks up the log's string resource id in the metadata options, loading them from
        /// jobOption on first use; a missing or empty entry yields the default option. Two template
        /// texts get the job's limit filled in, so "Check for File Over {0} MB" with FileSizeLimit
        /// 100 becomes "Check for File Over 100 MB".
        /// </summary>
        public string GetOption(IProcessLog log, Job.Interface.IJobOptions jobOption)
        {
            if (log is null)
            {
                return _defaultOption;
            }
            // The collection is loaded only while empty, so later calls reuse the files chosen
            // from the first jobOption seen.
            if (_optionsCol is null || _optionsCol.Count <= 0)
            {
                LoadOptions(jobOption);
            }
            string strOption = string.Empty;
            if (_optionsCol != null && _optionsCol.Count > 0)
            {
                // NameValueCollection.Get returns null for an unknown name and comma-joins the
                // values when the same name was added more than once across the merged files.
                strOption = _optionsCol.Get(log.DataModel.StringResourceId);
            }

            if (strOption.IsNullOrEmpty())
            {
                strOption = _defaultOption;
            }
            else if(jobOption != null)
            {
                if (strOption.Equals("Check for File Name Length over {0} Characters", true, true, true))
                {
                    strOption = string.Format(strOption, jobOption.FilePathLengthLimit);
                }
                else if (strOption.Equals("Check for File Over {0} MB", true, true, true))
                {
                    strOption = string.Format(strOption, jobOption.FileSizeLimit);
                }
            }
            return strOption;
        }
        /// <summary>
        /// Keeps the text between the second dot and the last dot, so an id with extra middle
        /// segments, such as A.B.C.D.1, yields C.D.
        /// </summary>
        private string ReplaceStringResourceId(string stringResource)
        {
            // Error.DocType.OnlyAllow.1 -> DocType.OnlyAllow.1
            int firstIndex = stringResource.IndexOf(".");
            stringResource = stringResource.ToString().Substring(firstIndex + 1);

            // DocType.OnlyAllow.1 -> OnlyAllow.1
            firstIndex = stringResource.IndexOf(".");
            stringResource = stringResource.Substring(firstIndex + 1);

            // OnlyAllow.1 -> OnlyAllow
            firstIndex = stringResource.LastIndexOf(".");
            stringResource = stringResource.Substring(0, firstIndex);
            return stringResource;
        }

        /// <summary>
        /// Rebuilds _dicOptions from the report template for the job's type: UsfdaSubmissionAssist
        /// jobs read the section template and all others read the full template. The job's options
        /// are handed to the report job before either template is requested.
        /// </summary>
        private void LoadOptionsCategory(Job.Interface.IJob job)
        {
            XmlDocument doc = new XmlDocument();
            var reportJob = ReportJobService as ReportJob;
            reportJob._jobOptions = job?.Options;
            if (job?.JobType == JobQueueType.UsfdaSubmissionAssist)
            {
                doc = (reportJob).GetReportTemplateXmlSection();
            }
            else
            {
                doc = (reportJob).GetReportTemplateXml();
            }

            // Cleared before parsing, so a template without a validations element leaves no
            // categories, which GetAllLogsByJobId treats as a fall back to GetOption.
            _dicOptions = new Dictionary<string, List<string>>();
            if (doc != null && doc.DocumentElement != null)
            {
                LoadCategories(doc.DocumentElement.SelectSingleNode("validations") as XmlElement, null);
            }
        }

        /// <summary>
        /// Builds a semicolon-joined list of metadata files from the job's DTD versions, loads them
        /// as one combined document, and reads each data element's name/option pair plus the
        /// default element. Dots are removed from versions: ICH 3.2 adds JobQueueOptions_ICH32.xml
        /// and region EU 3.0.1 adds JobQueueOptions_EU301.xml, giving
        /// JobQueueOptions.xml;JobQueueOptions_ICH32.xml;JobQueueOptions_EU301.xml. It always
        /// returns true.
        /// </summary>
        private bool LoadOptions(IJobOptions jobOption)
        {
            string strCoreMetaFile = string.Empty;
            List<string> metaFiles = new List<string>();
            // The core file always comes first, then the ICH, regional and ELNEREN files in this
            // order. The files are joined with ";" into one request.
            metaFiles.Add("JobQueueOptions.xml");

            if (!String.IsNullOrEmpty(jobOption.IchDtdVersion))
            {
                metaFiles.Add("JobQueueOptions_ICH" + jobOption.IchDtdVersion.Replace(".", string.Empty) + ".xml");
            }

            // When a region package is found, its own DTD version names the file instead of the
            // job's regional version. The job's values are used only when no package matches.
            if (GetClientMEFPackageFunc().FindRegionMefPackage(jobOption.Region, jobOption.RegionalDtdVersion) is IClientMefPackage regionPackage)
            {
                var regionDtd = regionPackage.EctdRegionDtd as ClientRegionDtd;
                if (!string.IsNullOrEmpty(regionDtd?.RegionDTDVersion))
                {
                    metaFiles.Add("JobQueueOptions_" + jobOption.Region + regionDtd.RegionDTDVersion.Replace(".", string.Empty) + ".xml");
                }
            }
            else if (!string.IsNullOrEmpty(jobOption.RegionalDtdVersion) && !string.IsNullOrEmpty(jobOption.Region))
            {
                metaFiles.Add("JobQueueOptions_" + jobOption.Region + jobOption.RegionalDtdVersion.Replace(".", string.Empty) + ".xml");
            }

            if (!String.IsNullOrEmpty(jobOption.ElnerenDtdVersion))
            {
                metaFiles.Add("JobQueueOptions_ELNEREN" + jobOption.ElnerenDtdVersion.Replace(".", string.Empty) + ".xml");
            }

            strCoreMetaFile = string.Join(";", metaFiles);
            var coreMetadata = CreateCommonMetadata().GetMetaDataXmlDocument(strCoreMetaFile);
            // Replaced wholesale, so entries from an earlier load are dropped.
            _optionsCol = new NameValueCollection();

            var rootNode = coreMetadata.DocumentElement;
            //Core          
            foreach (XmlElement errorProcessNodeEle in rootNode.SelectNodes("data"))
            {
                // Add keeps earlier values for a repeated name instead of replacing them.
                _optionsCol.Add(errorProcessNodeEle.Attributes["name"].Value, errorProcessNodeEle.Attributes["option"].Value);
            }

            XmlElement defaultOption = rootNode.SelectSingleNode("default") as XmlElement;
            if (defaultOption is not null && defaultOption.HasAttribute("option"))
            {
                // The literal "<Built in>" default maps to the caller's built-in label; any other
                // text is used as is.
                _defaultOption = defaultOption.Attributes["option"].Value == "<Built in>" ? _builtIn : defaultOption.Attributes["option"].Value;
            }
            return true;
        }

        /// <summary>
        /// Walks nested validation elements depth first. A validation without a severity is a
        /// category header: its description becomes the category for its subtree and, because the
        /// variable is reassigned in the loop, for later siblings that do carry a severity. At a
        /// node with no validation children, each validator's text is added once under the current
        /// category. Validators seen before any category, or with empty text, are skipped.
        /// </summary>
        private void LoadCategories(XmlElement element, string description)
        {
            if (element == null)
            {
                return;
            }

            var nodes = element.SelectNodes("validation");
            if (nodes != null && nodes.Count > 0)
            {
                foreach (XmlElement node in nodes)
                {
                    if (string.IsNullOrEmpty(node.Attributes["severity"]?.InnerText))
                    {
                        description = node.Attributes["description"]?.InnerText;
                    }
                    LoadCategories(node, description);
                }
            }
            else
            {
                List<XmlElement> validatorNode = element.SelectNodes("validator").OfType<XmlElement>().ToList();
                if (validatorNode.Count > 0)
                {
                    foreach (XmlElement node in validatorNode)
                    {
                        string errorLog = node.InnerText;
                        if (!string.IsNullOrEmpty(errorLog) && !string.IsNullOrEmpty(description))
                        {
                            if (!_dicOptions.ContainsKey(description))
                            {
                                List<string> items = new List<string> { errorLog };
                                _dicOptions.Add(description, items);
                            }
                            else
                            {
                                List<string> items = _dicOptions[description];
                                if (!items.Any(x => x == errorLog))
                                {
                                    items.Add(errorLog);
                                }
                                _dicOptions[description] = items;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the job's ICH, regional and ELNEREN versions into a submission object for the
        /// description formatter; all four are null when the job has no options.
        /// </summary>
        public ISubmission GetSubmissionInfoOfJob(IJob job)
        {
            IJobOptions options = job.Options;

            return new Common.Core.Logic.Submission()
            {
                ElnerenVersion = options?.ElnerenDtdVersion,
                IchVersion = options?.IchDtdVersion,
                RegionType = options?.Region,
                RegionVersion = options?.RegionalDtdVersion
            };
        }

        /// <summary>
        /// Retrieve All Process Logs by Id  
        /// </summary>
        public List<ProcessLogView> GetAllLogsByJobId(long jobId, string builtIn)
        {
            // Returns one row per process log of the job, or a single license-failure row when the
            // job's region is not licensed as a server module. Every row's dates are then
            // converted to the user's time.
            var viewModels = new List<ProcessLogView>();
            var processLogs = CreateProcessLog().GetProcessLogList(jobId).ToArray();
            // Stored before any options are loaded, because both option sources fall back to this
            // label.
            _builtIn = builtIn;

            var job = CreateJobQueueManagerDlgLogic().GetJobWithID(jobId);
            var submissionInfo = GetSubmissionInfoOfJob(job);

            var formatter = CreateFormatter();
            bool isShouldLoadOption = false;
            // Validation-style jobs show template categories as options; if the template yields
            // none, they fall back to metadata options like relationship and other jobs.
            // Relationship jobs differ only in formatting descriptions without submission info.
            switch (job?.JobType)
            {
                case JobQueueType.Validation:
                case JobQueueType.QuickReview:
                case JobQueueType.LifeCycle:
                case JobQueueType.UsfdaSubmissionAssist:
                    isShouldLoadOption = true;
                    LoadOptionsCategory(job);
                    if (_dicOptions is null || _dicOptions.Count == 0)
                    {
                        isShouldLoadOption = false;
                    }
                    break;
                case JobQueueType.Relationship:
                    break;
                default:
                    isShouldLoadOption = false;
                    break;
            }

            bool isSupportLicense = true;
            // Matches a path segment made of the name in this pattern, optional trailing digits
            // and a backslash, and replacement folds it to the bare name, so Name2\Docs becomes
            // Name\Docs. A match directly after a backslash is left alone.
            var regex = new Regex(@"(?<!\\)SharePoint?(\d{0,})\\");
            // The license is checked only when both region and regional DTD version are set;
            // otherwise the job is treated as supported.
            if (!string.IsNullOrEmpty(job.Options?.Region))
            {
                if (!string.IsNullOrEmpty(job.Options?.RegionalDtdVersion))
                {
                    isSupportLicense = LicenseService.Value.SupportRegionAsModule(job.Options?.Region.ToUpper(), job.Options?.RegionalDtdVersion, true, "Server");
                }
            }

            if (isSupportLicense)
            {
                for (int index = 0; index <= processLogs.Length - 1; index++)
                {
                    var processLog = processLogs[index];
                    var viewModel = new ProcessLogView
                    {
                        JobId = processLog.DataModel.JobKey,
                        ProcessDate = processLog.DataModel.ProcessDate,
                        ProcessType = processLog.ProcessType.ToString(),
                        ErrorType = processLog.ErrorType.ToString(),
                        Format = processLog.Format
                    };
                    if (job?.JobType == JobQueueType.Relationship)
                    {
                        viewModel.Description = regex.Replace(formatter.GetDescription(processLog), @"SharePoint\");
                    }
                    else
                    {
                        viewModel.Description = regex.Replace(formatter.GetDescription(processLog, submissionInfo), @"SharePoint\");
                    }

                    // Chosen per log: a category list for validation-style jobs that have
                    // categories, otherwise the metadata option.
                    viewModel.Option = isShouldLoadOption ? GetOptionCategory(processLog) : GetOption(processLog, job.Options);
                    viewModel.Params = processLog.Arguments;
                    viewModels.Add(viewModel);
                }
            }
            else
            {
                // The unlicensed case replaces all logs with one synthetic error row stamped with
                // the current time and carrying the region as its only parameter.
                var viewModel = new ProcessLogView
                {
                    JobId = (long?)jobId,
                    ProcessDate = DateTime.Now,
                    ProcessType = AgentProcessType.ProcessFailed.ToString(),
                    Format = "Error.ProcessLog.UnsupportLicense.1",
                    ErrorType = ErrorType.Error.ToString(),
                    Option = builtIn,
                    Params = new List<object> { submissionInfo.Region.ToString() }
                };
                viewModel.Description = regex.Replace(formatter.GetDescription(viewModel.Format, viewModel.Params), @"SharePoint\");
                viewModels.Add(viewModel);
            }

            // Converts each row's date fields in place from local time to the user's time,
            // including the synthetic row's timestamp.
            foreach (var vm in viewModels)
            {
                UserService.Value.ConvertDateTimeFromLocal2UserBaseonObject<ProcessLogView>(vm, null);
            }

            return viewModels;
        }

        /// <summary>
        /// Loads the application with fixed flags and resolves the submission from its numeric
        /// string, where int.Parse throws on non-numeric input. It then asks the queue logic
        /// whether a job is queued for that application name and sequence number.
        /// </summary>
        public async Task<bool> IsJobAlreadyQueued(long appKey, string submissionNumber)
        {
            var application = await GetApplication.Value.GetApplication(appKey, true, null, false, false, false);
            ISubmission submission = application.GetSubmission(int.Parse(submissionNumber));

            return await CreateJobQueueManagerDlgLogic().IsJobAlreadyQueued(application.Name, submission.SequenceNumber); 
        }

        /// <summary>
        /// Same lookup as IsJobAlreadyQueued, narrowed to the selected node and its path from the
        /// request.
        /// </summary>
        public async Task<bool> IsValidationJobAlreadyQueued(long appKey, string submissionNumber, Models.JobQueue jobQueueOptions)
        {
            var application = await GetApplication.Value.GetApplication(appKey, true, null, false, false, false);
            ISubmission submission = application.GetSubmission(int.Parse(submissionNumber));

            return await CreateJobQueueManagerDlgLogic().IsValidationJobAlreadyQueued(application.Name, submission.SequenceNumber, jobQueueOptions.SelectedNode, jobQueueOptions.SelectedNodePath);

        }

        /// <summary>
        /// Builds rows for the logs of one leaf without option or error-type fields. Job details
        /// are fetched again only when the job key changes between consecutive logs, so logs
        /// grouped by job cost one lookup per group.
        /// </summary>
        public List<ProcessLogView> GetProcessLogForErrorLeaf(long appID, long subID, string leafID)
        {
            var viewModels = new List<ProcessLogView>();
            var processLogs = CreateProcessLog().GetProcessLogForErrorLeaf(appID, subID, leafID).ToArray();

            var formatter = CreateFormatter();
            var regex = new Regex(@"(?<!\\)SharePoint?(\d{0,})\\");

            long id = 0;
            ISubmission submissionInfo = null;
            for (int index = 0; index <= processLogs.Length - 1; index++)
            {
                var processLog = processLogs[index];
                // id starts at 0 to force the first lookup; a job key that converts to 0 triggers
                // a lookup on every row.
                if (id ==0 || id != Convert.ToInt64(processLog.DataModel.JobKey))
                {
                    id = Convert.ToInt64(processLog.DataModel.JobKey);
                    var job = CreateJobQueueManagerDlgLogic().GetJobWithID(id);
                    submissionInfo = GetSubmissionInfoOfJob(job);
                }

                var viewModel = new ProcessLogView
                {
                    JobId = processLog.DataModel.JobKey,
                    ProcessDate = processLog.DataModel.ProcessDate,
                    ProcessType = processLog.ProcessType.ToString(),
                    Format = processLog.Format
                };
                // Unlike GetAllLogsByJobId, every row here uses the submission-aware description
                // regardless of job type.
                viewModel.Description = regex.Replace(formatter.GetDescription(processLog, submissionInfo), @"SharePoint\");
                viewModel.Params = processLog.Arguments;
                viewModels.Add(viewModel);
            }

            foreach (var vm in viewModels)
            {
                UserService.Value.ConvertDateTimeFromLocal2UserBaseonObject<ProcessLogView>(vm, null);
            }

            return viewModels;
        }
    }
}
