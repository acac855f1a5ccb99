/*
 * Builds and caches the navigation tree of an eCTD application for the signed-in user, and answers
 * whether that user may view any of its submissions. Unity injects factories and lazy services,
 * and several properties keep the first result a factory returns. Version-specific explorer logic
 * is resolved from plugin packages that match a submission's ICH, regional or ELNEREN version.
 * GetSubmissionRootTree initializes and refreshes a root node, runs extended-access,
 * connecting-report and lock-section lookups in parallel, then converts the tree and can cache the
 * root. Those parallel tasks write results into instance fields such as hideNodeKey, listProcess
 * and applicationExplorerLogic instead of returning them.
 */
using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Business.ApplicationLogic;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using GARVANEX.License.Interface;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.FirstDoc.Services;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.PDF.Vlm;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Framework.Logic;
using VELTATIA.TRS.eCTD.ICH.Base.Logic;
using VELTATIA.TRS.eCTD.Main.Logic;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Logic;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Runtime.Caching;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Unity;
using Application = VELTATIA.TRS.eCTD.Region.Core.Base.Logic.EctdApplication;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public partial class ApplicationExplorer : IDisposable
    {
        // Documentum properties
        private const string FORM_ELEMENT_NAME_ATTR = "folder-element-name";
        // CMC
        //Substance  Substance-Name { Variation code}{ Annex} { Module} { Pack type}
        private const string SUBSTANCE_ATTR = "substance"; // use-substance-Name – use-substance-version
        private const string SUBSTANCE_MANUFACTURE_ATTR = "substance-manufacturer"; // Manufacturer-Name – Manufacturer-Related-Changes
        //Product     Product-Name { European Number} { Procedure Number} { Country} { Market Name} { Dosage Form}{ Strength} { Module} { Pack type} 
        private const string PRODUCT_ATTR = "product"; //use-product-name – use-product-version
        private const string DOSAGE_FROM_ATTR = "dosage-form"; // use-dosage-form
        private const string DOSAGE_STRENGTH_ATTR = "dosage-strength"; // use-dosage-strength
        private const string PRODUCT_MANUFACTURE_ATTR = "product-manufacturer"; // Manufacture-name -Manufacture-related changes
        //Excipient     Excipient-Name { Module} { Pack type}
        private const string EXCIPIENT_ATTR = "excipient"; // use-Excipient-name - use-Excipient-Version
        // CEP
        private const string INDICATION_ATTR = "indication"; // indication { Change Part} { Module} { Pack type}
        private const string NOVEL_EXCIPIENT_ATTR = "novel-excipient"; // novel-excipient { Change Part} { Module} { Pack type}
        private const string COUNTRY_CODE_ATTR = "country-code"; // country-name
        private const string LANGUAGE_CODE_ATTR = "language-code"; // language-code
        //MicroBiological
        private const string PI_DOCUMENT_TYPE = "pi-document-type"; // pi-document-type
        private const string GALENRIC_FORM_ATTR = "galenic-form"; // product-galenic-form
        //Promotion Material
        private const string PROMOTIONAL_MATERIAL_TYPE_ATTR = "promotional-material-type"; // Promotional Material Type
        private const string MATERIAL_ID_ATTR = "material-id";                      // Material id
        private const string ISSUE_DATE_ATTR = "issue-date";                        // Publish Date

        // End - Documentum properties

        // eCTD properties
        private const string INDICATION_NAME = "Indication"; // indication
        private const string NOVEL_EXCIPIENT_NAME = "Novel Excipient"; // Novel Excipient
        private const string SUBTANCE_NAME = "Substance";
        private const string PRODUCT_NAME = "Product";
        private const string PROMOTION_MATERIAL_TYPE_NAME = "Promotional Material Type";
        // End - meta

        //Constants for the cache keys
        private const string EctdTreeNodeCacheKey = "IEctdApplication_app_{0}_sub_{1}_currentTreeNodes";
        private const string DossierWidgetsKey = "Dossiers.Widget";
        /// <summary>
        /// Submission Details: {0} = current user name, {1} = application ID
        /// </summary>
        private const string ApplicationCacheKey = "IEctdApplication_{0}_{1}";
        private const string _VALUE_KEY = "VELTATIA.TRS.Common.Win.UI.Dialogs.FileUploadDialog.LanguageCodeSelected";
        /// <summary>
        /// Format arguments are the user name and the application key; HasSubmissionPrivilege
        /// stores one boolean per pair under this key.
        /// </summary>
        private const string ApplicationPrivilegeCacheKey = "IEctdApplicationPrivilege_{0}_{1}";
        /// <summary>
        /// Single key under which DraftStatuses looks for the whole draft-status dictionary in the
        /// per-user explorer cache.
        /// </summary>
        private const string DraftStatusCacheKey = "DraftStatusCacheKey";
        private const string IgnoreUnderscoreForFiles = "Ignore Underscore For Files";

        /// <summary>
        /// The configuration is read only on the first get; _receivedDraftVersionLabel keeps later
        /// calls from reading app settings again.
        /// </summary>
        private string DraftVersionLabel
        {
            get
            {
                if (!_receivedDraftVersionLabel)
                {
                    var draftVersionLabel = ConfigurationManager.AppSettings["DraftVersionLabel"];
                    // A missing setting falls back to "DRAFT". An explicitly empty setting leaves
                    // _draftVersionLabel unchanged. Any other value is used as given.
                    switch (draftVersionLabel)
                    {
                        case null:
                            _draftVersionLabel = "DRAFT";
                            break;
                        case "":
                            break;
                        default:
                            _draftVersionLabel = draftVersionLabel;
                            break;
                    }
                    _receivedDraftVersionLabel = true;
                }
                return _draftVersionLabel;
            }
        }

        public string LanguageCodeSelected { get; set; } // For each document will upload

        /// <summary>
        /// Holds the option value passed to the last GetSubmissionRootTree call.
        /// </summary>
        private int OpenOption { get; set; }

        /// <summary>
        /// Set by the connecting-report task in GetSubmissionRootTree, only when the
        /// ShowConnectingReport setting is true.
        /// </summary>
        private VELTATIA.TRS.eCTD.Region.Core.Base.Logic.ApplicationExplorerLogic applicationExplorerLogic = null;

        public System.Collections.ArrayList alDependentSequences;

        private bool _reactivate;
        public bool isFilterDetach;

        /// <summary>
        /// Two key lists, eCTD and FBL, filled by a background task in GetSubmissionRootTree; the
        /// task is skipped when the caller asks for full access.
        /// </summary>
        private (List<long> ectdNodeKeys, List<long> fblNodeKeys) hideNodeKey;
        /// <summary>
        /// Reset to false at the start of each tree build, then set from the ShowConnectingReport
        /// app setting by a background task.
        /// </summary>
        private bool configShowConnectingReport;

        private StringBuilder _parentFolderTitle;

        /// <summary>
        /// Func-typed dependencies run their factory on every call, so several are wrapped below in
        /// properties that keep the first result. Lazy ones resolve once, on first Value access.
        /// </summary>
        [Dependency] public Lazy<EctdDragDrop> EctdDragDrop { get; set; }

        [Dependency] public Func<Elneren> GetELNERENFunc { get; set; }

        [Dependency] public Func<Application> GetApplicationFunc { get; set; }

        [Dependency] public Func<IEctdApplication> GetEctdApplication { get; set; }

        /// <summary>
        /// Resolved by the named Unity registration, not the default one for IGrantedSubmission.
        /// </summary>
        [Dependency("ContructorGrantedSubmissionWithNoParam")]
        public Func<IGrantedSubmission> GetGrantedSubmission { get; set; }

        [Dependency] public Func<ApplicationFactory> GetApplicationFactory { get; set; }

        [Dependency] public Func<EctdTreeNode> CreateEctdTreeNode { get; set; }

        private IAuditTrailManager _auditTrailService;

        [Dependency]
        public Lazy<VELTATIA.TRS.Common.Package.Interface.ITrsApplication> TrsApplication { get; set; }

        [Dependency]
        public Func<IServiceHelper> ServiceHelper { get; set; }

        [Dependency]
        public Func<IAuditTrailManager> GetAuditTrailService { get; set; }

        [Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }

        [Dependency]
        public Lazy<PropertyBusiness> GetPropertyBusiness { get; set; }

        public IAuditTrailManager AuditTrailService
        {
            get
            {
                // Returns null if no factory was injected. Otherwise the factory runs once, inside
                // a DMS log timer, and its result is reused.
                if (_auditTrailService == null && GetAuditTrailService != null)
                {
                    using (LogTimerFactory.DMSTimer(Log, "AuditTrailService"))
                    {
                        _auditTrailService = GetAuditTrailService();
                    }
                }
                return _auditTrailService;
            }
        }

        [Dependency] public Func<EctdFrameworkCommon> GetFrameworkCommon { get; set; }
        private EctdFrameworkCommon _frameworkCommon;

        protected EctdFrameworkCommon FrameworkCommonLogic
        {
            get
            {
                // Same lazy pattern: the factory runs on first access only, and a missing factory
                // leaves the property null.
                if (_frameworkCommon == null && GetFrameworkCommon != null)
                {
                    _frameworkCommon = GetFrameworkCommon();
                }
                return _frameworkCommon;
            }
        }

        [Dependency] public Func<FrameworkCommon> GetEctdFrameworkCommon { get; set; }

        public ISubmission SelectedSubmission { get; set; }

        [Dependency] public Func<FolderBusiness> GetDmsFolderBusiness { get; set; }

        [Dependency] public Func<EctdTreeNode, FolderObjectLoader> CreateFolderObjectLoader1Param { get; set; }

        [Dependency]
        public Func<LockSectionBusiness> GetLockSectionBusiness { get; set; }

        private LockSectionBusiness _lockSectionBusiness = null;
        protected LockSectionBusiness LockSectionBusiness
        {
            get
            {
                // Caches the first instance. GetSubmissionRootTree calls GetLockSectionBusiness
                // directly instead, so it gets a fresh factory result on each call.
                if (_lockSectionBusiness == null && GetLockSectionBusiness != null)
                {
                    _lockSectionBusiness = GetLockSectionBusiness();
                }
                return _lockSectionBusiness;
            }
        }

        [Dependency]
        public Func<ITemplateMapping> GetTemplateMapping { get; set; }

        private ITemplateMapping _templateMapping;
        protected ITemplateMapping TemplateMappingLogic
        {
            get
            {
                if (_templateMapping == null && GetTemplateMapping != null)
                {
                    _templateMapping = GetTemplateMapping();
                }
                return _templateMapping;
            }
        }

        [Dependency] public Func<ApplicationController> GetApplicationController { get; set; }

        private ApplicationController _applicationController;

        protected ApplicationController ApplicationController
        {
            get
            {
                if (_applicationController == null && GetApplicationController != null)
                {
                    _applicationController = GetApplicationController();
                }
                return _applicationController;
            }
        }

        [Dependency] public Lazy<IApplicationControllerService> GetApplicationControllerService { get; set; }

        [Dependency] public Func<LeafPropertiesLogic> LeafPropertiesLogic { get; set; }

        [Dependency]
        public Func<IDBAclBitmapRepository> GetDBAclBitmapRepository { get; set; }

        [Dependency]
        public Func<TrsUser> CreateTrsUser { get; set; }

        private TrsUser _trsUser;
        public TrsUser VELVOVOUser
        {
            get
            {
                // The user object is created from the factory on first access and kept for the
                // lifetime of this explorer.
                if (_trsUser == null && CreateTrsUser != null)
                {
                    _trsUser = CreateTrsUser();
                }
                return _trsUser;
            }
        }

        [Dependency]
        public Func<UserGroup> GetUserGroupService { get; set; }

        /// <summary>
        /// Returns null when no ELNEREN package matches the resolved version, or when the package's
        /// DTD is not a ClientElnerenDtd.
        /// </summary>
        public VELTATIA.TRS.eCTD.ELNEREN.Base.Logic.ApplicationExplorerLogic LogicElnerenInstance(ISubmission selectedSubmission)
        {
            VELTATIA.TRS.eCTD.ELNEREN.Base.Logic.ApplicationExplorerLogic elnerenAppExpLogic = null;
            string selectedElnerenVersion = selectedSubmission.ElnerenVersion;

            // An empty ELNEREN version falls back to the first DTD not marked outdated. If there is
            // none, the version is null and the package lookup gets null.
            if (string.IsNullOrEmpty(selectedElnerenVersion))
            {
                var submissionVersion = TrsApplication.Value.ElnerenDtdInfos.FirstOrDefault(t => t.IsOutDateDtd == false); // Current ISS version
                selectedElnerenVersion = submissionVersion?.ElnerenDTDVersion;
            }

            // The as-cast turns a package of another interface into null, which takes the logged
            // error branch below.
            var mefPackage = TrsApplication.Value.FindElnerenMefPackage(selectedElnerenVersion) as VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage;

            if (mefPackage != null)
            {
                ClientElnerenDtd clientElnerenDtd = mefPackage.EctdElnerenDtd as ClientElnerenDtd;
                // A DTD of another type yields null here without any log entry.
                elnerenAppExpLogic = clientElnerenDtd?.ELNERENApplicationExplorerLogic();
            }
            else
            {
                Log.Error("Target ELNEREN MEF Package not found!");
            }

            return elnerenAppExpLogic;
        }

        /// <summary>
        /// The package is looked up by both region and regional version. A missing package or a
        /// non-client DTD gives null.
        /// </summary>
        public VELTATIA.TRS.eCTD.Region.Core.Base.Logic.ApplicationExplorerLogic LogicRegionalInstance(ISubmission selectedSubmission)
        {
            VELTATIA.TRS.eCTD.Region.Core.Base.Logic.ApplicationExplorerLogic regionappExpLogic = null;
            var regionMefPackage = TrsApplication.Value.FindRegionMefPackage(selectedSubmission.Region,
                    selectedSubmission.Version) as VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
            if (regionMefPackage != null)
            {
                var clientRegionDtd = regionMefPackage.EctdRegionDtd as ClientRegionDtd;
                regionappExpLogic = clientRegionDtd?.RegionalApplicationExplorerLogic();
            }
            else
            {
                Log.Error("Target Regional MEF Package not found!");
            }
            return regionappExpLogic;
        }

        public VELTATIA.TRS.eCTD.ICH.Base.Logic.ApplicationExplorerLogic LogicIchInstance(ISubmission selectedSubmission)
        {
            VELTATIA.TRS.eCTD.ICH.Base.Logic.ApplicationExplorerLogic appExpLogic = null;
            // The package is looked up by ICH version alone and falls back to null the same way.
            var ichMefPackage = TrsApplication.Value.FindIchMefPackage(selectedSubmission.IchVersion) as VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
            if (ichMefPackage != null)
            {
                var clientIchDtd = ichMefPackage.EctdIchDtd as ClientIchDtd;
                appExpLogic = clientIchDtd?.ICHApplicationExplorerLogic();
            }
            else
            {
                Log.Error("Target ICH MEF Package not found!");
            }
            return appExpLogic;
        }

        /// <summary>
        /// Resolves the version the same way as LogicElnerenInstance, but returns the package's
        /// ELNEREN logic instead of explorer logic.
        /// </summary>
        public IElneren CreateElneren(ISubmission selectedSubmission)
        {
            string elnerenDtdVersion = selectedSubmission.ElnerenVersion;
            if (string.IsNullOrEmpty(elnerenDtdVersion))
            {
                var submissionVersion = TrsApplication.Value.ElnerenDtdInfos.FirstOrDefault(t =>
                    t.IsOutDateDtd == false); // Current ISS version
                elnerenDtdVersion = submissionVersion?.ElnerenDTDVersion;
            }

            // The direct cast throws InvalidCastException if a package is found but does not
            // implement the client interface. A null package or DTD yields null through the ?.
            // chain.
            IElneren elneren = ((VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage)TrsApplication.Value.FindElnerenMefPackage(elnerenDtdVersion))?.EctdElnerenDtd?.ElnerenLogic();
            return elneren;
        }

        [Dependency]
        public Lazy<IConfig> GetConfig { get; set; }

        [Dependency]
        public Func<StatusUtility> GetStatusUtility { get; set; }

        [Dependency]
        public Func<LeafObject> GetLeafObjectFunc { get; set; }

        [Dependency]
        public Lazy<ILockSection> LockSectionService { get; set; }

        [Dependency]
        public Func<IPreferenceSettings> GetPreferenceSettings { get; set; }

        [Dependency]
        public Func<IProcessLog> GetProcessLog { get; set; }

        public EctdTreeNode Root { set; get; }

        /// <summary>
        /// Both managers are fetched again on every access and are partitioned by the current user
        /// name and a type's full name, so users never share entries.
        /// </summary>
        private ICacheManager ApplicationCacheManager => GetCacheFactory().GetCacheManager(ServiceHelper().LoginService.User.Name, typeof(Application).FullName);
        private ICacheManager ApplicationExplorerCacheManager => GetCacheFactory().GetCacheManager(ServiceHelper().LoginService.User.Name, typeof(ApplicationExplorer).FullName);
        /// <summary>
        /// The -1 sentinel means "not read yet". Example: ApplicationCacheDuration unset and
        /// DelayTimeOfCheckSubmissionActivity = 60 gives 60 * 5 = 300 seconds. If both settings are
        /// missing or invalid, TryParse leaves 0, and 0 is never re-read because it is no longer
        /// -1.
        /// </summary>
        private long ApplicationCacheDuration
        {
            get
            {
                if (_applicationCacheDuration == -1)
                {
                    _applicationCacheDuration = 0;
                    _ = int.TryParse(ConfigurationManager.AppSettings["ApplicationCacheDuration"], out _applicationCacheDuration);

                    if (_applicationCacheDuration == 0)
                    {
                        _ = int.TryParse(ConfigurationManager.AppSettings["DelayTimeOfCheckSubmissionActivity"], out _applicationCacheDuration);
                        _applicationCacheDuration = _applicationCacheDuration * 5;
                    }
                }
                return _applicationCacheDuration;
            }
        }

        private long SubmissionKey { get; set; }

        /// <summary>
        /// Replaced as a whole by the connecting-report task when process logs are fetched.
        /// </summary>
        private IList<VelvovoProcesslog> listProcess = new List<VelvovoProcesslog>();

        private int _applicationCacheDuration = -1;

        private Dictionary<long, bool> _draftStatuses;

        /// <summary>
        /// The getter looks in the cache only while the field is null, so an absent cache entry is
        /// retried on the next get. The setter changes only the field, not the cache.
        /// </summary>
        public Dictionary<long, bool> DraftStatuses
        {
            get
            {
                if (_draftStatuses == null)
                {
                    _draftStatuses = ApplicationExplorerCacheManager.GetData(DraftStatusCacheKey) as Dictionary<long, bool>;
                }
                return _draftStatuses;
            }
            set
            {
                _draftStatuses = value;
            }
        }


        /// <summary>
        /// Example: user "user1" and appId 42 give "IEctdApplication_user1_42".
        /// </summary>
        protected string GetApplicationCacheKey(long appId)
        {
            return string.Format(ApplicationCacheKey, ServiceHelper().LoginService.User.Name, appId);
        }

        public void SetApplicationToCache(string key, IEctdApplication ectdApp)
        {
            // A duration of 0 stores the entry without a TimeSpan. Any other value passes it as
            // seconds. Either way, the application's removal callback is attached.
            if (ApplicationCacheDuration == 0)
            {
                ApplicationCacheManager.AddOrUpdate(key, ectdApp,
                    Application.ApplicationCacheEntryRemovedCallback);
            }
            else
            {
                ApplicationCacheManager.AddOrUpdate(key, ectdApp, TimeSpan.FromSeconds(ApplicationCacheDuration),
                    Application.ApplicationCacheEntryRemovedCallback);
            }
        }

        /// <summary>
        /// Example: application 12 and submission 34 give
        /// "IEctdApplication_app_12_sub_34_currentTreeNodes". The key has no user name because the
        /// explorer cache manager is already per user.
        /// </summary>
        private string GetRootCacheKey(long applicationId, long selectedSubmissionId)
        {
            return string.Format(EctdTreeNodeCacheKey, applicationId, selectedSubmissionId);
        }

        public void SaveRootCache(long applicationId, long selectedSubmissionId, EctdTreeNode root)
        {
            var cacheKey = GetRootCacheKey(applicationId, selectedSubmissionId);
            // Mirrors SetApplicationToCache, but stores in the explorer cache and attaches
            // RootNodeCacheEntryRemovedCallback so evicted roots are disposed.
            if (ApplicationCacheDuration == 0)
            {
                ApplicationExplorerCacheManager.AddOrUpdate(cacheKey, root,
                    RootNodeCacheEntryRemovedCallback);
            }
            else
            {
                ApplicationExplorerCacheManager.AddOrUpdate(cacheKey, root,
                    TimeSpan.FromSeconds(ApplicationCacheDuration), RootNodeCacheEntryRemovedCallback);
            }
        }

        /// <summary>
        /// Only roots that leave the cache by expiry or eviction are disposed. Any other removal
        /// reason returns early and leaves the node intact.
        /// </summary>
        public void RootNodeCacheEntryRemovedCallback(CacheEntryRemovedArguments arguments)
        {
            if (arguments?.CacheItem?.Value is EctdTreeNode root)
            {
                switch (arguments.RemovedReason)
                {
                    case CacheEntryRemovedReason.Expired:
                        Log.Error("The EctdTreeNode object disposed due to expiration.");
                        break;

                    case CacheEntryRemovedReason.Evicted:
                        Log.Error("The EctdTreeNode object disposed due to closing.");
                        break;

                    default:
                        return;
                }

                //Call dispose to release native resources
                root.Dispose();

                // Collect the root node as a Gen2 garbage collection
                GC.Collect();
                // Waiting for finalizers between two collections lets objects released by
                // finalizers be reclaimed by the second collection.
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }

        public void RefreshApplicationExplorerCache(long applicationKey, long submissionKey)
        {
            var cacheKey = GetRootCacheKey(applicationKey, submissionKey);
            // Uses the same key format as SaveRootCache, so it targets the root stored for this
            // application and submission.
            ApplicationExplorerCacheManager.TouchKey(cacheKey);
        }

        public void RefreshLifeCycleApplicationExplorerCache(IEctdApplication ectdApp, long submissionKey)
        {
            // If no submission has this key, submission is null and is passed to Refresh as it is.
            ISubmission submission = ectdApp.Submissions.Cast<ISubmission>().Where(x => x.ID == submissionKey).FirstOrDefault();
            EctdTreeNode root = CreateEctdTreeNode();
            ILifeCycleFolder appRootLC = ectdApp.GetRootLifeCycle();
            // Builds from the full root lifecycle without custom folders, refreshes with custom
            // folders on, then overwrites the cached root for this application and submission.
            root.Initialize(appRootLC, false);
            root.Refresh(submission, true);
            SaveRootCache(ectdApp.ID, submissionKey, root);
        }

        public EctdTreeNode GetRootCache(long applicationId, long selectedSubmissionId)
        {
            var cacheKey = GetRootCacheKey(applicationId, selectedSubmissionId);
            // Resolves the same per-user manager as ApplicationExplorerCacheManager, so it reads
            // what SaveRootCache wrote. A missing or non-node entry returns null.
            var appSubTreeCacheMgr = GetCacheFactory().GetCacheManager(ServiceHelper().LoginService.User.Name, typeof(ApplicationExplorer).FullName);
            return appSubTreeCacheMgr.GetData(cacheKey) as EctdTreeNode;
        }

        /// <summary>
        /// This method checks and returns the submission's permission to the
        /// user based on the user's current implementation.
        /// </summary>
        /// <param name="applicationKey"></param>
        /// <returns></returns>
        public async Task<(bool HasPrivilege, bool IsLicenseActive)> HasSubmissionPrivilege(long applicationKey, bool useCache = true)
        {
            // The whole check runs synchronously. The await at the end only wraps a finished
            // result.
            using (LogTimerFactory.DatabaseRunTimer(Log, "HasSubmissionPrivilege"))
            {
                var userName = ServiceHelper().LoginService.User.Name;
                var cacheKey = string.Format(ApplicationPrivilegeCacheKey, userName, applicationKey);
                var hasPrivilege = false;
                // Check privileges from submission cache
                var hasPrivilegeCache = useCache ? ApplicationCacheManager.GetData(cacheKey) as bool? : null;

                bool isLicenseAvailable = false;
                // Passing useCache = false skips the read, but the fresh result is still written
                // back and replaces the cached flag.
                if (hasPrivilegeCache == null)
                {
                    // Get privilege from database
                    var app = GetEctdApplication();
                    app.ID = applicationKey;
                    using (LogTimerFactory.DatabaseRunTimer(Log, "HasSubmissionPrivilege - LoadSimpleApp"))
                    {
                        // Loads a light copy of the application with its regional submissions and
                        // reports license availability through the out parameter.
                        app = (GetEctdApplication() as VELTATIA.TRS.eCTD.Region.Core.Base.Logic.EctdApplication).LoadSimpleAppAndCheckLicense(applicationKey, out isLicenseAvailable, loadRegionSubmissions: true);
                    }
                    // The loop stops at the first submission that grants View. An application with
                    // no submissions, or none granting View, yields false.
                    foreach (ISubmission submission in app.Submissions)
                    {
                        if (submission.Privileges.GetPrivilege(AccessPrivileges.View))
                        {
                            hasPrivilege = true;
                            break;
                        }
                    }
                    // Stored without expiry, so a later call with useCache left true keeps
                    // returning this flag until the entry is removed.
                    ApplicationCacheManager.AddOrUpdatePermanently(cacheKey, hasPrivilege);
                }
                else
                {
                    hasPrivilege = (bool)hasPrivilegeCache;
                }

                return await Task.FromResult((hasPrivilege, isLicenseAvailable));
            }
        }

        public async Task<IList<ModelBase>> GetSubmissionRootTree(IEctdApplication ectdApp, long submissionId, bool showSelectedSequenceOnly, bool showCustomFolder,
            CancellationToken token, bool saveCache = true, bool checkVersion = false, bool checkPdfRendition = false, int option = -1, bool useCache = true, bool isFullAccess = false)
        {
            IList<ModelBase> children = new List<ModelBase>();

            try
            {
                // A null application or an already cancelled token returns the empty list at once.
                if (ectdApp == null)
                {
                    return await Task.FromResult(children);
                }

                if (token.IsCancellationRequested)
                {
                    return await Task.FromResult(children);
                }
                // Only a SubmissionCollection is handled. Any other collection type falls through
                // and returns the empty list.
                if (ectdApp.Submissions is VELTATIA.TRS.Common.Core.Logic.SubmissionCollection submissionObjs)
                {
                    var selectedSubmission = submissionObjs.GetSubmission(submissionId);
                    var root = CreateEctdTreeNode();
                    Task getExtendedListTsk = Task.CompletedTask; // Task for get ExtendedAccess list

                    using (LogTimerFactory.DMSTimer(Log, "GetSubmissionRootTree - Initialize root node"))
                    {

                        // Runs alongside the tree build, and is awaited later by Task.WaitAll.
                        // With isFullAccess true, the task does nothing and hideNodeKey keeps its
                        // earlier value.
                        getExtendedListTsk = Task.Run(() =>
                        {
                            if (!isFullAccess)
                            {
                                hideNodeKey = GetExtendedAccess(ectdApp, ServiceHelper().LoginService.User.ID, true).Result;
                            }
                        });

                        //1. Create the empty tree
                        var cacheKey = string.Format("BuildLCStructure_{0}_{1}", ServiceHelper().LoginService.User.Name, ectdApp.ID);
                        // The lifecycle folder may be prebuilt by another step under
                        // "BuildLCStructure_{user}_{appId}". A cached folder is used regardless of
                        // showSelectedSequenceOnly.
                        var cacheMgr = GetCacheFactory().GetCacheManager(ServiceHelper().LoginService.User.Name, "BuildLCStructureCache");
                        var currentLifeCycleFolder = cacheMgr.GetData(cacheKey) as ILifeCycleFolder;
                        if (currentLifeCycleFolder == null || !useCache)
                            currentLifeCycleFolder = showSelectedSequenceOnly ? ectdApp.GetRootLifeCycle(selectedSubmission) : ectdApp.GetRootLifeCycle();

                        // The entry is removed right after the read, so a prebuilt folder serves
                        // one tree build only.
                        cacheMgr.RemoveData(cacheKey);
                        root.Initialize(currentLifeCycleFolder, showCustomFolder);

                        //2. Build the tree
                        //3. Build the dependent Relationship

                        root.RefreshNodeText();
                        try
                        {
                            // Option 2 refreshes asynchronously and any other value synchronously.
                            // If the refresh throws, it is logged and retried synchronously. A
                            // second failure reaches the outer catch.
                            if (option == 2)
                            {
                                await root.RefreshAsync(selectedSubmission, showCustomFolder);
                            }
                            else
                            {
                                root.Refresh(selectedSubmission, showCustomFolder);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                            root.Refresh(selectedSubmission, showCustomFolder);
                        }
                        finally
                        {
                            // Collect the root node as a Gen2 garbage collection
                            GC.Collect();
                            // Runs whether or not the refresh succeeded, to reclaim memory left by
                            // building the tree.
                            GC.WaitForPendingFinalizers();
                            GC.Collect();
                        }
                    }

                    // Cancellation after the build returns the empty list. The built root is then
                    // neither converted nor cached.
                    if (token.IsCancellationRequested)
                    {
                        return await Task.FromResult(children);
                    }
                    configShowConnectingReport = false;
                    OpenOption = option;
                    int i = 0;
                    // Task get connecting report
                    var getConnectingReportTsk = Task.Run(() =>
                    {
                        // A missing or non-boolean setting parses as false, so no reports are
                        // loaded and applicationExplorerLogic is left as it was.
                        bool.TryParse(ConfigurationManager.AppSettings["ShowConnectingReport"], out bool showReport);
                        configShowConnectingReport = showReport;
                        if (configShowConnectingReport)
                        {
                            var xmlIDList = ectdApp.GetStringSubbmissionID();
                            // Process logs are fetched only for a saved application with a
                            // nonempty submission ID string, and not when option is 1. The
                            // regional logic below is still resolved in those cases.
                            if (ectdApp.ID > 0 && !string.IsNullOrEmpty(xmlIDList) && option != 1)
                            {
                                // Get list connecting report
                                listProcess = GetProcessLog().GetAllProcessLogByAppID(
                                    ectdApp.ID.ToString(), // App ID
                                    xmlIDList, // IDs of Selected Submissions [app-submission-xml-id > app-submission-xml > app-submission > app]
                                    ectdApp.ProcessList);

                            }

                            applicationExplorerLogic = GetRegionalLogic(selectedSubmission);
                        }
                    });

                    IList<LockSection> lockSectionList = new List<LockSection>();

                    // Task get lock section
                    var getLockSectionTsk = Task.Run(() =>
                    {
                        // Option 2 builds the lock sections from the application's in-memory list.
                        // Other options fetch the list for the submission.
                        if (option == 2)
                        {
                            lockSectionList = GetLockSectionBusiness().BuildLockSectionList(submissionId, null, selectedSubmission,
                            ectdApp.LockSectionList);
                        }
                        else
                        {
                            lockSectionList = GetLockSectionBusiness().GetLockSectionList(submissionId, null);
                        }
                    });

                    // All three tasks must finish before conversion because GetChildren runs after
                    // them. A fault in any task makes WaitAll throw, and the outer catch then
                    // returns the empty list.
                    Task.WaitAll(getConnectingReportTsk, getLockSectionTsk, getExtendedListTsk);

                    // The counter i starts at 0 and is passed by reference, together with the
                    // depth argument 0 and the lock sections gathered above.
                    children = GetChildren(root, ref i, token, 0,
                        checkVersion, checkPdfRendition, lockSectionList);

                    // Caching the root lets GetRootCache and RefreshApplicationExplorerCache reach
                    // it later under the application and submission key.
                    if (saveCache)
                    {
                        SaveRootCache(ectdApp.ID, submissionId, root);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are swallowed after logging. The caller receives whatever children were
                // assigned, which is the empty list if conversion never ran.
                if (Log.IsErrorEnabled)
                {
                    Log.Error("GetSubmissionRootTree throws exception", e);
                }
            }

            return await Task.FromResult(children);
        }
    }
}
