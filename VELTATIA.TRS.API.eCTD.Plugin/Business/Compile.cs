/*
 * Turns an API compile request into a queued compile job. GetJobOptions copies the request into
 * one IJobOptions object and then runs the compile, DMS, PDF, validation and cluster helpers in a
 * fixed order, each writing its own group of settings onto that object. CreateCompileJob and
 * CreateLeafCompileJob attach the options to a new job queue record, insert it and write an
 * audit-trail entry. The class also answers queries about a compile output folder: an alias is
 * resolved to a full DMS name, split into driver and volume through the DMS meta repository, and
 * used to list document types and custom attribute mappings. It also handles per-submission custom
 * attribute records, reads region package settings and loads validation profiles, with
 * collaborators supplied as Unity-injected factories.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Core.Models.Validation;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.ValidationEngine;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Constants;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.Job.Logic.Clustering;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Unity;
using DmsVolume = VELTATIA.TRS.WCF.DMS.Domain.DmsVolume;
using JobQueue = VELTATIA.TRS.Job.Logic.JobQueue;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    using CoreAttributeMapping = VELTATIA.TRS.Common.Core.Logic.AttributeMapping;
    /// <summary>
    /// Unity fills the dependency properties after construction. Each call of a Func property
    /// resolves again from the container, while a Lazy property resolves once on its first Value
    /// access and then shares that instance.
    /// </summary>
    public class Compile : AgentBaseLogic
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Property-service key whose stored TurnOffAlertSetting decides, in SetValidationOptions,
        /// whether a job sends email notifications.
        /// </summary>
        private const String SendEmailSettingsKey = "SendEmailNotification.Settings";

        /// <summary>
        /// Called once per GetJobOptions, so every job built here starts from a new options object.
        /// </summary>
        [global::Unity.Dependency]
        public Func<IJobOptions> CreateJobOptions { get; set; }

        /// <summary>
        /// A new queue record is requested for each CreateCompileJob or CreateLeafCompileJob call.
        /// </summary>
        [global::Unity.Dependency]
        public Func<VELTATIA.TRS.Job.Logic.JobQueue> CreateJobQueue { get; set; }

        /// <summary>
        /// Used only for GetFullName, which turns an output folder alias into the full DMS name
        /// that SplitFullName expects.
        /// </summary>
        [global::Unity.Dependency]
        public Func<VELTATIA.TRS.eCTD.Main.Base.CompileJobViewModel> CreateCompileJobViewModel
        {
            get;
            set;
        }

        /// <summary>
        /// A presenter is requested per SetCluster call and is bound to that job's options.
        /// </summary>
        [global::Unity.Dependency]
        public Func<ClusterSelectionPresenter> CreateClusterSelectionPresenter { get; set; }

        /// <summary>
        /// GetDmsAttributesByOutput calls this up to four times per matching mapping, to parse and
        /// to compare document types.
        /// </summary>
        [global::Unity.Dependency]
        public Func<DocumentTypeEx> CreateDocumentTypeEx { get; set; }

        /// <summary>
        /// Supplies the attribute mapping list that GetDmsAttributesByOutput filters.
        /// </summary>
        [global::Unity.Dependency]
        public Func<VELTATIA.TRS.Common.Core.Interface.IAttributeMapping> CreateAttributeMapping { get; set; }

        /// <summary>
        /// Provides both the record that AddCustomAttribute inserts and the object whose list query
        /// GetCustomAttributes uses.
        /// </summary>
        [Dependency]
        public Func<ICustomAttribute> GetCustomAttribute { get; set; }

        /// <summary>
        /// GetVolumeBusiness is used only by IsAccessCompileOutputFolder to check that the split
        /// driver and volume names resolve to a volume.
        /// </summary>
        [Dependency]
        public Func<VolumeBusiness> GetVolumeBusiness { get; set; }

        /// <summary>
        /// Resolved on the first GetRegionMefPackage call and reused by every later one.
        /// </summary>
        [Dependency]
        public Lazy<VELTATIA.TRS.Common.Package.Interface.ITrsApplication> GetTrsApplication { get; set; }

        /// <summary>
        /// SetValidationOptions reads the email settings from this service, while
        /// SaveSelectedPdfOptions goes through ServiceHelper.PropertyService.
        /// </summary>
        [Dependency]
        public Func<IPropertyService> GetPropertyService { get; set; }

        /// <summary>
        /// A fresh IProfile is resolved from this factory in each validation-profile method.
        /// </summary>
        [Dependency]
        public Func<IProfile> ProfileService { get; set; }

        /// <summary>
        /// Holds the application service that SetDMSOptions uses to load an application and write
        /// it back to the cache.
        /// </summary>
        [Dependency]
        public Lazy<Application> GetApplication { get; set; }

        [Dependency]
        public Func<VELTATIA.TRS.Common.Core.Interface.IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Backing cache for ServiceHelper. It is filled on first use and never reset, including by
        /// Dispose.
        /// </summary>
        private VELTATIA.TRS.Common.Core.Interface.IServiceHelper _serviceHelper;

        public VELTATIA.TRS.Common.Core.Interface.IServiceHelper ServiceHelper
        {
            // The factory is invoked only while the cache is empty. If GetServiceHelper is unset,
            // null is returned and every later access tries again, so any caller that reads
            // LoginService or a repository through it then fails.
            get
            {
                if (_serviceHelper == null)
                {
                    if (GetServiceHelper != null)
                    {
                        _serviceHelper = GetServiceHelper();
                    }
                }
                return _serviceHelper;
            }
        }

        /// <summary>
        /// Whole-submission compile: the queue record is keyed by application id as ItemKey and
        /// submission id as SubItemKey, and carries the options built by GetJobOptions.
        /// </summary>
        public void CreateCompileJob(VELTATIA.TRS.API.eCTD.Plugin.Models.JobQueue jobQueueOptions)
        {
            IJobOptions options = GetJobOptions(jobQueueOptions);

            VELTATIA.TRS.Job.Logic.JobQueue jobQueue = CreateJobQueue();

            jobQueue.DataModel.JobStatus = (0);
            jobQueue.DataModel.CreationDate = System.DateTime.MaxValue;
            jobQueue.DataModel.StartDate = System.DateTime.MaxValue;
            jobQueue.DataModel.EndDate = System.DateTime.MaxValue;
            jobQueue.DataModel.ItemKey = jobQueueOptions.ApplicationId;
            jobQueue.DataModel.SubItemKey = jobQueueOptions.SubmissionId;
            jobQueue.DataModel.Priority = (2);
            jobQueue.DataModel.ServerName = "";
            jobQueue.DataModel.Parameter = "";
            // Every setting chosen in the request travels with the job through this options
            // object.
            jobQueue.Options = options;
            jobQueue.JobType = JobQueueType.Compile;
            // The job is recorded under the logged-in user's name, so a login session must exist.
            jobQueue.DataModel.UserName = ServiceHelper.LoginService.User.Name;
            jobQueue.DataModel.ItemName = options.SourceApplicationName;
            // The sequence number is padded to four digits, so 7 becomes "0007" and 12345 stays
            // "12345".
            jobQueue.DataModel.SubItemName = options.SourceSequenceNumber.ToString("0000");

            // The audit entry is written only after the insert and records the queue record's ID,
            // the job type name and the two item names.
            jobQueue.InsertDb();
            // Enum.GetName yields the member name, for example "Compile" for JobQueueType.Compile.
            string jobType = Enum.GetName(typeof(JobQueueType), jobQueue.JobType);
            ServiceHelper.AuditTrailService.Audit(new TrsHistory(
                           jobQueue.ID,
                           12,
                           "AuditTrail.Job.Queued.3",
                           jobType,
                           jobQueue.DataModel.ItemName,
                            jobQueue.DataModel.SubItemName));
        }

        /// <summary>
        /// Same flow as CreateCompileJob, but the record is keyed to one leaf. ItemKey is the leaf
        /// id, SubItemName is the leaf's href, and the job type is CompileBranch or CompileLeaf.
        /// </summary>
        public void CreateLeafCompileJob(VELTATIA.TRS.API.eCTD.Plugin.Models.JobQueue jobQueueOptions, LeafCompileView leaf)
        {
            IJobOptions options = GetJobOptions(jobQueueOptions);

            VELTATIA.TRS.Job.Logic.JobQueue jobQueue = CreateJobQueue();

            jobQueue.DataModel.JobStatus = 0;
            jobQueue.DataModel.CreationDate = System.DateTime.MaxValue;
            jobQueue.DataModel.StartDate = System.DateTime.MaxValue;
            jobQueue.DataModel.EndDate = System.DateTime.MaxValue;
            jobQueue.DataModel.ItemKey = leaf.ID;
            jobQueue.DataModel.SubItemKey = jobQueueOptions.SubmissionId;
            jobQueue.DataModel.Priority = (2);
            jobQueue.DataModel.ServerName = "";
            jobQueue.DataModel.Parameter = "";
            jobQueue.Options = options;
            // Ordinal, case-sensitive string comparison against the enum name. Any other value,
            // including null or "compilebranch", produces CompileLeaf.
            if (jobQueueOptions.JobType == VELTATIA.TRS.Job.Interface.Enums.JobQueueType.CompileBranch.ToString())
            {
                jobQueue.JobType = VELTATIA.TRS.Job.Interface.Enums.JobQueueType.CompileBranch;
            }
            else
            {
                jobQueue.JobType = JobQueueType.CompileLeaf;
            }
            jobQueue.DataModel.UserName = ServiceHelper.LoginService.User.Name;
            // Builds "application:sequence", so application "ABC" with leaf.Sequence "7" gives
            // "ABC:0007". int.Parse throws when Sequence is null or not an integer.
            jobQueue.DataModel.ItemName = string.Format("{0}:{1}", jobQueue.Options.SourceApplicationName, string.Format("{0:0000}", int.Parse(leaf.Sequence)));
            jobQueue.DataModel.SubItemName = leaf.Href;

            // The region override applies only when both the region and its regional DTD version
            // are given and a matching region package is found.
            if (!string.IsNullOrEmpty(options.Region) &&
                   !string.IsNullOrEmpty(options.RegionalDtdVersion))
            {
                var regionMefPackage = GetRegionMefPackage(options.Region, options.RegionalDtdVersion);
                if (regionMefPackage != null)
                {
                    var disallowRunParallel = true;
                    // DisallowRunParallel defaults to true. Only a value that bool.TryParse reads
                    // as false, such as "False" or "false", turns it off, so a missing or
                    // unparsable setting keeps it on.
                    var disallowRunParallelStr = regionMefPackage?.Configuration?.AppSettings?.Settings["DisallowRunParallel"]?.Value;
                    if (!string.IsNullOrEmpty(disallowRunParallelStr))
                    {
                        if (bool.TryParse(disallowRunParallelStr, out var disallowRunParallelValue))
                        {
                            disallowRunParallel = disallowRunParallelValue;
                        }
                    }

                    if (disallowRunParallel)
                    {
                        // for region, when compile a leaf,trigger a compile job (include all leafs in application).
                        jobQueue.DataModel.ItemKey = 0;
                        options.LeafID = leaf.ID;
                        jobQueue.Options = options;
                    }
                }
            }


            // The insert comes after the region adjustments, so the stored record carries the
            // final ItemKey and LeafID.
            jobQueue.InsertDb();

            string jobType = Enum.GetName(typeof(JobQueueType), jobQueue.JobType);
            ServiceHelper.AuditTrailService.Audit(new TrsHistory(
                           jobQueue.ID,
                           12,
                           "AuditTrail.Job.Queued.3",
                           jobType,
                           jobQueue.DataModel.ItemName,
                           jobQueue.DataModel.SubItemName));
        }
        /// <summary>
        /// Shared by both job-creation methods. It copies the header fields, decides
        /// SupportLanguage from the region package, then runs the Set* helpers, each of which
        /// writes onto the same options object.
        /// </summary>
        protected IJobOptions GetJobOptions(VELTATIA.TRS.API.eCTD.Plugin.Models.JobQueue jobQueueOptions)
        {
            IJobOptions options = CreateJobOptions();
            // Job type and region name are also stored as named entries in the options property
            // bag, in addition to the typed fields below.
            options.Property.SetValue("Job Type", jobQueueOptions.JobType);
            options.Property.SetValue("ClientRegion Name", jobQueueOptions.Region);
            options.IchDtdVersion = jobQueueOptions.IchDtd;
            options.ElnerenDtdVersion = jobQueueOptions.ElnerenDtd;
            options.Region = jobQueueOptions.Region;
            options.RegionalDtdVersion = jobQueueOptions.RegionalDtd;
            options.SourceApplicationName = jobQueueOptions.ApplicationName;
            options.SourceSequenceNumber = jobQueueOptions.SequenceNumber;
            options.NodeType = jobQueueOptions.NodeType;
            options.SelectedNode = jobQueueOptions.SelectedNode;
            options.SelectedNodePath = jobQueueOptions.SelectedNodePath;
            // Starts as false. The block below sets it to true when the region package has a
            // non-empty SupportLanguageCode setting; the value itself is not parsed, so any text
            // counts.
            options.SupportLanguage = false;

            if (!string.IsNullOrEmpty(options.Region) &&
                   !string.IsNullOrEmpty(options.RegionalDtdVersion))
            {
                var regionMefPackage = GetRegionMefPackage(options.Region, options.RegionalDtdVersion);
                if (regionMefPackage != null)
                {
                    var supportLanguageCode = regionMefPackage.Configuration.AppSettings.Settings["SupportLanguageCode"]?.Value;
                    if (!string.IsNullOrEmpty(supportLanguageCode))
                    {
                        options.SupportLanguage = true;
                    }
                }
            }

            // Compile, DMS, PDF and validation settings are applied in this order, and SetCluster
            // runs last.
            SetCompileOptions(options, jobQueueOptions);
            SetDMSOptions(options, jobQueueOptions);
            SetPDFOptions(options, jobQueueOptions);
            SetValidationOptions(options, jobQueueOptions);

            SetCluster(options, jobQueueOptions);

            return options;
        }

        /// <summary>
        /// The presenter is named after the login service and given the job options. A null or
        /// empty cluster name adds nothing, and Close is called in both cases.
        /// </summary>
        public void SetCluster(IJobOptions options, VELTATIA.TRS.API.eCTD.Plugin.Models.JobQueue jobQueueOptions)
        {
            ClusterSelectionPresenter presenter = CreateClusterSelectionPresenter();
            presenter.Name = this.ServiceHelper.LoginService.Service;
            presenter.JobOptions = options;
            if (!string.IsNullOrEmpty(jobQueueOptions.SelectedClusterName))
            {
                presenter.AddCluster(jobQueueOptions.SelectedClusterName);
            }
            presenter.Close();
        }

        /// <summary>
        /// Maps the request's compile flags onto the options. A CompileBranch job always gets
        /// NodeExtension set to true, whatever CreateNodeExtensions says.
        /// </summary>
        public void SetCompileOptions(IJobOptions options, VELTATIA.TRS.API.eCTD.Plugin.Models.JobQueue jobQueueOptions)
        {
            // The document scope is stored as the bit mask built by GetCompileDocuments.
            options.CompileDocuments = GetCompileDocuments(jobQueueOptions);
            options.UpdateChecksum = jobQueueOptions.UpdateMD5Checksums;
            if (jobQueueOptions.JobType == VELTATIA.TRS.Job.Interface.Enums.JobQueueType.CompileBranch.ToString())
            {
                options.NodeExtension = true;
            }
            else
            {
                options.NodeExtension = jobQueueOptions.CreateNodeExtensions;
            }

            options.ValidateElneren = jobQueueOptions.UpdateElnerenInvalidReferences;
            // Incremental compilation is on when either flag is set. For example,
            // OnlyUpdateXMLAndLeafStatus=false with SkipCompilationForPreviouslyCompiledLeaf=true
            // gives IncrementalCompilation=true and SetCompiledForAllLocked=false.
            options.IncrementalCompilation = jobQueueOptions.OnlyUpdateXMLAndLeafStatus || jobQueueOptions.SkipCompilationForPreviouslyCompiledLeaf;
            options.SkipDraftVersion = jobQueueOptions.SkipCompilationForDraftVersion;
            options.SetCompiledForAllLocked = jobQueueOptions.OnlyUpdateXMLAndLeafStatus;
            options.DeleteBeforeCompile = jobQueueOptions.DeleteFilesAndFolders;
            options.DeleteExtraFiles = jobQueueOptions.DeleteExtraFiles;
            options.IncludeAPPart = jobQueueOptions.IncludeAPPart;
            options.IncludeRPPart = jobQueueOptions.IncludeRPPart;
            options.SkipRegional = jobQueueOptions.DonotUpdateRegionalXmlFile;
            options.ExcludePdfBinaries = jobQueueOptions.ExcludePdfBinaries;
        }

        /// <summary>
        /// With an output location given, sets Destination and records that location as the
        /// submission's default output folder. In every case it then copies the document-type,
        /// target-version and custom-attribute settings.
        /// </summary>
        public void SetDMSOptions(IJobOptions options, VELTATIA.TRS.API.eCTD.Plugin.Models.JobQueue jobQueueOptions)
        {
            if (!string.IsNullOrEmpty(jobQueueOptions.CompileOutputLocation))
            {
                // A location containing a backslash is taken as a full name as it stands, while
                // one without a backslash, for example "MyAlias", is resolved through GetFullName.
                if (jobQueueOptions.CompileOutputLocation.IndexOf("\\") != -1)
                {
                    options.Destination = jobQueueOptions.CompileOutputLocation;
                }
                else
                {
                    options.Destination = CreateCompileJobViewModel().GetFullName(jobQueueOptions.CompileOutputLocation);
                }

                var obj = this.GetApplication.Value;
                // Waits synchronously on the asynchronous application load. When the application
                // service or the loaded application is null, the submission update is skipped.
                var app = obj?.GetApplication(jobQueueOptions.ApplicationId, true, null).GetAwaiter().GetResult();
                if (app != null && app.Submissions is SubmissionCollection submissions)
                {
                    var submission = submissions.GetSubmission(jobQueueOptions.SubmissionId);
                    if (submission != null)
                    {
                        // The raw request location, alias or path, is compared and stored rather
                        // than the resolved Destination. int.Parse requires the submission name to
                        // be numeric. The same application object is then written back to the
                        // cache under its key, so later cache reads see the new default.
                        if (submission.DefaultOutputFolder != jobQueueOptions.CompileOutputLocation)
                        {
                            submission.UpdateSubmissionInfo(int.Parse(submission.Name), submission.DefaultCopyFolder, jobQueueOptions.CompileOutputLocation, 0);
                            var cachekey = obj?.GetApplicationCacheKey(jobQueueOptions.ApplicationId);
                            obj?.SetApplicationToCache(cachekey, app);
                        }
                    }
                }
            }

            // Requires the options factory to produce a JobOptions, because ApplyDocumentType
            // exists only on that type and the result of the as-cast is used without a null check.
            var joboptions = options as JobOptions;
            joboptions.ApplyDocumentType = jobQueueOptions.ApplyDocumentType;
            options.TargetDocumentType = jobQueueOptions.TargetDocumentType;
            // A null or empty TargetVersion becomes "Same". Parsing ignores case, so "same" also
            // works, and an unknown name makes Enum.Parse throw ArgumentException.
            options.TargetVersion = (NextVersion)Enum.Parse(typeof(NextVersion), string.IsNullOrEmpty(jobQueueOptions.TargetVersion) ? "Same" : jobQueueOptions.TargetVersion, true);
            options.ImportAttributes = jobQueueOptions.ImportAttributes;
            options.CustomAttributes = GetFinalCustomAttributes(jobQueueOptions.CustomAttributes);
        }
        /// <summary>
        /// Builds a Hashtable from attribute name to value. A null list gives an empty table, while
        /// a duplicate or null DmsAttribute makes Hashtable.Add throw.
        /// </summary>
        private IDictionary GetFinalCustomAttributes(List<DmsCustomAttributeCompile> customAttributes)
        {
            Hashtable attributeValue = new Hashtable();
            if (customAttributes != null)
            {
                foreach (DmsCustomAttributeCompile attribute in customAttributes)
                {
                    attributeValue.Add(attribute.DmsAttribute, attribute.Value);
                }
            }
            return attributeValue;
        }

        /// <summary>
        /// Copies the PDF settings and replaces each empty text setting with "Default".
        /// IgnoreLeafPDFVersion is the inverse of the "Leaf.CompiledPDFVersion.Change" app setting,
        /// so true there gives false here.
        /// </summary>
        public void SetPDFOptions(IJobOptions options, VELTATIA.TRS.API.eCTD.Plugin.Models.JobQueue jobQueueOptions)
        {
            var convertHelper = new ConvertHelper();
            var ignoreLeafPDFVersion = convertHelper.ToBoolean(ConfigurationManager.AppSettings["Leaf.CompiledPDFVersion.Change"]);
            options.OptimizePdf = jobQueueOptions.OptimizePdf;
            options.PDFInitialShow = string.IsNullOrEmpty(jobQueueOptions.PDFInitialViewTab) ? "Default" : jobQueueOptions.PDFInitialViewTab;
            options.PDFInitialPageLayout = string.IsNullOrEmpty(jobQueueOptions.PDFPageLayout) ? "Default" : jobQueueOptions.PDFPageLayout;
            options.PDFInitialMagnification = string.IsNullOrEmpty(jobQueueOptions.PDFMagnification) ? "Default" : jobQueueOptions.PDFMagnification;
            options.CompiledPDFVersion = jobQueueOptions.PDFVersion;
            options.IgnoreLeafPDFVersion = !ignoreLeafPDFVersion;
            options.IncludeWebLinks = jobQueueOptions.IncludeWebLinks;
            options.IncludeWebBookmarks = jobQueueOptions.IncludeWebBookmarks;
            options.CreateLinks = jobQueueOptions.CreateVirtualLinks;
            options.CreateBookmarks = jobQueueOptions.CreateVirtualBookmarks;
            options.KeepPlaceholderLinks = jobQueueOptions.KeepPlaceholderLinks;
            options.PDFResolveDuplicateLinks = jobQueueOptions.PDFResolveDuplicateLinks;
            options.PDFDuplicateLinkResolutionType = string.IsNullOrEmpty(jobQueueOptions.PDFDuplicateLinkResolutionType) ? "Default" : jobQueueOptions.PDFDuplicateLinkResolutionType;
            options.PDFDuplicationCheckMargin = jobQueueOptions.PDFDuplicationCheckMargin;
            options.PDFLinkMagnification = string.IsNullOrEmpty(jobQueueOptions.PDFLinkMagnification) ? "Default" : jobQueueOptions.PDFLinkMagnification;
            options.PDFLinkTextColor = string.IsNullOrEmpty(jobQueueOptions.PDFLinkTextColor) ? "Default" : jobQueueOptions.PDFLinkTextColor;
            options.PDFBookmarkExpandLevel = string.IsNullOrEmpty(jobQueueOptions.PDFBookmarkExpandLevel) ? "Default" : jobQueueOptions.PDFBookmarkExpandLevel;

            // Receives the raw request values, not the "Default" substitutes applied above.
            SaveSelectedPdfOptions(jobQueueOptions);
        }

        /// <summary>
        /// Acts only for users whose combined privileges in the "DEFAULT" scope include
        /// SetPDFOptionAsDefault. Otherwise nothing is written.
        /// </summary>
        public void SaveSelectedPdfOptions(VELTATIA.TRS.API.eCTD.Plugin.Models.JobQueue jobQueueOptions)
        {
            IUser user = ServiceHelper.LoginService.User;
            IPrivileges privileges = user.GetCombinedPrivileges("DEFAULT", string.Empty, user.ProductId);
            if (privileges.GetPrivilege(AdminPrivileges.SetPDFOptionAsDefault))
            {
                // Properties are nested first by this class's full type name, then by the login
                // service name, with an empty DefaultProperties supplied as the fallback at each
                // level.
                IProperties properties = (IProperties)this.ServiceHelper.PropertyService.GetProperty(this.GetType().ToString(), new DefaultProperties());
                IProperties o = (IProperties)properties.GetProperty(this.ServiceHelper.LoginService.Service, new DefaultProperties());
                o.SetProperty("OptimizePdf", jobQueueOptions.OptimizePdf);
                o.SetProperty("PDFInitialShow", jobQueueOptions.PDFInitialViewTab);
                o.SetProperty("PDFInitialPageLayout", jobQueueOptions.PDFPageLayout);
                o.SetProperty("PDFInitialMagnification", jobQueueOptions.PDFMagnification);
                o.SetProperty("CompiledPDFVersion", jobQueueOptions.PDFVersion);
                o.SetProperty("IncludeWebLinks", jobQueueOptions.IncludeWebLinks);
                o.SetProperty("IncludeWebBookmarks", jobQueueOptions.IncludeWebBookmarks);
                o.SetProperty("CreateLinks", jobQueueOptions.CreateVirtualLinks);
                o.SetProperty("CreateBookmarks", jobQueueOptions.CreateVirtualBookmarks);
                o.SetProperty("KeepPlaceholderLinks", jobQueueOptions.KeepPlaceholderLinks);
                o.SetProperty("PDFResolveDuplicateLinks", jobQueueOptions.PDFResolveDuplicateLinks);
                o.SetProperty("PDFDuplicateLinkResolutionType", jobQueueOptions.PDFDuplicateLinkResolutionType);
                o.SetProperty("PDFDuplicationCheckMargin", jobQueueOptions.PDFDuplicationCheckMargin);
                o.SetProperty("PDFLinkMagnification", jobQueueOptions.PDFLinkMagnification);
                o.SetProperty("PDFLinkTextColor", jobQueueOptions.PDFLinkTextColor);
                o.SetProperty("PDFBookmarkExpandLevel", jobQueueOptions.PDFBookmarkExpandLevel);
            }
        }

        /// <summary>
        /// Builds a flag mask by OR-ing one CompileDocument bit for each selected locked or
        /// unlocked module. Selecting CompileLockedM1 and CompileUnlockedM3 gives
        /// LockedM1|UnlockedM3, and selecting nothing gives 0.
        /// </summary>
        public uint GetCompileDocuments(VELTATIA.TRS.API.eCTD.Plugin.Models.JobQueue jobQueueOptions)
        {
            uint result = 0;
            if (jobQueueOptions.CompileLockedM1)
                result |= (uint)CompileDocument.LockedM1;
            if (jobQueueOptions.CompileLockedM2)
                result |= (uint)CompileDocument.LockedM2;
            if (jobQueueOptions.CompileLockedM3)
                result |= (uint)CompileDocument.LockedM3;
            if (jobQueueOptions.CompileLockedM4)
                result |= (uint)CompileDocument.LockedM4;
            if (jobQueueOptions.CompileLockedM5)
                result |= (uint)CompileDocument.LockedM5;
            if (jobQueueOptions.CompileUnlockedM1)
                result |= (uint)CompileDocument.UnlockedM1;
            if (jobQueueOptions.CompileUnlockedM2)
                result |= (uint)CompileDocument.UnlockedM2;
            if (jobQueueOptions.CompileUnlockedM3)
                result |= (uint)CompileDocument.UnlockedM3;
            if (jobQueueOptions.CompileUnlockedM4)
                result |= (uint)CompileDocument.UnlockedM4;
            if (jobQueueOptions.CompileUnlockedM5)
                result |= (uint)CompileDocument.UnlockedM5;
            return result;
        }

        /// <summary>
        /// Uses one of two modes. A non-null ValidatedCategories selects profile-based settings,
        /// while null copies each check flag individually. The report, PDF/A skip and email
        /// notification settings below apply in both modes.
        /// </summary>
        public void SetValidationOptions(IJobOptions options, VELTATIA.TRS.API.eCTD.Plugin.Models.JobQueue jobQueueOptions)
        {
            if (jobQueueOptions.ValidatedCategories != null)
            {
                // The local options variable is replaced by the object that
                // SetValidationProfileOptions returns, and the later assignments in this method go
                // to that object.
                options = SetValidationProfileOptions(options, jobQueueOptions);
                options.SkipValidationForFinalized = jobQueueOptions.SkipValidationForFinalized;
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
                // The length and size limit values are copied alongside their on/off flags,
                // whether or not the matching check is enabled.
                options.FilePathLengthLimit = jobQueueOptions.FilePathLengthLimitValue;
                options.CheckFileSize = jobQueueOptions.CheckFileSizeLimit;
                options.FileSizeLimit = jobQueueOptions.FileSizeLimitValue;
                options.VerifyApplication = jobQueueOptions.VerifyApplication;
                options.VerifySecurity = jobQueueOptions.VerifySecurity;
                options.ValidateLinks = jobQueueOptions.ValidateLinks;
                options.Verifypdf = jobQueueOptions.VerifyPdf;
                options.SkipValidationForFinalized = jobQueueOptions.SkipValidationForFinalized;
                options.AdditionalValidation = jobQueueOptions.ValidationFromGuidance;
            }
            options.ValidationReport = jobQueueOptions.ValidationReport;
            options.SkipValidationForPDFA = jobQueueOptions.SkipValidationForPDFA;
            // Email notification starts as false and is turned on only by a matching "Job Status"
            // entry in the stored alert settings.
            options.SendEmailNotification = false;
            var settings = new TurnOffAlertSetting();
            // The new TurnOffAlertSetting is passed as the default, so a missing key still returns
            // an object, but one whose Settings may be null.
            var response = GetPropertyService().GetProperty(SendEmailSettingsKey, settings);

            if (response is TurnOffAlertSetting current && current.Settings != null)
            {
                // Finds the first setting whose Type matches the "Job Status" message type,
                // ignoring case. Its Value then decides notification, and -1 leaves the false
                // default.
                int index = Array.FindIndex(current.Settings, t => t.Type.Equals(TrsNotificationTypeConstants.MESSAGETYPES["Job Status"].ToString(), StringComparison.OrdinalIgnoreCase));
                if (index != -1)
                {
                    options.SendEmailNotification = current.Settings[index].Value;
                }
            }
        }

		#region Document Type

        /// <summary>
        /// Check whether the Output Folder support document types.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> IsSupportDocumentType(string compileOutputLocation)
        {
            // The alias is resolved and split. The driver name is then mapped back to a key of
            // EndPointToDriver by matching values case-insensitively. The result is false when the
            // split fails, and the key becomes null when no entry matches. The work runs
            // synchronously and is wrapped with Task.FromResult.
            var destination = CreateCompileJobViewModel().GetFullName(compileOutputLocation);
            var volumeName = string.Empty;
            var driverName = string.Empty;
            string driverEndPoint = string.Empty;
            var driverVersion = string.Empty;

            using (var repo = ServiceHelper.GetDmsMetaRepository())
            {
                var splitFullNameResponse = repo.SplitFullName(destination, out driverName, out volumeName, out driverEndPoint);
                if (splitFullNameResponse)
                {
                    // Reverse lookup: entries map key to driver name, so the key whose value
                    // equals driverName, for example in another letter case, becomes
                    // driverVersion.
                    driverVersion = repo.EndPointToDriver.Where(x => string.Compare(x.Value, driverName, true) == 0).Select(x => x.Key).FirstOrDefault();
                }

                return await Task.FromResult(splitFullNameResponse && repo.CanSupportDocumentType(driverVersion));
            }
        }

        /// <summary>
        /// Returns whether the output folder can be reached, along with the split names and the
        /// resolved destination. Access requires both a successful split and a found volume.
        /// </summary>
        public async Task<( bool isAccess, string driveName, string volumeName, string destination)> IsAccessCompileOutputFolder(string compileOutputLocation)
        {
            var volumeName = string.Empty;
            var driverName = string.Empty;
            var driverEndPoint = string.Empty;
            string destination = string.Empty;
            var isAccess = false;
            bool splitFullNameResponse = false;
            try
            {
                destination = CreateCompileJobViewModel().GetFullName(compileOutputLocation);
                using (var repo = ServiceHelper.GetDmsMetaRepository())
                {
                    splitFullNameResponse = repo.SplitFullName(destination, out driverName, out volumeName, out driverEndPoint);
                }
                // The repository is already disposed at this point, and the lookup runs even when
                // the split failed, using whatever names SplitFullName left.
                var volume = await GetVolumeBusiness().GetVolume(driverName, volumeName, true);
                isAccess = (splitFullNameResponse && volume != null);
                return await Task.FromResult((isAccess, driverName, volumeName, destination));
            }
            catch (Exception ex)
            {
                Log.Fatal("IsAccessCompileOutputFolder throws exception", ex);
                return await Task.FromResult((isAccess, driverName, volumeName, destination));
            }
        }


        /// <summary>
        /// Get the document types for the Compile > Output Folder > Target Document Type.
        /// </summary>
        /// <param name="compileOutputLocation">Output Folder path</param>
        /// <returns></returns>
        public async Task<List<string>> GetDocumentTypesByOutput(string compileOutputLocation)
        {
            // Resolves the volume through GetVolume and logs in to it first. A failed login
            // returns an empty list, and a successful one returns the text value of each document
            // type the repository lists for the volume.
            List<string> documentTypes = new List<string>();
            var volume = GetVolume(compileOutputLocation);

            if (!(this.ServiceHelper.DmsManager.LoginProcedure(volume)))
            {
                Log.Debug("Cannot login to volume.");
                return await Task.FromResult(documentTypes);
            }
            using (var repo = ServiceHelper.GetDmsMetaRepository())
            {
                documentTypes = repo.VolumeGetDocumentTypes(volume).Select(docType => docType.Value).ToList();
            }
            return await Task.FromResult(documentTypes);
        }

        /// <summary>
        /// Get the Default Document Type Per Folder for the Compile > Output Folder > Target Document Type.
        /// </summary>
        /// <param name="compileOutputLocation">Output Folder path</param>
        /// <returns></returns>
        public async Task<List<string>> GetDefaultDocTypeByOutput(string compileOutputLocation)
        {
            // The result holds at most one entry, the volume's default document type for DmsFile
            // objects. A null volume, or any exception from the repository call, gives an empty
            // list.
            List<string> defaultDocTypes = new List<string>();
            var volume = GetVolume(compileOutputLocation);

            if (volume == null)
            {
                Log.Debug("Cannot login to volume.");
                return await Task.FromResult(defaultDocTypes);
            }

            using (var repo = ServiceHelper.GetDmsMetaRepository())
            {
                try
                {
                     defaultDocTypes.Add(repo.VolumeGetDefaultDocTypeForDmsObject(volume, typeof(DmsFile).ToString()));
                }
                catch
                {
                    Log.Debug("Output Volume name was null !!!");
                }               
            }
            return await Task.FromResult(defaultDocTypes);
        }

        /// <summary>
        /// Get the Compile Attribute Mapping of the Output Folder, filtered by the current document type.
        /// </summary>
        /// <param name="compileOutputLocation">Output Folder path</param>
        /// <param name="dmsDocumentType">current document type</param>
        /// <returns></returns>
        public async Task<List<CoreAttributeMapping>> GetDmsAttributesByOutput(string compileOutputLocation, string dmsDocumentType)
        {
            // Filters the region's attribute mappings down to the custom attributes that apply to
            // this output volume and document type. The DMS name is found by matching the volume's
            // repository name against EndPointToDriver keys, the opposite direction from
            // IsSupportDocumentType.
            List<CoreAttributeMapping> customattributes = new List<CoreAttributeMapping>();
            var volume = GetVolume(compileOutputLocation);
            if (volume == null)
            {
                Log.Debug("Volume is null");
                return await Task.FromResult(customattributes);
            }

            string dms = string.Empty;
            using (var repo = ServiceHelper.GetDmsMetaRepository())
            {
                dms = repo.EndPointToDriver.Where(x => string.Compare(x.Key, volume.DmsRepositoryName, true) == 0).Select(x => x.Value).FirstOrDefault();
            }

            foreach (CoreAttributeMapping item in CreateAttributeMapping().GetAttributeMappingList(TrsProducts.REGION) as AttributeMappingCollection)
            {
                // A mapping passes this check only if it has ProductKey 1, a "custom-attribute"
                // source attribute, a map type other than HighLevel, and a DMS equal to the one
                // found above.
                if (item.DataModel.ProductKey == 1L &&
                    StringHelper.Equals(item.DataModel.VelvovoAttr, "custom-attribute",
                    true, true, true) &&
                    item.DataModel.MapType != (long)MapType.HighLevel &&
                    StringHelper.Equals(item.DataModel.Dms, dms, true, true, true))
                {
                    // "[All]" makes a mapping apply to every volume, and otherwise the mapping's
                    // volume name must match this volume's name.
                    if (StringHelper.Equals(item.DataModel.Volume, "[All]", true, true, true) ||
                        StringHelper.Equals(item.DataModel.Volume, volume.Name, true, true, true))
                    {
                        if (item.DataModel.DmsAttrType == (Int64)DmsAttributeType.DmsValue)
                        {
                            DocumentType type = this.CreateDocumentTypeEx().Parse(dmsDocumentType);
                            DocumentType type2 = this.CreateDocumentTypeEx().Parse(item.DataModel.DocType);
                            // A mapping with no document type applies to every type. Otherwise it
                            // needs an equal type, or Inherit set with the requested type being a
                            // subtype. For example, a mapping with an empty DocType is kept for
                            // any dmsDocumentType.
                            if (this.CreateDocumentTypeEx().IsNullOrEmpty(type2) || this.CreateDocumentTypeEx().Equals(type, type2) ||
                                (Convert.ToBoolean(item.DataModel.Inherit) && this.ServiceHelper.GetDmsMetaRepository().VolumeIsSubType(volume, item.DataModel.DocType, dmsDocumentType)))
                            {
                                // Contains prevents the same mapping from being added twice, using
                                // the mapping type's equality.
                                if (!customattributes.Contains(item))
                                {
                                    customattributes.Add(item);
                                }
                            }
                        }
                    }
                }
            }
            return await Task.FromResult(customattributes);
        }

        /// <summary>
        /// Returns the VelvovoValue of each value mapping, in list order and including duplicates.
        /// </summary>
        public List<string> GetDmsAttributeValues(CoreAttributeMapping selectedDmsCustomAttribute)
        {
            List<string> dmsAttributeValues = new List<string>();
            foreach (AttributeValueMapping item in selectedDmsCustomAttribute.ValueMappingList)
            {
                dmsAttributeValues.Add(item.DataModel.VelvovoValue);
            }
            return dmsAttributeValues;
        }

        /// <summary>
        /// The alias is resolved to a full name and split into driver and volume. The driver name
        /// is converted to its service endpoint before the volume lookup. Null is returned when the
        /// split fails or no volume is found, and exceptions are logged and then rethrown.
        /// </summary>
        private DmsVolume GetVolume(string folderAlias)
        {
            DmsVolume volume = null;

            string full = CreateCompileJobViewModel().GetFullName(folderAlias);
            string driverName = null;
            string volumeName = null;
            string driverEndPoint = null;

            try
            {
                // The timer covers both the repository creation and the lookup, and is disposed
                // together with the repository.
                using (var t = LogTimerFactory.DMSTimer(Log, "GetVolume"))
                using (var repo = ServiceHelper.GetDmsMetaRepository())
                {
                    if (repo.SplitFullName(full, out driverName, out volumeName, out driverEndPoint))
                    {
                        string decalriveName = ServiceHelper.DmsManager.GetDriverServiceEndpoint(driverName);
                        volume = repo.GetVolume(decalriveName, volumeName);

                        if (volume == null)
                        {
                            Log.Debug("Volume is null");
                        }
                    }
                    else
                    {
                        Log.Debug("Split failed");
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled) Log.Error($"GetVolume threw exception: ", ex);
                throw;
            }
            return volume;
        }

        #endregion

        /// <summary>
        /// Inserts a new record on every call without checking for an existing attribute and value
        /// pair. IsExsit performs that check.
        /// </summary>
        public void AddCustomAttribute(string dmsAttribute, string customValue, long submissionKey)
        {
            var customAttribute = GetCustomAttribute();
            customAttribute.DataModel.DmsAttribute = dmsAttribute;
            customAttribute.DataModel.CustomValue = customValue;
            customAttribute.DataModel.SubmissionKey = submissionKey;

            customAttribute.InsertDb();
        }

        /// <summary>
        /// Changes the given object in place, then writes it with UpdateDb, so the caller's
        /// instance reflects the new value.
        /// </summary>
        public void UpdateCustomAttribute(ICustomAttribute customAttribute, string customValue)
        {
            customAttribute.DataModel.CustomValue = customValue;
            customAttribute.UpdateDb();
        }

        public void DeleteCustomAttribute(ICustomAttribute customAttribute)
        {
            customAttribute.DeleteDb();
        }

        /// <summary>
        /// The list query runs synchronously. The as-cast yields null when the returned list is not
        /// a CustomAttributeCollection.
        /// </summary>
        public async Task<CustomAttributeCollection> GetCustomAttributes(long submissionKey)
        {
            return await Task.FromResult(GetCustomAttribute().GetCustomAttributeList(submissionKey) as CustomAttributeCollection);
        }

        /// <summary>
        /// Matches on the exact, case-sensitive attribute name and value. Every element must be a
        /// CustomAttribute for Cast to succeed.
        /// </summary>
        public async Task<bool> IsExsit(string dmsAttribute, string customValue, long submissionKey)
        {
            return (await GetCustomAttributes(submissionKey)).Cast<CustomAttribute>().Any(x => x.DataModel.DmsAttribute == dmsAttribute && x.DataModel.CustomValue == customValue);
        }

        /// <summary>
        /// Clears the injected factories listed here, so methods that call them afterwards fail.
        /// The ServiceHelper cache, the Lazy properties, GetPropertyService and ProfileService keep
        /// their values.
        /// </summary>
        public override void Dispose()
        {
            CreateJobOptions = null;
            CreateJobQueue = null;
            CreateCompileJobViewModel = null;
            CreateClusterSelectionPresenter = null;
            CreateDocumentTypeEx = null;
            CreateAttributeMapping = null;
            GetCustomAttribute = null;
            GetVolumeBusiness = null;
            CreateObjectGenerator = null;
        }

        /// <summary>
        /// Returns three flags by position. [0] is AllowSubstanceTemplateChange and [1] is
        /// IsAPIMFDocuments, each parsed from the region package and false when the package is
        /// missing or the value is absent or unparsable. [2] is false only when the
        /// IsAPIMFDocuments setting is absent, so "yes" gives [1]=false and [2]=true.
        /// </summary>
        public async Task<List<bool>> GetAllowSubstanceTemplateChange(string region, string dtdVersion)
        {
            List<bool> result = new List<bool>();
            bool allowSubstanceTemplateChange = false;
            bool isAPIMFDoc = false;
            bool isFunctionOpen = true;

            var clientRegionPackage = GetRegionMefPackage(region, dtdVersion);
            if (!bool.TryParse(clientRegionPackage?.Configuration?.AppSettings?.Settings?["AllowSubstanceTemplateChange"]?.Value, out allowSubstanceTemplateChange))
            {
                allowSubstanceTemplateChange = false;
            }
            result.Add(allowSubstanceTemplateChange);

            var isAPIMFDocStr = clientRegionPackage?.Configuration?.AppSettings?.Settings?["IsAPIMFDocuments"]?.Value;
            if (!bool.TryParse(isAPIMFDocStr, out isAPIMFDoc))
            {
                isAPIMFDoc = false;
            }
            result.Add(isAPIMFDoc);

            // Uses the raw string rather than the parsed flag, so a present but unparsable setting
            // still leaves the function open.
            if (isAPIMFDocStr == null)
            {
                isFunctionOpen = false;
            }
            result.Add(isFunctionOpen);

            return await Task.FromResult<List<bool>>(result);
        }

        /// <summary>
        /// The result of the lookup is cast directly to IClientMefPackage. A null result passes
        /// through as null, and a result of another type throws InvalidCastException.
        /// </summary>
        public IClientMefPackage GetRegionMefPackage(string regionType, string regionDTDVersion)
        {
            return (IClientMefPackage)GetTrsApplication.Value.FindRegionMefPackage(regionType, regionDTDVersion);
        }
        #region Validation Profile

        /// <summary>
        /// Loads the single profile named by the "DefaultValidationSectionProfileName" app setting.
        /// The list holds that one profile, or is empty when the file yields nothing.
        /// </summary>
        public IList<ProfileModel> GetAllSectionValidationProfiles()
        {
            IList<IProfile> result = new List<IProfile>();
            string profileName = ConfigurationManager.AppSettings["DefaultValidationSectionProfileName"];

            var profile = ProfileService().GetXmlProfileFromFileName(profileName);
            if (profile != null)
            {
                result.Add(profile);
            }

            return result.Select(x => new ProfileModel().ToModel(x)).ToList();
        }

        public ProfileModel GetProfile(long profileId)
        {
            // Converts whatever the service returns, without a null check of its own.
            var response = ProfileService().GetProfile(profileId);

            return new ProfileModel().ToModel(response);
        }

        /// <summary>
        /// The exact string "All" selects the lookup without a region, and any other value is
        /// passed on as the region. When no profile is found, an empty ProfileModel is returned
        /// instead of null.
        /// </summary>
        public ProfileModel GetXmlProfile(string region, string profileName)
        {
            IProfile profile = null;
            if (region == "All")
            {
                profile = ProfileService().GetXmlProfile(profileName, true);
            }
            else
            {
                profile = ProfileService().GetXmlProfile(region, profileName, true);
            }
            if (profile != null)
            {
                return new ProfileModel().ToModel(profile);
            }

            return new ProfileModel();
        }
        #endregion

    }
}
