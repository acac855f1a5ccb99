/*
 * Turns import requests into queued import jobs and answers the validation and lookup questions
 * that come before such a request. CreateJob takes one of two paths: a single index file goes
 * through GetJobOptions, and a list of selected archived submissions goes through
 * GetJobOptionsForTortenex. The archived path reads submission rows and regional data from the DMS
 * endpoint that EndPointName resolves, and each resulting option set is saved by AddNewJobQueue
 * with an audit entry. The endpoint name and the service helper are both resolved once and cached,
 * and later calls on this instance share them. The Validate and Get methods return message keys or
 * lists to the caller and never queue anything.
 */
using VELTATIA.TRS.Common.Core.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.Job.Logic.Clustering;
using System.Reflection;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Win.Base;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Main.Logic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using Unity;
using System.IO;
using log4net;
using JobQueue = VELTATIA.TRS.API.eCTD.Plugin.Models.JobQueue;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class Import : AgentBaseLogic
    {
        /// <summary>
        /// One logger shared by all instances, named after the declaring type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Property key read in SetValidationOptions to decide whether a job sends an email
        /// notification.
        /// </summary>
        private const string SendEmailSettingsKey = "SendEmailNotification.Settings";
        /// <summary>
        /// Cache behind ServiceHelper; it stays null until the property is first read with a
        /// factory injected.
        /// </summary>
        private IServiceHelper _serviceHelper = null;
        /// <summary>
        /// Cache behind EndPointName: null means not resolved yet, and an empty string means no
        /// matching driver was found.
        /// </summary>
        private string _endPointName;
        /// <summary>
        /// Substring searched for in the DMS driver names to pick the endpoint used by every
        /// archive lookup here.
        /// </summary>
        private const string DMSNAME = "Tortenex";
        [Dependency]
        public Func<IJobOptions> CreateJobOptions { get; set; }

        [Dependency]
        public Func<ClusterSelectionPresenter> CreateClusterSelectionPresenter { get; set; }

        [Dependency]
        public Func<VELTATIA.TRS.Job.Logic.JobQueue> CreateJobQueue { get; set; }

        [Dependency]
        public Func<ImportLogic> ImportLogic { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Created from the injected factory on first use and reused afterwards; if no factory was
        /// injected the getter returns null, and callers such as AddNewJobQueue and SetCluster then
        /// fail on member access.
        /// </summary>
        public IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }
        [Dependency]
        public Func<TortenexQuery> TortenexLogic { get; set; }

        [Dependency]
        public Lazy<VELTATIA.TRS.Common.Package.Interface.ITrsApplication> TrsApplication { get; set; }
        [Dependency]
        public Func<IPropertyService> GetPropertyService { get; set; }

        #region Public Methods and Operators



        /// <summary>
        /// With selected sequences, one queue entry is written per batch job and the parent options
        /// object is never queued itself; otherwise one entry is written for the single index
        /// described by the request.
        /// </summary>
        public void CreateJob(Models.JobQueue jobQueueOptions)
        {
            IJobOptions jobOptions = null;
            if (jobQueueOptions.SelectedSequences != null && jobQueueOptions.SelectedSequences.Count > 0)
            {
                jobOptions = GetJobOptionsForTortenex(jobQueueOptions);
                foreach (var j in jobOptions.BatchJobs)
                    AddNewJobQueue(j);
            }
            else
            {
                jobOptions = GetJobOptions(jobQueueOptions);
                AddNewJobQueue(jobOptions);
            }

        }

        /// <summary>
        /// Adds one Pending import entry for the given options and audits it. The dates are set to
        /// DateTime.MaxValue, keys to 0 and priority to 2 as starting values.
        /// </summary>
        private void AddNewJobQueue(IJobOptions options)
        {
            var jobQueue = CreateJobQueue();
            jobQueue.DataModel.JobStatus = (long)VELTATIA.TRS.Job.Interface.Enums.JobQueueStatus.Pending;
            jobQueue.DataModel.CreationDate = DateTime.MaxValue;
            jobQueue.DataModel.StartDate = DateTime.MaxValue;
            jobQueue.DataModel.EndDate = DateTime.MaxValue;
            jobQueue.DataModel.ItemKey = 0;
            jobQueue.DataModel.SubItemKey = 0;
            jobQueue.DataModel.Priority = 2;
            jobQueue.DataModel.ServerName = "";
            jobQueue.DataModel.Parameter = "";
            jobQueue.Options = options;
            jobQueue.JobType = JobQueueType.Import;
            jobQueue.DataModel.UserName = ServiceHelper.LoginService.User.Name;
            jobQueue.DataModel.ItemName = options.DestinationApplicationName;
            // The sequence is padded to four digits, so 7 becomes "0007"; -1 becomes "-0001".
            jobQueue.DataModel.SubItemName = options.DestinationSequenceNumber.ToString("0000");
            jobQueue.InsertDb();
            // The audit entry below reads jobQueue.ID after InsertDb has run, so the insert must
            // come first.
            var jobType = Enum.GetName(typeof(JobQueueType), jobQueue.JobType);

            ServiceHelper.AuditTrailService.Audit(new TrsHistory(jobQueue.ID,
                (uint)AuditActionType.Create,
                "AuditTrail.Job.Queued.3",
                jobType,
                jobQueue.DataModel.ItemName,
                jobQueue.DataModel.SubItemName));
        }

        /// <summary>
        /// Maps each selected submission name to prepared job options. Region and application are
        /// taken from the first item only, so every selected item is assumed to share them. Empty
        /// or null input returns null. On an exception it logs and returns whatever was added up to
        /// that point.
        /// </summary>
        private Dictionary<string, IJobOptions> GetListOptionsBySubmissionId(List<ImportSubmission> SelectedSequences)
        {
            Dictionary<string, IJobOptions> res = new Dictionary<string, IJobOptions>();
            try
            {
                if (SelectedSequences == null || SelectedSequences.Count == 0) return null;
                string region = SelectedSequences[0].RegionDTD;
                string rimApplicationName = SelectedSequences[0].IndexFileXml;
                using (TortenexQuery tortenexQuery = TortenexLogic())
                {
                    DmsVolume dmsVolumIndex = tortenexQuery.GetDmsVolumeAsync(EndPointName, rimApplicationName);
                    DataTable submissionIdList = tortenexQuery.GetListSubmssionsByRimApplication(rimApplicationName, region, EndPointName, dmsVolumIndex);
                    // Each selection scans the same row set; a submission with no matching
                    // successful row gets no entry in the dictionary.
                    foreach (var importSubmisson in SelectedSequences)
                    {
                        GetOptionForSubmission(res, submissionIdList.Rows, importSubmisson, rimApplicationName, region);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetListOptionsBySubmissionId error: ", ex);
            }
            return res;
        }

        /// <summary>
        /// Goes through the rows and considers only those whose archive status is IMPORT_SUCCEEDED.
        /// It stops at the first row whose id equals the submission name. IndexXml is built from
        /// the repository driver name, the fourth argument, a fixed "Submission Archive" folder,
        /// the fifth argument and the row's sequence name.
        /// </summary>
        private void GetOptionForSubmission(Dictionary<string, IJobOptions> res, DataRowCollection rows, ImportSubmission importSubmission, string volumnName, string rimApplicationName)
        {
            foreach (DataRow row in rows)
            {
                if (Convert.ToString(row["archive_status__v"]).Equals("IMPORT_SUCCEEDED"))
                {
                    var sequenceName = Convert.ToString(row["name__v"]);
                    var submissionId = Convert.ToString(row["id"]);

                    IJobOptions jobOption = CreateJobOptions();
                    jobOption.IndexXml = $"{GetDmsRepository().DriverName}\\{volumnName}\\Submission Archive\\{rimApplicationName}\\{sequenceName}";
                    if (submissionId == importSubmission.Name)
                    {
                        // -1 stays as the sequence when the row name is not numeric, and regional
                        // info is then not looked up either.
                        jobOption.DestinationSequenceNumber = -1;
                        if (int.TryParse(sequenceName, out int destinationSeq))
                        {
                            jobOption.DestinationSequenceNumber = destinationSeq;
                            GetRegionalInfoList(submissionId, volumnName, jobOption);
                        }
                        // Dictionary.Add throws on a repeated submission name; the exception is
                        // caught in GetListOptionsBySubmissionId.
                        res.Add(importSubmission.Name, jobOption);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a parent options object from the request and one child options object per
        /// selected submission, and returns the children as BatchJobs. Each child gets the
        /// DMS-derived IndexXml, region and DTD, and the shared settings are copied onto it from
        /// the parent.
        /// </summary>
        public IJobOptions GetJobOptionsForTortenex(Models.JobQueue jobQueueOptions)
        {
            IJobOptions options = CreateJobOptions();
            options.Property.SetValue("Job Type", "Import");
            options.DestinationSequenceNumber = -1;
            options.DestinationApplicationName = jobQueueOptions.ApplicationName;
            options.Description = jobQueueOptions.Description;
            options.DestinationSequenceNumber = 0;
            options.CopyFolder = jobQueueOptions.DefaultCopyFolder;
            options.OutputFolder = jobQueueOptions.DefaultOutputFolder;
            options.CopyFile = jobQueueOptions.CopyFile;
            options.BypassValidationFail = jobQueueOptions.BypassValidationFail;
            options.SetFinalStatus = jobQueueOptions.SetFinalStatus;
            List<IJobOptions> jobOptionsList = new List<IJobOptions>();
            Dictionary<string, IJobOptions> dictionary = new Dictionary<string, IJobOptions>();
            // Called only from CreateJob when the list is non-empty, so the null result for an
            // empty list does not reach the loop.
            dictionary = GetListOptionsBySubmissionId(jobQueueOptions.SelectedSequences);

            foreach (var importSubmisson in jobQueueOptions.SelectedSequences)
            {
                
                // The indexer needs an entry for every selected name; a submission that was not
                // found throws KeyNotFoundException here.
                IJobOptions subOptions = dictionary[importSubmisson.Name];
                subOptions.DestinationApplicationName = options.DestinationApplicationName;                

                // IchVersion holds the four-digit sequence text produced by
                // GetListSubmssionsByRimApplication, for example "0012", which parses to 12. A
                // non-numeric value leaves the sequence taken from the DMS row.
                if (int.TryParse(importSubmisson.IchVersion, out int destinationSeq))
                {
                    subOptions.DestinationSequenceNumber = destinationSeq;
                }

                // Reads the second element, so every selection must carry at least two RegionDTDs
                // entries.
                subOptions.RegionalDtdVersion = importSubmisson.RegionDTDs[1];
                subOptions.Description = options.Description;
                subOptions.CopyFolder = options.CopyFolder;
                subOptions.OutputFolder = options.OutputFolder;
                subOptions.CopyFile = options.CopyFile;
                subOptions.BypassValidationFail = options.BypassValidationFail;
                subOptions.SetFinalStatus = options.SetFinalStatus;
                subOptions.TargetDirectory = options.TargetDirectory;
                SetValidationOptions(subOptions, jobQueueOptions);
                SetCluster(subOptions, jobQueueOptions);
                jobOptionsList.Add(subOptions);
            }

            options.BatchJobs = jobOptionsList;
            return options;
        }
        /// <summary>
        /// Builds the options for a single index file. Values come from the request first.
        /// SetRegionInfoOptions and the ELNEREN and ICH lookups then refine them from the index
        /// content, so validation and cluster choices are applied last.
        /// </summary>
        public IJobOptions GetJobOptions(Models.JobQueue jobQueueOptions)
        {
            IJobOptions options = CreateJobOptions();
            options.Property.SetValue("Job Type", "Import");
            options.DestinationApplicationName = jobQueueOptions.ApplicationName;
            options.DestinationSequenceNumber = jobQueueOptions.SequenceNumber;
            string filename = jobQueueOptions.IndexXml;
            // A rooted path is replaced by its network form, so the queued job refers to a
            // location that other machines can reach.
            if (VELTATIA.TRS.Common.Win.IO.Path.IsPathRooted(filename))
                filename = new FileSystemUtil().ConvertToNetworkPath(filename);
            options.IndexXml = filename;
            options.Description = jobQueueOptions.Description;

            options.CopyFolder = jobQueueOptions.DefaultCopyFolder;
            options.OutputFolder = jobQueueOptions.DefaultOutputFolder;
            options.CopyFile = jobQueueOptions.CopyFile;
            options.BypassValidationFail = jobQueueOptions.BypassValidationFail;
            options.SetFinalStatus = jobQueueOptions.SetFinalStatus;

            // Region and regional DTD are first copied from the request; SetRegionInfoOptions
            // overwrites them only when the index has a matching regional entry.
            options.Region = jobQueueOptions.Region;         
                
            options.RegionalDtdVersion = jobQueueOptions.RegionalDtd;
            SetRegionInfoOptions(options, options.IndexXml, jobQueueOptions);

            // The ELNEREN and ICH versions are overwritten only when the index yields a non-empty
            // value, so otherwise the defaults of the new options object remain.
            var elnerenVersion = ImportLogic().GetLastestValidElnerenVersion(options.IndexXml);
            if (!string.IsNullOrEmpty(elnerenVersion))
                options.ElnerenDtdVersion = elnerenVersion;
            var ichVersion = ImportLogic().GetIchVersion(options.IndexXml);
            if (!string.IsNullOrEmpty(ichVersion))
                options.IchDtdVersion = ichVersion;
            SetValidationOptions(options, jobQueueOptions);
            SetCluster(options, jobQueueOptions);

            return options;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Applies a validation profile when categories are given, and otherwise copies each check
        /// flag and limit from the request. The skip flags, the report choice and the email setting
        /// are applied in either case.
        /// </summary>
        public void SetValidationOptions(IJobOptions options, Models.JobQueue jobQueueOptions)
        {

            if (jobQueueOptions.ValidatedCategories != null)
            {
                // The returned object replaces the local reference, so the assignments after this
                // branch go to whatever the profile method returns.
                options = SetValidationProfileOptions(options, jobQueueOptions);
            }
            else
            {
                options.VerifyWithDtd = jobQueueOptions.VerifyWithDtd;
                options.CheckChecksum = jobQueueOptions.CheckChecksum;
                options.CheckMissingFiles = jobQueueOptions.CheckMissingFiles;
                options.CheckExtraFiles = jobQueueOptions.CheckExtraFiles;
                options.VerifyElneren = jobQueueOptions.VerifyElneren;
                options.VerifySpl = jobQueueOptions.VerifySpl;
                options.VerifyLeaf = jobQueueOptions.VerifyLeaf;
                options.VerifyTitle = jobQueueOptions.VerifyTitle;
                options.VerifySequence = jobQueueOptions.VerifySequence;
                options.CheckNameConvention = jobQueueOptions.CheckNameConvention;
                options.CheckFilePathLength = jobQueueOptions.CheckFilePathLengthLimit;
                options.FilePathLengthLimit = jobQueueOptions.FilePathLengthLimitValue;
                options.CheckFileSize = jobQueueOptions.CheckFileSizeLimit;
                options.FileSizeLimit = jobQueueOptions.FileSizeLimitValue;
                options.VerifyApplication = jobQueueOptions.VerifyApplication;
                options.VerifySecurity = jobQueueOptions.VerifySecurity;
                options.ValidateLinks = jobQueueOptions.ValidateLinks;
                options.Verifypdf = jobQueueOptions.VerifyPdf;
                options.AdditionalValidation = jobQueueOptions.ValidationFromGuidance;
            }
            options.SkipValidationForFinalized = jobQueueOptions.SkipValidationForFinalized;
            options.SkipValidationForPDFA = jobQueueOptions.SkipValidationForPDFA;

            options.ValidationReport = jobQueueOptions.ValidationReport;
            // Defaults to false and stays false unless the stored setting has an entry for the
            // "Job Status" message type.
            options.SendEmailNotification = false;
            TurnOffAlertSetting appSendEmailSettings = new TurnOffAlertSetting();
            var objtmp = GetPropertyService().GetProperty(SendEmailSettingsKey, appSendEmailSettings);
            var appSendEmailSetting = objtmp as TurnOffAlertSetting;
            if (appSendEmailSetting.Settings != null)
            {
                // Looks for the settings entry whose Type matches the "Job Status" notification
                // type, ignoring case; -1 means there is none.
                var indexMessageType = Array.FindIndex(appSendEmailSetting.Settings,
                    t => t.Type.Equals(VELTATIA.TRS.Common.Core.Logic.Constants.TrsNotificationTypeConstants.MESSAGETYPES["Job Status"].ToString(),
                    StringComparison.OrdinalIgnoreCase)
                    );
                if (indexMessageType != -1)
                {
                    options.SendEmailNotification = appSendEmailSetting.Settings[indexMessageType].Value;
                }
            }
        }
        /// <summary>
        /// Looks up the regional entry in the index whose key is the request's region and regional
        /// DTD joined by a space, for example "us 2.3". Dossier-content indexes and plain indexes
        /// are read by different ImportLogic methods.
        /// </summary>
        public void SetRegionInfoOptions(IJobOptions options, string indexXml, Models.JobQueue jobQueueOptions)
        {
            var target = jobQueueOptions.Region + " " + jobQueueOptions.RegionalDtd;
            var isExisted = ImportLogic().CheckElementContentDetails(indexXml);
            KeyValuePair<string, Tuple<string, string, string, bool>> RegionalInfo = new KeyValuePair<string, Tuple<string, string, string, bool>>();
            if (isExisted)
            {
                RegionalInfo = ImportLogic().GetRegionalInformationForDossierContent(indexXml).FirstOrDefault(i => i.Key == target);
            }
            else
            {
                RegionalInfo = ImportLogic().GetRegionalInformation(indexXml).FirstOrDefault(i => i.Key == target);
            }

            // With no match, FirstOrDefault yields a default pair whose Value is null, so the
            // options keep the values from the request.
            if (RegionalInfo.Value != null)
            {
                options.Region = RegionalInfo.Value.Item1;
                options.RegionalDtdVersion = RegionalInfo.Value.Item2;
                options.RegionalXml = RegionalInfo.Value.Item3;
                if (!string.IsNullOrEmpty(options.RegionalXml))
                {
                    options.RegionalXml = options.RegionalXml.Replace('/', '\\');
                }
            }
        }
        /// <summary>
        /// Hands the options to a cluster presenter named after the login service and adds the
        /// requested cluster when one is named. Close is called in every case, even when no cluster
        /// is added.
        /// </summary>
        public void SetCluster(IJobOptions options, Models.JobQueue jobQueueOptions)
        {
            ClusterSelectionPresenter presenter = CreateClusterSelectionPresenter();
            presenter.Name = ServiceHelper.LoginService.Service;
            presenter.JobOptions = options;
            if (!string.IsNullOrEmpty(jobQueueOptions.SelectedClusterName))
            {
                presenter.AddCluster(jobQueueOptions.SelectedClusterName);
            }
            presenter.Close();

        }

        /// <summary>
        /// Returns a message key, with an empty key meaning valid. The expected file name depends
        /// on the index type: dossier-content indexes expect "index-r-022.xml" or a configured
        /// name, and other indexes expect "index.xml". A name that does not match gives the
        /// selection message.
        /// </summary>
        public async Task<KeyValuePair<string, string[]>> ValidateIndexXMLPath(string indexXml)
        {
            try
            {
                var isExisted = ImportLogic().CheckElementContentDetails(indexXml);
                string indexFileName = string.Empty;
                if (isExisted == true)
                {
                    if (StringHelper.Equals(VELTATIA.TRS.Common.Win.IO.Path.GetFileName(indexXml), "index-r-022.xml", true, true, true))
                    {
                        indexFileName = "index-r-022.xml";
                    }
                    else
                    {
                        // An empty configured name falls back to "index-r-022.xml".
                        var tmp = ImportLogic().GetConfigR022IndexName(indexXml);
                        indexFileName = string.IsNullOrEmpty(tmp) ? "index-r-022.xml" : tmp;
                    }
                }
                else
                {
                    indexFileName = "index.xml";
                }

                if (!StringHelper.Equals(VELTATIA.TRS.Common.Win.IO.Path.GetFileName(indexXml), indexFileName, true, true, true))
                    return await Task.FromResult(new KeyValuePair<string, string[]>("Wizard.Selected.IndexXml", null));

                try
                {
                    // The converted path is discarded; the call only tests whether conversion
                    // succeeds, and a failure reports the file as not found.
                    if (System.IO.Path.IsPathRooted(indexXml))
                        new FileSystemUtil().ConvertToNetworkPath(indexXml);
                }
                catch
                {
                    return await Task.FromResult(new KeyValuePair<string, string[]>("Wizard.CannotFindSpecificedFile", null));
                }

                return await Task.FromResult(new KeyValuePair<string, string[]>(string.Empty, null));
            }
            catch (Exception ex)
            {
                Log.Error("ValidateIndexXMLPath throws exception", ex);
                return await Task.FromResult(new KeyValuePair<string, string[]>("Wizard.InvalidXmlPath", null));
            }
        }
        /// <summary>
        /// Accepts only lowercase letters, digits and dashes, for example "abc-123"; "Abc", "a_b"
        /// and the empty string are rejected. Regex.IsMatch throws ArgumentNullException on null.
        /// </summary>
        public async Task<KeyValuePair<string, string[]>> ValidateApplicationName(string applicationName)
        {
            //Application name can contain lower case letters, numbers and dashes
            if (!Regex.IsMatch(applicationName, @"^[0-9a-z\-]+$"))
                return await Task.FromResult(new KeyValuePair<string, string[]>("Import.ApplicationName.NotValid", null));

            return await Task.FromResult(new KeyValuePair<string, string[]>(string.Empty, null));
        }
        /// <summary>
        /// Verify that the target application has the same region
        /// and does not use a higher DTD version.
        /// </summary>
        public async Task<ApiResult> IsDestSequenceValid(string appName, string region, string dtdVersion)
        {
            // Starts as successful; each failed check below adds one error message and clears
            // Success.
            ApiResult result = new ApiResult()
            {
                Success = true
            };

            var higherVersion = string.Empty;

            if (!ImportLogic().VerifyTargetDifferentRegion(appName, region))
            {
                result.Messages.Add(new ErrorMessage()
                {
                    MessageSubject = "Check ClientRegion",
                    Message = "Message.Confirm.Target.DifferentRegionIsFound.1",
                    Params = new List<string>() { region },
                    Type = MessageType.Error
                });
                result.Success = false;
            }
            else if (!ImportLogic().VerifyTargetApplicationIsHigherDtdVersion(appName, region, dtdVersion, out higherVersion))
            {
                result.Messages.Add(new ErrorMessage()
                {
                    MessageSubject = "Check Version",
                    Message = "Message.Error.Target.HigherGuidanceVersion.1",
                    Params = new List<string>() { higherVersion },
                    Type = MessageType.Error
                });
                result.Success = false;
            }

            return await Task.FromResult(result);
        }

        /// <summary>
        /// Passes the request straight to ImportLogic and wraps the result in a completed task.
        /// </summary>
        public async Task<KeyValuePair<string, string[]>> ValidateSequenceNumber(string applicationName,string sequenceNumber)
        {
            return await Task.FromResult(ImportLogic().ValidateSequenceNumber(applicationName, sequenceNumber));
        }
        /// <summary>
        /// A non-numeric sequence counts as not existing, and no query is made for it.
        /// </summary>
        private bool Exists(string applicationName,string sequenceNumber)
        {
            bool exist = false;
            if (int.TryParse(sequenceNumber, out int sequenceNumberAsInt))
            {
                exist = ImportLogic().IsSequenceExist(applicationName, sequenceNumberAsInt);
            }
            return exist;
        }
        /// <summary>
        /// With no resolved endpoint it returns an empty list; otherwise it returns the
        /// repository's volumes as an array, so callers receive an object of either shape.
        /// </summary>
        public async Task<object> GetVolumns()
        {
            if (string.IsNullOrEmpty(EndPointName))
            {
                return await Task.FromResult(new List<DmsVolume>());
            }
            IDmsRepository dmsRepository = (ServiceHelper.GetDmsMetaRepository().RepositoryPropertieses[EndPointName] as IDmsRepository);
               return await Task.FromResult(dmsRepository.Volumes.ToArray());
        }

        /// <summary>
        /// Looks up the repository properties registered under EndPointName; the as-cast yields
        /// null when that entry is not an IDmsRepository.
        /// </summary>
        protected IDmsRepository GetDmsRepository()
        {
            return ServiceHelper.GetDmsMetaRepository().RepositoryPropertieses[EndPointName] as IDmsRepository;
        }
        /// <summary>
        /// The result is cached. When no driver name contains "Tortenex" (case-sensitive), the empty
        /// string is cached, so the driver list is not read again.
        /// </summary>
        protected string EndPointName
        {
            get
            {
                if (_endPointName == null)
                {
                    // The first driver name containing the DMSNAME substring is chosen; its
                    // service endpoint becomes the cached value.
                    var driverName = ServiceHelper.DmsManager.GetDriverNameList().FirstOrDefault(x => x.Contains(DMSNAME));
                    if (!string.IsNullOrEmpty(driverName))
                    {
                        _endPointName = ServiceHelper.DmsManager.GetDriverServiceEndpoint(driverName);
                    }
                    else
                    {
                        _endPointName = string.Empty;
                    }
                }
                return _endPointName;
            }
        }

        /// <summary>
        /// Collects the name of each row returned for the volume. An exception is logged and the
        /// names gathered so far are returned, which is an empty list if the query itself failed.
        /// </summary>
        public async Task<List<string>> GetRimApplicationByVolumn(string endpoint, string name)
        {
            List<string> rimapplication = new List<string>();
            try
            {
                using (DataTable listrimvalue = await TortenexLogic().GetListRimApplicationByVolumn(endpoint, name))
                {
                    foreach (DataRow row in listrimvalue.Rows)
                    {
                        rimapplication.Add(Convert.ToString(row["name__v"]));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetRimApplicationByVolumn", ex);
            }

            return await Task.FromResult(rimapplication);

        }

        /// <summary>
        /// Lists only submissions whose archive status is IMPORT_SUCCEEDED, as anonymous objects
        /// holding the id, sequence name, padded sequence and regional DTD options. Errors are
        /// logged and the items built so far are returned.
        /// </summary>
        public async Task<List<object>> GetListSubmssionsByRimApplication(string seletedVolumn, string selectdRimApplication, string endpoint)
        {
            List<object> listStaging = new List<object>();
            try
            {
                DmsVolume dmsVolumIndex = TortenexLogic().GetDmsVolumeAsync(endpoint, seletedVolumn);
                DataTable submissionIdList = TortenexLogic().GetListSubmssionsByRimApplication(seletedVolumn, selectdRimApplication, endpoint, dmsVolumIndex);
                {
                    foreach (DataRow row in submissionIdList.Rows)
                    {
                        if (Convert.ToString(row["archive_status__v"]).Equals("IMPORT_SUCCEEDED"))
                        {
                            string ichVersion = string.Empty;
                            var sequenceName = Convert.ToString(row["name__v"]);
                            // A numeric name is padded to four digits, so "12" becomes "0012";
                            // otherwise IchVersion stays empty.
                            if (!string.IsNullOrEmpty(sequenceName) && int.TryParse(sequenceName, out int sequenceInt))
                            {
                                ichVersion = sequenceInt.ToString("0000");
                            }
                            var showID = Convert.ToString(row["id"]);
                            // Called without job options, so this lookup only reads regional data
                            // and sets nothing; each entry exposes its key and regional DTD
                            // version.
                            var Region = GetRegionalInfoList(showID, dmsVolumIndex.Name).Select(r => new { Key = r.Key, RegionalVersion = r.Value.Item2 });
                            listStaging.Add(new { SubmissionID = showID, SequenceName = sequenceName, IchVersion = ichVersion, RegionDTDs = Region });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("GetListSubmssionsByRimApplication", ex);
            }
            return await Task.FromResult(listStaging);
        }
        /// <summary>
        /// Asks the DMS repository for the submission's region name, regional path, DTD version and
        /// checksum through the "GetSubmissionInfo" batch task, then expands them into regional
        /// entries through ImportLogic.
        /// </summary>
        private Dictionary<string, Tuple<string, string, string, bool>> GetRegionalInfoList(string submissionID, string volumn, IJobOptions jobOptions = null)
        {

            var service = GetDmsRepository();
            Dictionary<string, string> commandInfo = new Dictionary<string, string>
            {
                {"Volume", volumn},
                {"SubmissionID", submissionID}
            };

            var submissionInfo = service.PerformBatchTask("GetSubmissionInfo", commandInfo);

            var regionName = submissionInfo["RegionName"] as string;
            var regionPath = submissionInfo["RegionalPath"] as string;
            string defaultDtdVersion = submissionInfo["RegionalDtdVersion"] as string;
            string dtdChecksum = submissionInfo["RegionalDtdChecksum"] as string;

            var regionInfoList = ImportLogic().GetRegionalInformation(regionPath, regionName, defaultDtdVersion, dtdChecksum);
            // When options are passed, Region comes from the first entry. The DTD version comes
            // from the first entry flagged as default, and is null when no entry is flagged.
            if (regionInfoList.Any() && jobOptions != null)
            {
                jobOptions.Region = regionInfoList.FirstOrDefault().Value.Item1;
                jobOptions.RegionalDtdVersion = regionInfoList.Values.FirstOrDefault(i => i.Item4)?.Item2;

            }
            return regionInfoList;

        }
        /// <summary>
        /// Builds entries keyed by "region version" from the application's regional DTD list. With
        /// no DTD version given, it returns one entry keyed by the region name alone, with an empty
        /// version and the flag false.
        /// </summary>
        private Dictionary<string, Tuple<string, string, string, bool>> GetRegionalInformation(string regionFilePath, string regionName, string defaultDtdVersion, string dtdChecksum)
        {
            Dictionary<string, Tuple<string, string, string, bool>> regionInfoList = new Dictionary<string, Tuple<string, string, string, bool>>();

            if (!string.IsNullOrEmpty(defaultDtdVersion))
            {
                var trsApp = TrsApplication.Value;
                // Candidates must match the region name ignoring case and the schema version
                // exactly; they are ordered by GuidanceNumber, highest first. When no candidate
                // matches, the result is empty.
                var dtds = trsApp.RegionDtdInfos.Where(t => t.RegionName.Equals(regionName, StringComparison.InvariantCultureIgnoreCase) && t.DTDSchemaVersion == defaultDtdVersion).OrderByDescending(r => r.GuidanceNumber).ToArray();

                // The candidate flagged DefaultDTDRegion wins; failing that, the highest-guidance
                // candidate becomes the default.
                defaultDtdVersion = dtds.FirstOrDefault(r => r.DefaultDTDRegion)?.RegionDTDVersion;
                if (string.IsNullOrEmpty(defaultDtdVersion))
                {
                    defaultDtdVersion = (dtds.FirstOrDefault()?.RegionDTDVersion) ?? defaultDtdVersion;
                }
                // With several candidates, a checksum match, ignoring case, narrows the list to
                // that single DTD and makes it the default.
                if (dtds.Count() > 1 && !string.IsNullOrEmpty(dtdChecksum))
                {
                    var dtd = dtds.FirstOrDefault(t => t.DTDSchemaChecksum.ToUpper() == dtdChecksum.ToUpper());
                    if (dtd != null)
                    {
                        defaultDtdVersion = dtd.RegionDTDVersion;
                        dtds = new List<IRegionDTDInfo>() { dtd }.ToArray();
                    }
                }
                // Only the entry whose version equals the chosen default is flagged true. For
                // example, for region "eu" with candidates "A" (guidance 2) and "B" (guidance 1)
                // and none flagged, the result is "eu A" flagged true and "eu B" flagged false.
                foreach (var dtd in dtds)
                {
                    regionInfoList.Add($"{regionName} {dtd.RegionDTDVersion}", Tuple.Create(regionName, dtd.RegionDTDVersion, regionFilePath, defaultDtdVersion == dtd.RegionDTDVersion ? true : false));
                }
            }
            else

                regionInfoList.Add(regionName + string.Empty, Tuple.Create(regionName, string.Empty, regionFilePath, false));

            return regionInfoList;
        }

        /// <summary>
        /// Returns the first failed check as the sequence paired with "NotValid", "AlreadyExist" or
        /// "InProcess". An empty key with a null value means the target is free.
        /// </summary>
        public async Task<KeyValuePair<string, string>> ValidateTargetSequenceNumber(string applicationName, string sequenceNumber)
        {
            // Allows one to four digits only: "12" and "0012" pass, while "12345", "" and "1a" are
            // rejected before any lookup.
            if (!Regex.IsMatch(sequenceNumber, @"^[0-9]{1,4}$"))
                return await Task.FromResult(new KeyValuePair<string, string>(sequenceNumber, "NotValid"));

            if (Exists(applicationName, sequenceNumber))
                return await Task.FromResult(new KeyValuePair<string, string>(sequenceNumber, "AlreadyExist"));

            // A sequence not yet stored can still be held by a queued job; that case is reported
            // as "InProcess".
            if (ImportLogic().IsAlreadyInQueue(applicationName, sequenceNumber))
                return await Task.FromResult(new KeyValuePair<string, string>(sequenceNumber, "InProcess"));

            return await Task.FromResult(new KeyValuePair<string, string>(string.Empty, null));
        }
        #endregion
    }
}
