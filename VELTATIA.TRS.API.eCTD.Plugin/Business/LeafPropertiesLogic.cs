using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Resources;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Core.Logic.Vlm;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Base.Model;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.ICH.Base.Logic;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using Microsoft.Extensions.Localization;
using Unity;
using Task = System.Threading.Tasks.Task;
using IAttributeMapping = VELTATIA.TRS.Common.Core.Interface.IAttributeMapping;
using System.IO;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    using CoreLeafObject = VELTATIA.TRS.Common.Core.Logic.LeafObject;
    using ErrorMessage = VELTATIA.TRS.API.Core.Models.ErrorMessage;
    using LogManager = log4net.LogManager;
    /// <summary>
    /// Holds per-leaf state: one LeafProperties instance is created in the constructor and filled
    /// step by step, so each instance serves one leaf. A second GetLeafProperties call on the same
    /// instance appends to lists such as LifeCycleOperations and PdfVersions again.
    /// </summary>
    public class LeafPropertiesLogic : IDisposable
    {
        /// <summary>
        /// Will instantiate on visit 
        /// </summary>
        private IStringLocalizer _ectdLocalizer;

        /// <summary>
        /// Backing field for FrameworkCommonLogic; it is filled on the first read and kept for the
        /// life of the instance.
        /// </summary>
        private EctdFrameworkCommon _frameworkCommon;
        /// <summary>
        /// The two names passed to IConfig.GetConfig by DefaultVersionLabel, which reads the label
        /// used when the bound version cannot be found.
        /// </summary>
        private const string VersionLabelConfig = "VersionLabel";
        private const string DefaultVersionLabelConfig = "DefaultVersionLabel";
        /// <summary>
        /// Passed as the second argument of every TrsHistory audit entry written by this class.
        /// </summary>
        private const int LifecycleHistoryLabel = 4;
        /// <summary>
        /// Audit key shared by every leaf change recorded here: title, href, operation, status,
        /// bind version, rendition, PDF version and manual validation.
        /// </summary>
        private const string LeafModifiedAuditKey = "AuditTrail.Leaf.Modified.3";
        /// <summary>
        /// Format string whose {0} receives the leaf's submission ID in
        /// UpdateVlmForRenditionChange, but only when that method runs with specificOnly set.
        /// </summary>
        private const string DocMapSubmissionKey = @"EXCTDXP\SubmissionKey\{0}";
        /// <summary>
        /// Null means the label has not been read yet; whatever the config returns, even an empty
        /// string, is cached and not read again.
        /// </summary>
        private string _defaultVersionLabel;
        /// <summary>
        /// Set to true by LoadVersionsContentTypes when any content type of the loaded DMS file
        /// contains "pdf". Nothing here sets it back to false, so it stays true for the rest of the
        /// instance. RefreshPdfRenditionDisplay reads it.
        /// </summary>
        private bool _ispdfRenditionAvailable;
        /// <summary>
        /// Cached DMS volume used by the DmsVolume property, LoadDmsData, HasRendition, CheckValid
        /// and Save. It is replaced only when it is null or its Name differs from the volume
        /// wanted, except in CheckValid, which reassigns it every time.
        /// </summary>
        private DmsVolume _dmsVolume;
        /// <summary>
        /// Cache for LanguageCodes; a null result is not remembered, so the lookup runs again on
        /// the next read.
        /// </summary>
        private List<Language> _languageCodes;
        /// <summary>
        /// Cache for Sections; as with the language cache, a null result leads to a fresh lookup on
        /// every read.
        /// </summary>
        private List<string> _sections;
        /// <summary>
        /// Backing field that the EAEUProperties getter overwrites on every read; it holds no
        /// lasting state.
        /// </summary>
        private bool _eaeuProperties;
        private const string DraftStatusCacheKey = "DraftStatusCacheKey";
        /// <summary>
        /// Backing field written by the BypassSourceLocationLogon getter on each read when the app
        /// setting is present.
        /// </summary>
        private bool _bypassSourceLocationLogon;

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<IStringLocalizerFactory> LocalizerFactory { get; set; }

        /// <summary>
        /// The first read creates the localizer through LocalizerFactory and caches it, so later
        /// reads return the same instance. LocalizerFactory must be injected before LoadDmsData
        /// needs one of its messages.
        /// </summary>
        public IStringLocalizer EctdLocalizer =>
                // Do lazy instantiation of localizer. This is to match the localizer based on the logged in user.
                _ectdLocalizer ??= LocalizerFactory.Invoke().Create(typeof(EctdPluginResource))
            ;

        /// <summary>
        /// Factory for the common resource localizer; RefreshPdfRenditionDisplay uses it for the
        /// "PDF rendition available" message.
        /// </summary>
        [Dependency]
        public Func<IStringLocalizer<VELTATIA.TRS.API.Core.Resources.CommonResource>> GetLocalizer { get; set; }

        /// <summary>
        /// Entry point to DmsManager (driver endpoints, volumes, logon), the DMS metadata
        /// repository, AuditTrailService and LoginService. Nearly every DMS call in this class goes
        /// through it.
        /// </summary>
        [Dependency]
        public IServiceHelper ServiceHelper { get; set; }

        /// <summary>
        /// Cached by LogicRegionalInstance; it is built from SelectedSubmission's region and
        /// version the first time it is needed.
        /// </summary>
        private VELTATIA.TRS.eCTD.Region.Core.Base.Logic.ApplicationExplorerLogic _logicRegional;
        /// <summary>
        /// Cached by LogicIchInstance; it is built from SelectedSubmission's ICH version the first
        /// time it is needed.
        /// </summary>
        private VELTATIA.TRS.eCTD.ICH.Base.Logic.ApplicationExplorerLogic _logicIch;

        /// <summary>
        /// Invoked again at each use to read the show-new-version and show-PDF-rendition indicator
        /// preferences.
        /// </summary>
        [Dependency]
        public Func<IPreferenceSettings> GetPreferenceSettings { get; set; }
        /// <summary>
        /// Used only by DefaultVersionLabel, and only until the label has been cached.
        /// </summary>
        [Dependency]
        public Func<IConfig> GetConfigService { get; set; }

        /// <summary>
        /// Used only by LoadVersionsContentTypes; the other DMS paths get their repository from
        /// ServiceHelper.GetDmsMetaRepository.
        /// </summary>
        [Dependency]
        public Func<IDmsMetaRepository> GetDmsMetaRepository { get; set; }

        /// <summary>
        /// Supplies the attribute mapping list that UpdateFileAttributes uses to pick labels and to
        /// decide which DMS attributes to show.
        /// </summary>
        [Dependency]
        public Func<IAttributeMapping> CreateAttributeMapping { get; set; }

        /// <summary>
        /// Creates the bookmark updater that UpdateVlmForRenditionChange calls when a leaf's
        /// rendition key changes.
        /// </summary>
        [Dependency]
        public Func<VlmBookmark> CreateVcmBookmark { get; set; }

        /// <summary>
        /// Creates the link updater that UpdateVlmForRenditionChange calls when a leaf's rendition
        /// key changes.
        /// </summary>
        [Dependency]
        public Func<VlmLink> CreateVcmLink { get; set; }

        /// <summary>
        /// InitPdfVersion uses it to read the supported PDF versions that are offered after
        /// "Default".
        /// </summary>
        [Dependency]
        public Func<PdfVersionManager> CreatePdfVersionManager { get; set; }
        /// <summary>
        /// Provides GetExistingSourceDocuments, which CheckValid and Save use to detect that the
        /// chosen source content is already used in the submission.
        /// </summary>
        [Dependency]
        public Func<ApplicationExplorer> ApplicationExplorerBusiness { get; set; }

        /// <summary>
        /// Save creates one per call to move the leaf's file and compiled file to its current href.
        /// </summary>
        [Dependency]
        public Func<EctdDragDrop> CreateEctdDragDrop { get; set; }
        [Dependency]
        public Func<EctdFrameworkCommon> GetFrameworkCommon { get; set; }

        /// <summary>
        /// The null-conditional invoke yields null when GetFrameworkCommon was not injected; in
        /// that case nothing is cached and the next read tries again.
        /// </summary>
        protected EctdFrameworkCommon FrameworkCommonLogic =>
                // Use DI since it registers dependency to IServiceHelper when instantiating ECTD Framework Common
                _frameworkCommon ??= GetFrameworkCommon?.Invoke()
            ;

        /// <summary>
        /// Invoked anew for each first read of LanguageCodes and Sections, using the region
        /// configuration of SelectedSubmission.
        /// </summary>
        [Dependency]
        public Func<FrameworkCommon> GetEctdFrameworkCommon { get; set; }

        /// <summary>
        /// Created on first use; GetDmsFileFromOutput asks it for a leaf's compiled output path.
        /// </summary>
        [Dependency]
        public Lazy<IDocViewDocument> GetDocViewDocument { get; set; }

        /// <summary>
        /// The selected submission ID in the Submission Ribbonbar.
        /// </summary>
        public long SelectedSubmissionId { get; set; }
        /// <summary>
        /// Root of the depth-first search in GetLCFolderByFolderID. It must be set before lifecycle
        /// lookups run, because the search reads its FolderVersions and SubFolders directly.
        /// </summary>
        public ILifeCycleFolder RootLifeCycleFolder { get; set; }
        /// <summary>
        /// Required by LanguageCodes, Sections, EAEUProperties, the lazily built regional and ICH
        /// logic, and the checks and saves that pass it on.
        /// </summary>
        public ISubmission SelectedSubmission { get; set; }
        /// <summary>
        /// Read only by Save when the operation changes to None; the Tag of its ParentNode must be
        /// the ILifeCycleFolder that holds the leaf.
        /// </summary>
        public EctdTreeNode SelectedNode { get; set; }
        /// <summary>
        /// Output model; the constructor fills it with empty lists, and all methods write their
        /// results into it.
        /// </summary>
        public LeafProperties LeafProperties { get; set; }
        /// <summary>
        /// The leaf being shown or edited; most methods read it rather than a parameter.
        /// </summary>
        public ILeafObject LeafObject { get; set; }
        /// <summary>
        /// Source of the Dms and Volume names for the DmsVolume property, so GetFileAttributes logs
        /// on to the volume named here and not necessarily to the one on LeafObject.
        /// </summary>
        public IDmsDocument FileObject { get; set; }
        /// <summary>
        /// Reads the configured label once and caches it. LoadDmsData and GetFileAttributes use it
        /// as the fallback label when the leaf's bind version cannot be found.
        /// </summary>
        public string DefaultVersionLabel
        {
            get
            {
                if (_defaultVersionLabel == null)
                {
                    var configs = GetConfigService.Invoke();
                    IConfig config = configs.GetConfig(DefaultVersionLabelConfig, VersionLabelConfig);
                    _defaultVersionLabel = config.StringValue;
                }

                return _defaultVersionLabel;
            }
        }

        /// <summary>
        /// Re-resolves the volume whenever the cache is empty or names a different volume than
        /// FileObject. When FileObject is null, the driver and volume are requested with null
        /// names.
        /// </summary>
        private DmsVolume DmsVolume
        {
            get
            {
                if (_dmsVolume == null || _dmsVolume.Name != FileObject?.Volume)
                {
                    string driver = ServiceHelper.DmsManager.GetDriverServiceEndpoint(FileObject?.Dms);
                    _dmsVolume = ServiceHelper.DmsManager.GetVolume(driver, FileObject?.Volume);
                }

                return _dmsVolume;
            }
        }
        /// <summary>
        /// Looked up from SelectedSubmission's region configuration. A null list disables the
        /// language selector in GetLeafProperties.
        /// </summary>
        public List<Language> LanguageCodes
        {
            get
            {
                if (_languageCodes == null)
                {
                    _languageCodes = GetEctdFrameworkCommon.Invoke().GetSupportLanguageCode(SelectedSubmission.RegionConfiguration);
                }

                return _languageCodes;
            }
        }

        /// <summary>
        /// Names of the section elements whose leaves may carry a language; GetLeafProperties
        /// compares them with the nearest non-"node-extension" ancestor folder.
        /// </summary>
        public List<string> Sections
        {
            get
            {
                if (_sections == null)
                {
                    _sections = GetEctdFrameworkCommon.Invoke().GetSupportLanguageCodeForSection(SelectedSubmission.RegionConfiguration);
                }

                return _sections;
            }
        }

        /// <summary>
        /// Reads the region's "EAEUProperties" app setting on every access. A missing key gives
        /// false, while text other than a boolean makes bool.Parse throw a FormatException.
        /// </summary>
        public bool EAEUProperties
        {
            get
            {
                var eaeuProperties = SelectedSubmission.RegionConfiguration.AppSettings.Settings["EAEUProperties"]?.Value;
                _eaeuProperties = false;

                if (eaeuProperties != null)
                {
                    var isEAEUEnabled = bool.Parse(eaeuProperties);

                    _eaeuProperties = isEAEUEnabled;
                }

                return _eaeuProperties;
            }
        }

        /// <summary>
        /// Whether bypass Source Location logon.
        /// </summary>
        public bool BypassSourceLocationLogon
        {
            // Reads the application's "BypassSourceLocationLogon" setting on every access. A
            // missing or empty value gives false without touching the backing field.
            get
            {
                string appSetting = System.Configuration.ConfigurationManager.AppSettings["BypassSourceLocationLogon"];
                if (string.IsNullOrEmpty(appSetting))
                {
                    return false;
                }

                _bypassSourceLocationLogon = new ConvertHelper().ToBoolean(appSetting);
                return _bypassSourceLocationLogon;
            }
        }

        [Dependency]
        public Func<ICacheFactory> GetCacheFactory { get; set; }
        /// <summary>
        /// Set in GetLeafProperties to the ID of the submission that owns the leaf whose rendition
        /// is shown, which is the target leaf for a reference.
        /// </summary>
        private long SubmissionKey { get; set; }

        /// <summary>
        /// Creates the lists up front so that later code can call Add and AddRange without null
        /// checks. LanguageSelected is not created here, so GetLeafProperties needs the
        /// LeafProperties type to provide it.
        /// </summary>
        public LeafPropertiesLogic()
        {
            LeafProperties = new LeafProperties();
            LeafProperties.LifeCycleOperations = new List<string>();
            LeafProperties.BindVersions = new List<string>();
            LeafProperties.Messages = new List<string>();
            LeafProperties.Renditions = new List<string>();
            LeafProperties.PdfVersions = new List<string>();
            LeafProperties.FileAttributes = new List<FileAttribute>();
        }

        /// <summary>
        /// Unity calls this after property injection; it does nothing, so every dependency is
        /// resolved lazily through the injected factories.
        /// </summary>
        [InjectionMethod]
        public void Initialize()
        {
        }

        /// <summary>
        /// Fills the model in a fixed order: save permission, basic leaf fields, lifecycle and PDF
        /// choices, language and regional fields, leaf type, rendition data, then the DMS-backed
        /// details from LoadLeafProperties. That last step runs after the others because it may
        /// turn off controls they enabled. Nothing is awaited except an already completed task, so
        /// the method runs synchronously. With no LeafObject it returns the empty model.
        /// </summary>
        public async Task<LeafProperties> GetLeafProperties(bool autoRefresh, bool showAll)
        {
            if (LeafObject == null)
            {
                return LeafProperties;
            }
            GetSaveButtonEnable();
            LeafProperties.LeafTitle = LeafObject.Name;
            LeafProperties.XlinkHref = LeafObject.xlinkHref;
            LeafProperties.LeafID = LeafObject.LeafID;
            LeafProperties.CheckSum = LeafObject.Checksum;
            InitLifecycleOperation(LeafObject);
            InitPdfVersion(LeafObject);
            LeafProperties.ModifiedFile = LeafObject.ModifiedFile;
            LeafProperties.LanguageEnable = true;
            // Needs LogicRegionalInstance, which is built from SelectedSubmission, so the
            // submission must be set before this call.
            LeafProperties.LanguageSelected.Code = LogicRegionalInstance.GetLanguageCode(LeafObject);
            LeafProperties.Languages = LanguageCodes;

            if (LanguageCodes == null)
            {
                LeafProperties.LanguageEnable = false;
            }

            // The language stays editable only for leaves inside one of the configured sections;
            // with no configured sections there is no restriction.
            if (Sections != null && Sections.Count > 0)
            {
                var folder = LeafObject.ParentFolder;
                var elementName = folder?.ElementName;

                // Climbs past "node-extension" folders to the first real section. For example, a
                // leaf in node-extension, inside another node-extension, inside section S, is
                // checked against S. A leaf with no parent folder ends with a null name.
                while (elementName != null && elementName == "node-extension" && folder != null)
                {
                    folder = folder.ParentFolder;
                    elementName = folder?.ElementName;
                }

                // A null or unlisted element name turns the language off, even when LanguageCodes
                // is available.
                if (!Sections.Any(x => x == elementName))
                {
                    LeafProperties.LanguageEnable = false;
                }
            }

            if (EAEUProperties)
            {
                LeafProperties.EAEUProperties = LogicRegionalInstance.GetEAEUProperties(LeafObject);
            }

            LeafProperties.EAEUEnable = EAEUProperties;
            LeafProperties.LeafType = GetLeafType(LeafObject);

            var leaf = LeafObject;

            // A reference leaf shows the DMS data of the leaf it points to, so the rendition is
            // read from the target.
            if (leaf.LeafType == LeafType.Reference)
            {
                leaf = leaf.ReferenceLeaf;
            }

            var rendition = leaf?.DmsRendition;

            if (rendition != null)
            {
                LeafProperties.FullPath = rendition.FullName;
                LeafProperties.Dms = rendition.Dms;
                LeafProperties.Volume = rendition.Volume;
                LeafProperties.Rendition = rendition.ContentType;
                LeafProperties.ContentType = rendition.ContentType;
                LeafProperties.CurrentVersion = rendition.VersionLabel;
                LeafProperties.ReferencePath = rendition.ReferencePath;
                LeafProperties.InitialId = rendition.InitialID;
                SubmissionKey = leaf.Submission.ID;
                // Exact, case-sensitive comparison; only the status "DRAFT" marks the document as
                // a draft.
                LeafProperties.DraftDocument = (rendition.Status == "DRAFT") ? true : false;
            }

            // May overwrite FullPath, Rendition, BindVersion and CurrentVersion, which were set
            // just above from the rendition.
            LoadLeafProperties(LeafObject, autoRefresh, showAll);

            // Makes sure the current rendition appears in the list when the DMS lookup added none,
            // for example after a failed logon.
            if (LeafProperties.Rendition != null && LeafProperties.Renditions.Count == 0)
            {
                LeafProperties.Renditions.Add(LeafProperties.Rendition);
            }

            LeafProperties.ManuallyValidated = false;
            var leafObj = LeafObject as CoreLeafObject;

            // The manual-validation flag is read only for the concrete leaf class and only when
            // the leaf has a property key; otherwise it stays false.
            if (LeafObject?.PropertyKey != null && leafObj != null)
            {
                LeafProperties.ManuallyValidated = leafObj.ManuallyValidated;
            }

            return await Task.FromResult(LeafProperties);
        }


        /// <summary>
        /// Gets whether the user has privilege to save the leaf
        /// </summary>
        private void GetSaveButtonEnable()
        {
            // The result is the module's edit privilege combined with either the Register or the
            // StampAsOfficial privilege. For example, a WORK leaf with TRS_WORK_Leaf_Edit_WORK and
            // StampAsOfficial can be saved, while one with the edit privilege alone cannot.
            var submission = LeafObject.Submission;
            if (submission == null)
            {
                LeafProperties.SaveButtonEnable = false;
                return;
            }
            var privileges = submission.Privileges;
            if (privileges == null)
            {
                LeafProperties.SaveButtonEnable = false;
                return;
            }
            // A module not listed here leaves SaveButtonEnable at its earlier value, which is
            // false on a fresh model.
            switch (LeafObject.Module)
            {
                case Modules.WORK:
                    LeafProperties.SaveButtonEnable = privileges.GetPrivilege(AccessPrivileges.TRS_WORK_Leaf_Edit_WORK);
                    break;

                case Modules.PUBLISHED:
                    LeafProperties.SaveButtonEnable = privileges.GetPrivilege(AccessPrivileges.TRS_WORK_Leaf_Edit_PUBLISHED);
                    break;

                case Modules.RECEIVED:
                    LeafProperties.SaveButtonEnable = privileges.GetPrivilege(AccessPrivileges.TRS_WORK_Leaf_Edit_RECEIVED);
                    break;

                case Modules.SENT:
                    LeafProperties.SaveButtonEnable = privileges.GetPrivilege(AccessPrivileges.TRS_WORK_Leaf_Edit_SENT);
                    break;
                case Modules.REVIEW:
                    LeafProperties.SaveButtonEnable = privileges.GetPrivilege(AccessPrivileges.TRS_WORK_Leaf_Edit_REVIEW);
                    break;
            }
            LeafProperties.SaveButtonEnable = LeafProperties.SaveButtonEnable && (privileges.GetPrivilege(AccessPrivileges.Privilege_Register) || privileges.GetPrivilege(AccessPrivileges.Privilege_StampAsOfficial));
        }
        /// <summary>
        /// Gets the LifeCycle leafs for a leaf
        /// </summary>
        private LeafObjectCollection GetLifeCycleLeaves(ILeafObject leaf)
        {
            // Returns the other leaves of the lifecycle that the given leaf belongs to, found by
            // its LifeCycleOrigin in the lifecycle folder that owns its parent folder. The leaf
            // itself is skipped by ID. A null leaf, a missing parent or an unknown folder gives an
            // empty collection.
            var lifeCycleLeaves = new LeafObjectCollection();
            if (leaf == null || leaf.ParentFolder == null)
            {
                return lifeCycleLeaves;
            }
            ILifeCycleFolder lcFolder = GetLCFolderByFolderID(leaf.ParentFolder.ID);
            if (lcFolder == null)
            {
                return lifeCycleLeaves;
            }
            // Each element of the ArrayList is cast to ILeafObject as the loop reads it; any other
            // element type throws InvalidCastException.
            ArrayList leaves = lcFolder.GetLifeCycleLeafs(leaf.LifeCycleOrigin);
            if (leaves != null)
            {
                foreach (VELTATIA.TRS.Common.Core.Interface.ILeafObject lfObj in leaves)
                {
                    if (leaf.ID == lfObj.ID)
                    {
                        continue;
                    }
                    lifeCycleLeaves.Add(lfObj);
                }
            }
            return lifeCycleLeaves;
        }
        /// <summary>
        /// Gets the node object which has the specified ID
        /// </summary>
        /// <param name="folder">The folder which is used to do searching</param>
        /// <param name="folderid">The ID to search</param>
        /// <returns>The work flow object which has the specified ID</returns>
        private ILifeCycleFolder GetLCFolderByFolderID(ILifeCycleFolder folder, long folderid)
        {
            // Depth-first, pre-order search. A folder matches when one of its FolderVersions has
            // the ID, and the lifecycle folder itself is returned rather than the version. A
            // folder's own versions are checked before any of its subfolders, and null means no
            // match anywhere below.
            foreach (IFolderObject lcFolder in folder.FolderVersions)
            {
                if (folderid == lcFolder.ID)
                {
                    return folder;
                }
            }
            foreach (ILifeCycleFolder childFolder in folder.SubFolders)
            {
                ILifeCycleFolder result = GetLCFolderByFolderID(childFolder, folderid);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
        /// <summary>
        /// Gets the node object which has the specified ID
        /// </summary>
        /// <param name="folderID">The ID to search</param>
        /// <returns>The work flow object which has the specified ID</returns>
        public ILifeCycleFolder GetLCFolderByFolderID(long folderID)
        {
            // Starts the search at RootLifeCycleFolder, which must be set before this call.
            return GetLCFolderByFolderID(RootLifeCycleFolder, folderID);
        }

        /// <summary>
        /// Get the leaf type of the leaf.
        /// </summary>
        /// <param name="leafObject">LeafObject instance</param>
        /// <returns>string</returns>
        private string GetLeafType(ILeafObject leafObject)
        {
            // Maps the native variants to the names of their non-native types. For example,
            // EntryLevelNative is reported as "EntryLevel" and ReferenceNative as "Reference";
            // every other type uses its own name.
            string _leafType = leafObject.LeafType.ToString();
            if (leafObject.LeafType == LeafType.EntryLevelNative)
            {
                _leafType = LeafType.EntryLevel.ToString();
            }

            if (leafObject.LeafType == LeafType.ReferenceNative)
            {
                _leafType = LeafType.Reference.ToString();
            }
            return _leafType;
        }

        /// <summary>
        /// Adds the DMS-backed details and works out which controls are read-only. Native leaves
        /// that have a file, reference-native leaves, leaves without a modified-file path and
        /// deleted leaves stop early. Otherwise the leaf with the file is chosen, the DMS driver is
        /// resolved, and the data comes either from the driver's loaded attributes or from a
        /// metadata lookup through LoadDmsData. When that lookup fails, the compiled output file is
        /// used instead.
        /// </summary>
        private void LoadLeafProperties(ILeafObject leafObject, bool autoRefresh, bool showAll)
        {
            if (leafObject.LeafType == LeafType.Native && leafObject.FileObject != null)
            {
                return;
            }

            if (leafObject.LeafType == LeafType.ReferenceNative)
            {
                return;
            }
            ILeafObject baseLeaf = leafObject;
            // A null path ends loading here, while an empty string does not; only null counts as
            // "no modified file".
            string modifiedFilePath = GetModifiedFilePath(leafObject);
            if (modifiedFilePath == null)
            {
                return;
            }
            LeafProperties.ModifiedFile = modifiedFilePath;
            // Deleted leaves show only the modified-file path, with no DMS details.
            if (leafObject.LeafType == LeafType.Delete || leafObject.Operation == Operation.Delete)
            {
                return;
            }
            // A leaf without its own file uses the leaf it references for all DMS data below.
            if (leafObject.FileObject == null || leafObject.LeafType == LeafType.ReferenceNative)
            {
                baseLeaf = leafObject.ReferenceLeaf;
            }
            if (baseLeaf == null)
            {
                return;
            }
            // Any status other than DEFAULT makes the title and href read-only, although the rest
            // of the details still load.
            if (baseLeaf.LeafNodeStatus != LeafStatus.DEFAULT)
            {
                LeafProperties.XlinkHrefControlReadonly = true;
                LeafProperties.LeafTitleControlReadonly = true;
            }
            // Leaves of a non-primary submission become read-only and also lose the PDF version
            // and language selectors. This overrides what InitPdfVersion and the language setup
            // did earlier, which is why this method runs after them.
            if (leafObject.Submission.IsNonPrimarySubmission())
            {
                LeafProperties.XlinkHrefControlReadonly = true;
                LeafProperties.LeafTitleControlReadonly = true;
                LeafProperties.PdfVersionsEnable = false;
                LeafProperties.LanguageEnable = false;

            }
            // Sets the bind-version and rendition controls from the File bit of the leaf type; the
            // branches below may switch them off again.
            InitBindVersion();
            LeafProperties.IsCompiled = baseLeaf.IsCompiled;
            LeafProperties.BypassSourceLocationLogon = BypassSourceLocationLogon;
            string driver = ServiceHelper.DmsManager.GetDriverServiceEndpoint(baseLeaf.FileObject?.Dms);
            // An empty endpoint means the leaf's DMS cannot be reached. The version and rendition
            // controls are disabled, and a message is shown only when the source location logon is
            // not bypassed.
            if (string.IsNullOrEmpty(driver))
            {
                if (!LeafProperties.BypassSourceLocationLogon)
                {
                    LeafProperties.Messages.Add("Volume '" + baseLeaf.FileObject?.Volume + "' currently not available.");
                }
                LeafProperties.BindVersionControlEnable = false;
                LeafProperties.RenditionsControlEnable = false;
            }
            else
            {
                string contentType = string.Empty;

                if (baseLeaf.FileObject != null)
                {
                    LeafProperties.BindVersion = baseLeaf.BindVersion;
                    LeafProperties.Dms = baseLeaf.FileObject.Dms;

                    // When the driver reports loaded attributes, the path is built by joining
                    // Volume and InitialID, and the version and rendition lists hold only the
                    // leaf's own values with their controls disabled.
                    if (ServiceHelper.DmsManager.LoadAttributes(driver))
                    {
                        LeafProperties.FullPath = baseLeaf.FileObject.Volume + baseLeaf.FileObject.InitialID;
                        LeafProperties.InitialId = baseLeaf.FileObject.InitialID;
                        contentType = baseLeaf.DmsRendition.ContentType;
                        LeafProperties.BindVersionControlEnable = false;
                        LeafProperties.RenditionsControlEnable = false;
                        #region Display file property
                        LeafProperties.BindVersion = baseLeaf.BindVersion;
                        LeafProperties.BindVersions.Add(baseLeaf.BindVersion);
                        LeafProperties.CurrentVersion = LeafProperties.BindVersion;
                        LeafProperties.Renditions.Add(contentType);
                        // The single '|' evaluates both flags, but with plain bools the result
                        // equals '||'.
                        if (autoRefresh | showAll)
                        {
                            // GetFileAttributes has already finished by the time its task is
                            // returned, so .Result does not wait. That call also overwrites
                            // LeafTitle and XlinkHref with the values of the target leaf.
                            LeafProperties.FileAttributes = GetFileAttributes(autoRefresh).Result;
                        }
                        #endregion
                    }
                    else
                    {
                        LeafProperties.FullPath = baseLeaf.FileObject.ReferencePath;
                        LeafProperties.InitialId = baseLeaf.FileObject.InitialID;
                        contentType = baseLeaf.DmsRendition.ContentType;
                        LeafProperties.Rendition = contentType;
                        if (autoRefresh | showAll)
                        {
                            // LoadDmsData returns null on every failure and also, on purpose, for
                            // a compiled leaf when the logon is bypassed. In that second case the
                            // attributes are taken from the compiled output file.
                            DmsFile dmsFile = LoadDmsData();
                            if (dmsFile != null)
                            {
                                LeafProperties.FileAttributes = UpdateFileAttributes(dmsFile, true);
                            }
                            else if (baseLeaf.IsCompiled && BypassSourceLocationLogon)
                            {
                                //If cache file missing, retrieve it for output.
                                DmsFile outDmsFile = GetDmsFileFromOutput(baseLeaf);
                                if (outDmsFile != null)
                                {
                                    LeafProperties.FileAttributes = UpdateFileAttributes(outDmsFile, true);
                                }
                            }
                        }
                        else
                        {
                            // Without a refresh, an already filled version list is only checked
                            // for newer versions; on a fresh model the list is still empty here,
                            // so LoadDmsData runs.
                            if (LeafProperties.BindVersions.Count > 0)
                            {
                                CheckVersionUpdate(LeafProperties.BindVersions, LeafObject);
                            }
                            else
                            {
                                LoadDmsData();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the DMS record of a leaf's compiled output. It takes the compiled path from the
        /// document viewer, drops any "#..." suffix, resolves the volume from the submission's
        /// Destination, logs on to the file's directory, and looks the file up by its path relative
        /// to that volume. Every failure is logged and gives null.
        /// </summary>
        private DmsFile GetDmsFileFromOutput(ILeafObject leaf)
        {
            DmsFile dmsFile = null;

            if (leaf == null)
            {
                return dmsFile;
            }

            try
            {
                string compiledPath = GetDocViewDocument.Value.GetCompiledPath(leaf);

                // Cuts the path at the last '#'. For example, "out\doc.pdf#x" becomes
                // "out\doc.pdf". A '#' at position 0 is left in place. A null path throws here and
                // ends in the outer catch.
                int pos = compiledPath.LastIndexOf("#");

                if (pos > 0)
                {
                    compiledPath = compiledPath.Substring(0, pos);
                }

                if (!string.IsNullOrEmpty(compiledPath))
                {
                    DmsVolume dmsVolume = null;
                    var dmsManager = ServiceHelper.DmsManager;

                    try
                    {
                        // A NotSupportedException is logged and leaves the volume null, which
                        // skips the lookup and returns null.
                        dmsVolume = dmsManager.GetDmsVolumeFromFullPath(leaf.Submission.Destination);
                    }
                    catch (System.NotSupportedException notSupportedException)
                    {
                        Log.Error(notSupportedException);
                    }

                    if (dmsVolume != null)
                    {
                        try
                        {
                            var isLoggedOn = dmsManager.LoginProcedure(dmsVolume, System.IO.Path.GetDirectoryName(compiledPath));

                            if (isLoggedOn)
                            {
                                // Perform database call
                                using (LogTimerFactory.DMSTimer(Log, "VolumeGetDmsFileFromPath"))
                                {
                                    using (IDmsMetaRepository dmsMetaRepository = ServiceHelper.GetDmsMetaRepository())
                                    {
                                        string dmsVolumeName = dmsVolume.Name;
                                        // Both paths are normalised to the platform separator
                                        // before the volume name is searched for. For example,
                                        // volume "D:/Out" and path "D:\Out\seq\doc.pdf" give the
                                        // initial ID "\seq\doc.pdf", which is everything after the
                                        // volume name.
                                        string fullPath = dmsVolumeName.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
                                        int pos2 = compiledPath.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar).IndexOf(fullPath);
                                        string initialId = compiledPath.Substring(pos2 + dmsVolumeName.Length);

                                        // Extension without the dot, for example "pdf" from
                                        // "\seq\doc.pdf"; the first content type mapped to it is
                                        // used for the lookup.
                                        string fileExt = System.IO.Path.GetExtension(initialId).TrimStart('.');

                                        string contentType = dmsMetaRepository.VolumeDosExt2ContentType(dmsVolume, fileExt)[0];

                                        dmsFile = dmsMetaRepository.VolumeGetDmsFileFromPath(dmsVolume, initialId, contentType);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (Log.IsErrorEnabled)
                            {
                                Log.Error(ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return dmsFile;
        }

        /// <summary>
        /// Asks the leaf for its modified file within its own lifecycle folder. When that is blank
        /// and the leaf has a lifecycle operation, it finds the modified leaf and asks again within
        /// that leaf's lifecycle folder. The modified leaf is found by parsing ModifiedFileID into
        /// a folder and leaf ID, or by LifeCycleOrigin when parsing fails. It returns null for a
        /// leaf without a parent folder.
        /// </summary>
        private string GetModifiedFilePath(ILeafObject leafObj)
        {
            if (leafObj?.ParentFolder == null)
            {
                return null;
            }
            ILifeCycleFolder lcFolder = GetLCFolderByFolderID(leafObj.ParentFolder.ID);
            ILeafObject baseLeaf = leafObj;
            string modifiedFile = baseLeaf.GetModifiedFile(lcFolder);
            if (StringHelper.IsNullOrEmpty(modifiedFile, true) && leafObj.Operation != Operation.None)
            {
                long folderid;
                long leafId;
                ILeafObject modifiedLeaf = leafObj.GetLeafObject(leafObj.Parse(leafObj.ModifiedFileID, out folderid, out leafId) ? leafId : leafObj.LifeCycleOrigin);
                if (modifiedLeaf != null)
                {
                    ILifeCycleFolder modifiedLCFolder = GetLCFolderByFolderID(modifiedLeaf.ParentFolder.ID);
                    modifiedFile = baseLeaf.GetModifiedFile(modifiedLCFolder);
                }
            }
            return modifiedFile;
        }

        private void InitBindVersion()
        {
            // LeafType is tested as a bit flag, so any type that contains every bit of File
            // enables the bind-version and rendition controls.
            if ((LeafObject.LeafType & LeafType.File) != LeafType.File)
            {
                LeafProperties.BindVersionControlEnable = false;
                LeafProperties.RenditionsControlEnable = false;
            }
            else
            {
                LeafProperties.BindVersionControlEnable = true;
                LeafProperties.RenditionsControlEnable = true;
            }
            LeafProperties.BindVersion = LeafObject.BindVersion;
        }

        /// <summary>
        /// Loads the DMS file behind the leaf, or behind its target for a reference. It tries the
        /// leaf's bind version label first and falls back to the default label when that file is
        /// missing or lacks the leaf's content type. It then rebuilds BindVersions and Renditions,
        /// sets the version, rendition and Global ID fields, and raises the new-version, PDF and
        /// path-change hints. A failed volume lookup, logon or file lookup adds a message and
        /// returns null; exceptions from the repository lookup are rethrown.
        /// </summary>
        private DmsFile LoadDmsData()
        {
            //Handle cache file missing by getting leaf absolute path from docuemt_leaf table.
            //leafCheckInformation must be set here accurately, before LeafProperties update.
            if (LeafProperties.IsCompiled && LeafProperties.BypassSourceLocationLogon)
            {
                // For a compiled leaf with bypassed logon, the lists are cut to the current values
                // and null is returned, which sends callers to the compiled output file.
                LeafProperties.BindVersions = new List<string>() { LeafProperties.BindVersion };
                LeafProperties.Renditions = new List<string>() { LeafProperties.Rendition };
                return null;
            }

            // Disabled by default
            var isCheckDmsFilePathChangesEnabled = false;

            // Convert.ToBoolean throws FormatException when the setting holds anything other than
            // "true" or "false"; a missing setting keeps the check off.
            if (System.Configuration.ConfigurationManager.AppSettings["EnableCheckDMSFilePathChanges"] != null &&
                    System.Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["EnableCheckDMSFilePathChanges"]))
            {
                isCheckDmsFilePathChangesEnabled = true;
            }

            DmsFile dmsFile = null;

            var leaf = this.LeafObject;

            if (this.LeafObject == null)
            {
                return dmsFile;
            }

            if (this.LeafObject.LeafType == LeafType.Reference)
            {
                leaf = this.LeafObject.ReferenceLeaf;
            }

            if (leaf.Operation == Operation.Delete || leaf.FileObject == null)
            {
                return dmsFile;
            }
            // Both lists are cleared before any DMS work, so if the method stops below because of
            // a volume or logon failure, they are left empty.
            LeafProperties.BindVersions = new List<string>();
            LeafProperties.Renditions = new List<string>();
            var file = leaf.FileObject;
            string sourceContentType = leaf.DmsRendition.ContentType;
            string initialID = file.InitialID;
            string version;

            using (LogTimerFactory.DMSTimer(Log, "UpdateUiForPdfObject"))
            {
                //if it is the same volume, no need to log out again.
                if (_dmsVolume == null || _dmsVolume.Name != leaf.FileObject.Volume)
                {
                    // Failures while resolving the endpoint or volume become a user message,
                    // unless logon is bypassed, and end the method with null instead of an
                    // exception.
                    try
                    {
                        string driver = ServiceHelper.DmsManager.GetDriverServiceEndpoint(leaf.FileObject.Dms);
                        _dmsVolume = ServiceHelper.DmsManager.GetVolume(driver, leaf.FileObject.Volume);
                    }
                    catch (Exception ex)
                    {
                        if (!LeafProperties.BypassSourceLocationLogon)
                        {
                            this.LeafProperties.Messages.Add(ex.Message);
                        }

                        return dmsFile;
                    }
                }
            }

            // Logs on to the volume as a whole (null directory). A failed logon adds a localized
            // message, unless bypassed, and returns null.
            if (!ServiceHelper.DmsManager.LoginProcedure(_dmsVolume, null))
            {
                if (!LeafProperties.BypassSourceLocationLogon)
                {
                    this.LeafProperties.Messages.Add(EctdLocalizer["LeafPropertyPad.PdfRendition.LogOnFailure"].Value);
                }

                return dmsFile;
            }

            try
            {
                using (IDmsMetaRepository dmsMetaRepository = ServiceHelper.GetDmsMetaRepository())
                {
                    dmsFile = dmsMetaRepository.VolumeGetDmsObjectFromLabel(_dmsVolume, initialID, leaf.BindVersion) as DmsFile;
                    bool hasRendition = false;
                    if (dmsFile != null)
                    {
                        hasRendition = HasRendition(dmsFile, sourceContentType);
                    }
                    // Second attempt with the default label. For example, when the bound version
                    // "1.2" no longer exists or has no file of the leaf's content type, the file
                    // under the configured default label is used.
                    if (dmsFile == null || !hasRendition)
                    {
                        string defaultVersionLabel = DefaultVersionLabel;
                        // For this DMS name, a configured default label of "LATEST" is looked up
                        // as "CURRENT".
                        if (this.LeafProperties.Dms == "SharePoint" && defaultVersionLabel == "LATEST")
                        {
                            defaultVersionLabel = "CURRENT";
                        }
                        dmsFile = dmsMetaRepository.VolumeGetDmsObjectFromLabel(_dmsVolume, initialID, defaultVersionLabel) as DmsFile;
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("UpdateUiForPdfObject threw exception: ", ex);
                }

                throw;
            }
            if (dmsFile == null)
            {
                this.LeafProperties.Messages.Add(EctdLocalizer["LeafPropertyPad.PdfRendition.CannotGetFile"].Value);
                return dmsFile;
            }
            //set current version
            version = dmsFile.VersionLabel;
            // Fills BindVersions with the sorted version labels, fills Renditions with the file's
            // content types, and sets the PDF availability flag that RefreshPdfRenditionDisplay
            // reads below.
            LoadVersionsContentTypes(dmsFile);

            // Set 'NEW' notfication indicator
            if (GetPreferenceSettings.Invoke().EctdShowNewVersionIndicator && LeafProperties.BindVersions.Count > 0 && leaf.FileObject.Name != _dmsVolume.DmsRepositoryName)
            {
                string latestVersion = LeafProperties.BindVersions[LeafProperties.BindVersions.Count - 1].ToString();
                if (!StringHelper.Equals(latestVersion, leaf.LatestVersion, false, false, false))
                {
                    leaf.LatestVersion = latestVersion;
                }
            }

            RefreshPdfRenditionDisplay();
            // add "CURRENT" bind version to collection
            LeafProperties.BindVersions.Add("CURRENT");
            LeafProperties.BindVersions = LeafProperties.BindVersions.Distinct().ToList();
            LeafProperties.BindVersion = leaf.BindVersion;
            LeafProperties.CurrentVersion = version;
            LeafProperties.Rendition = sourceContentType;
            LeafProperties.GlobalID = GetAttributeValue(dmsFile, "Global ID");

            // Compares the bound version with the labels just loaded and sets the out-of-date or
            // not-available warning.
            CheckVersionUpdate(LeafProperties.BindVersions, leaf);

            // A path difference produces a prompt only when "EnableCheckDMSFilePathChanges" is
            // enabled; otherwise it is ignored.
            if (dmsFile.FullPath != LeafProperties.FullPath)
            {
                if (isCheckDmsFilePathChangesEnabled)
                {
                    string msgPath = $"The File Path of the leaf '{leaf.Name}' is not the same. Would you like to update it?";
                    LeafProperties.Messages.Add(msgPath);
                }
            }

            return dmsFile;
        }

        /// <summary>
        /// Returns the first value of the first attribute whose name matches exactly. It returns an
        /// empty string when the file has no attributes or no match, and null when that first value
        /// is not a string. A matching attribute must have at least one value.
        /// </summary>
        private string GetAttributeValue(DmsFile dmsFile, string attrName)
        {
            var result = string.Empty;

            if (dmsFile.Attributes == null || dmsFile.Attributes.Count == 0)
            {
                return result;
            }

            var dmsAttr = dmsFile.Attributes?.FirstOrDefault(att => att.Name == attrName);

            if (dmsAttr != null)
            {
                result = dmsAttr.Values[0] as string;
            }

            return result;
        }

        /// <summary>
        /// Shows the "PDF rendition available" hint when the DMS file has a PDF content type but
        /// the leaf is bound to another one. For example, a leaf bound to a word-processing type
        /// while a PDF exists gets the hint; a leaf bound to "application/pdf" does not. The
        /// HasPdfRendition flags change only when the matching preference is on, and for a
        /// reference the flag is written to the target leaf.
        /// </summary>
        private void RefreshPdfRenditionDisplay()
        {
            var leaf = this.LeafObject;

            if (leaf.LeafType == LeafType.Reference)
            {
                leaf = leaf.ReferenceLeaf;
            }

            if (leaf.Operation != VELTATIA.TRS.Common.Data.Interface.Enums.Operation.Delete && leaf.FileObject != null)
            {
                var currentFile = leaf.DmsRendition.ContentType;

                if (_ispdfRenditionAvailable && (currentFile.ToLower().IndexOf("pdf") == -1))
                {
                    this.LeafProperties.PdfWarningImage = "Pdf";
                    this.LeafProperties.PdfWarningMessage = (string)GetLocalizer.Invoke()["LeafPropertyPad.PdfRendition.Available"];

                    if (GetPreferenceSettings.Invoke().EctdShowPdfRenditionIndicator)
                    {
                        leaf.HasPdfRendition = true;
                        this.LeafProperties.HasPdfRendition = true;
                    }
                }
                else
                {
                    this.LeafProperties.PdfWarningImage = "";

                    if (GetPreferenceSettings.Invoke().EctdShowPdfRenditionIndicator)
                    {
                        leaf.HasPdfRendition = false;
                        this.LeafProperties.HasPdfRendition = false;
                    }
                }
            }
        }

        /// <summary>
        /// Works out a warning code from the bind version and the loaded labels: 0 means up to
        /// date, 1 means a newer label exists, and -1 means the bound label is missing or badly
        /// formed. For example, bind "1.1" with labels 1.0, 1.1 and 1.2 gives 1, while bind "2.0"
        /// with the same labels gives -1, because a missing label overrides a newer one. A bind
        /// version of "CURRENT" never gets a warning.
        /// </summary>
        private void CheckVersionUpdate(List<string> dmsVersions, ILeafObject leafObj)
        {
            string bindVersion = leafObj.BindVersion;
            var versionHelper = new VersionNumberHelper();

            if (bindVersion == "CURRENT")
            {
                return;
            }

            if (!versionHelper.IsVersionNumberFormat(bindVersion))
            {
                LeafProperties.Messages.Add("Invalid format of bind version!");
                LeafProperties.IsInvalidFormatRendition = true;
                // A malformed bind version is flagged on the model and marked as not available.
                this.MarkVersionOutDate(-1);
                return;
            }

            short shouldApply = 0;
            bool isValidBindVersion = false;
            string latestVersion = bindVersion;
            // increment 'Number' -- 10, 11, 12...19, 20 ...etc
            // increment 'record number'  -- 1.1, 1.1.1, 1.1.2, ... , 1.1.9, ... etc

            foreach (var version in dmsVersions)
            {
                if (versionHelper.IsVersionNumberFormat(version))
                {
                    // latestVersion starts at the bind version and only moves up, so a newer label
                    // is reported only when it is greater than the bound one.
                    if (versionHelper.Compare(latestVersion, version) < 0)
                    {
                        latestVersion = version;
                        shouldApply = 1;
                    }
                    if (!isValidBindVersion && versionHelper.Compare(bindVersion, version) == 0)
                    {
                        isValidBindVersion = true;
                    }
                }
            }
            if (!isValidBindVersion)
            {
                shouldApply = -1;
            }

            MarkVersionOutDate(shouldApply);
        }

        /// <summary>
        /// Codes 1 and -1 set the warning icon and text; 0 changes nothing and does not clear a
        /// warning set earlier.
        /// </summary>
        private void MarkVersionOutDate(short shouldApply)
        {
            if (shouldApply == 1)
            {
                this.LeafProperties.RenditionWarningImage = "ServerOut";
                this.LeafProperties.RenditionWarningMessage = "New version of the file is available.";
                return;
            }
            if (shouldApply == -1)
            {
                this.LeafProperties.RenditionWarningImage = "ServerForbidden";
                this.LeafProperties.RenditionWarningMessage = "This version of file is not available.";
                return;
            }
        }
        /// <summary>
        /// Returns true when one of the file's content types maps to the same DOS extension as the
        /// requested content type; pairs where both extensions are blank are skipped. A file with
        /// no content types gives false. The mapping uses _dmsVolume, so the volume must already be
        /// resolved. Exceptions are logged and rethrown.
        /// </summary>
        private bool HasRendition(DmsFile dmsFile, string sourceContentType)
        {
            try
            {
                using (LogTimerFactory.DMSTimer(Log, "hasRendition"))
                {
                    using (IDmsMetaRepository dmsMetaRepository = ServiceHelper.GetDmsMetaRepository())
                    {
                        foreach (var type in dmsFile.ContentTypes)
                        {
                            var dosExt = dmsMetaRepository.VolumeContentType2DosExt(_dmsVolume, type);
                            var sourceDosExt = dmsMetaRepository.VolumeContentType2DosExt(_dmsVolume, sourceContentType);
                            if (!(StringHelper.IsNullOrEmpty(dosExt, true) && StringHelper.IsNullOrEmpty(sourceDosExt, true)))
                            {
                                if (StringHelper.Equals(dosExt, sourceDosExt, true, true, true))
                                {
                                    return true;
                                }
                            }
                        }
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("hasRendition threw exception: ", ex);
                }

                throw;
            }
        }

        /// <summary>
        /// Renditions is replaced here, but BindVersions is only appended to, so callers clear it
        /// first, as LoadDmsData does. For a compound file without a version list, the versions are
        /// read from the repository and only compound entries are kept. A non-compound file must
        /// have a non-null Versions list.
        /// </summary>
        private void LoadVersionsContentTypes(DmsFile dmsFile)
        {
            LeafProperties.Renditions = new List<string>();
            using (IDmsMetaRepository dmsMetaRepository = this.GetDmsMetaRepository.Invoke())
            {
                List<string> versionLabels = new List<string>();
                var dmsFileVersions = dmsFile.Versions;
                if (dmsFileVersions == null && dmsFile is DmsCompound)
                {
                    IList<string> labels = new List<string>();
                    foreach (var file in dmsMetaRepository.FileGetAllFilesVersion(dmsFile))
                    {
                        if (file is DmsCompound)
                        {
                            labels.Add(file.VersionLabel);
                        }
                    }
                    dmsFileVersions = labels as List<string>;
                }
                foreach (var v in dmsFileVersions)
                {
                    versionLabels.Add(v.ToString());
                }

                // The sort uses the default string order, so the labels are ordered as text rather
                // than as numbers. For example, "10.0" comes before "9.0", which makes "9.0" the
                // last entry that LoadDmsData treats as newest.
                versionLabels.Sort();
                LeafProperties.BindVersions.AddRange(versionLabels.ToArray());
            }
            foreach (var contentType in dmsFile.ContentTypes)
            {
                LeafProperties.Renditions.Add(contentType);
                // Case-insensitive substring test; any content type containing "pdf" marks a PDF
                // rendition as available.
                if (contentType.ToLower().IndexOf("pdf") != -1)
                {
                    LeafProperties.IspdfRenditionAvailable = true;
                    _ispdfRenditionAvailable = true;
                }
            }
        }

        /// <summary>
        /// Builds the PDF version list as "Default" followed by the supported versions, and selects
        /// the leaf's compiled version. Versions are offered only when the leaf allows PDF version
        /// changes and its rendition is a PDF. For example, with supported versions 1.4 and 1.7 and
        /// a compiled version of 1.7, index 1 plus one selects entry 2, which is "1.7". An unknown
        /// or null compiled version selects "Default".
        /// </summary>
        private void InitPdfVersion(ILeafObject leaf)
        {
            LeafProperties.PdfVersionsEnable = false;

            var leafObject = leaf;
            if (leaf.LeafType == LeafType.Reference)
            {
                leafObject = leaf.ReferenceLeaf;
            }

            // Without a content type, the list stays empty, no selection is made and the control
            // stays disabled.
            if (string.IsNullOrEmpty(leafObject?.DmsRendition?.ContentType))
            {
                return;
            }

            string resFormat = (leafObject.DmsRendition.ContentType).ToLower();

            bool allowPdfVersioning = leafObject.AllowPDFVersionChange && !(resFormat.IndexOf("pdf") < 0);
            string compiledPdfVersion = leafObject.CompiledPdfVersion;
            // A reference leaf gets the target's list, but its selector stays disabled.
            LeafProperties.PdfVersionsEnable = allowPdfVersioning && !(leaf.LeafType == LeafType.Reference);
            LeafProperties.PdfVersions.Add("Default");
            List<string> listVersions = CreatePdfVersionManager.Invoke().CreatePdfVersionManager().SupportedVersions;
            int currPdfVersion = 0;
            if (allowPdfVersioning && listVersions.Count > 0)
            {
                LeafProperties.PdfVersions.AddRange(listVersions);
                int index = listVersions.IndexOf(compiledPdfVersion);

                if (index >= 0)
                {
                    currPdfVersion = index + 1;
                }
            }

            LeafProperties.PdfVersionsSelected = LeafProperties.PdfVersions[currPdfVersion];
        }

        /// <summary>
        /// Sets up the life cycle operation.
        /// </summary>
        private void InitLifecycleOperation(ILeafObject leaf)
        {
            LeafProperties.LifeCycleOperation = leaf.Operation.ToString();
            if (leaf.Operation == Operation.None ||
                leaf.Operation == Operation.Delete ||
                leaf.Operation == Operation.Reference ||
                leaf.LeafNodeStatus != LeafStatus.DEFAULT ||
                leaf.Submission.ID != SelectedSubmissionId)
            {
                LeafProperties.LifeCycleOperationsControlEnable = false;
                LeafProperties.LifeCycleOperations.Add(leaf.Operation.ToString());
            }
            else if (leaf.LeafType == LeafType.File ||
                     leaf.LeafType == LeafType.EntryLevelNative ||
                     leaf.LeafType == LeafType.New)
            {
                LeafProperties.LifeCycleOperations.AddRange(GetLifeCycleRange(leaf));
                LeafProperties.LifeCycleOperationsControlEnable = true;
            }
            else
            {
                LeafProperties.LifeCycleOperationsControlEnable = false;
            }
            // Covers the last branch, which adds nothing, so the list always holds at least the
            // current operation.
            if (LeafProperties.LifeCycleOperations?.Count == 0)
            {
                LeafProperties.LifeCycleOperations.Add(leaf.Operation.ToString());
            }
        }

        /// <summary>
        /// Always offers None. Replace and New are added when the leaf has a modified leaf or a
        /// modified file. When the modified leaf's lifecycle has more than one other leaf, this
        /// leaf is removed from that set, and Replace or New is dropped when the sibling rules
        /// forbid it, unless the leaf already uses that operation. For example, a leaf with a
        /// modified file but no modified leaf gets None, Replace and New.
        /// </summary>
        private List<string> GetLifeCycleRange(ILeafObject leaf)
        {
            var range = new List<string>();
            range.Add(VELTATIA.TRS.Common.Data.Interface.Enums.Operation.None.ToString());
            if (leaf == null || (leaf.ModifiedLeaf == null && string.IsNullOrEmpty(leaf.ModifiedFile)))
            {
                return range;
            }

            range.Add(VELTATIA.TRS.Common.Data.Interface.Enums.Operation.Replace.ToString());
            range.Add(VELTATIA.TRS.Common.Data.Interface.Enums.Operation.New.ToString());
            LeafObjectCollection lcLeaves = GetLifeCycleLeaves(leaf.ModifiedLeaf);
            // GetLifeCycleLeaves already leaves out the modified leaf itself, so a lifecycle with
            // at most one other leaf keeps all three choices.
            if (lcLeaves == null || lcLeaves.Count <= 1)
            {
                return range;
            }
            lcLeaves.Remove(leaf);
            if (!CanModifiedLeafBeReplaced(leaf, lcLeaves) && leaf.Operation != Operation.Replace)
            {
                range.Remove(VELTATIA.TRS.Common.Data.Interface.Enums.Operation.Replace.ToString());
            }
            if (!CanModifiedLeafBeAppended(leaf, lcLeaves) && leaf.Operation != Operation.New)
            {
                range.Remove(VELTATIA.TRS.Common.Data.Interface.Enums.Operation.New.ToString());
            }

            return range;
        }

        /// <summary>
        /// Replace is allowed only when no other leaf that modifies the same leaf already replaces
        /// it, and no such leaf is at the same or a later position. Position means the submission
        /// sequence number, or the leaf ID when "DisableHigherSequenceLifeCycle" is on. For
        /// example, a sibling in sequence 0004 that modifies the same leaf blocks Replace for a
        /// leaf in sequence 0003.
        /// </summary>
        private bool CanModifiedLeafBeReplaced(ILeafObject leaf, LeafObjectCollection lcLeaves)
        {
            if (leaf == null || lcLeaves == null)
            {
                return false;
            }

            ILeafObject modifiedLeaf = leaf.ModifiedLeaf;
            if (modifiedLeaf == null)
            {
                return false;
            }

            foreach (ILeafObject lcLeaf in lcLeaves)
            {
                if (lcLeaf.ModifiedLeaf != null && lcLeaf.ModifiedLeaf.ID == modifiedLeaf.ID)
                {
                    if (lcLeaf.ID != leaf.ID && lcLeaf.Operation == Operation.Replace)
                    {
                        return false;
                    }

                    // The setting is read again for each matching sibling.
                    if (new ConvertHelper().ToBoolean(System.Configuration.ConfigurationManager.AppSettings["DisableHigherSequenceLifeCycle"]))
                    {
                        if (lcLeaf.ID > leaf.ID)
                        {
                            return false;
                        }
                    }
                    else if (lcLeaf.Submission.SequenceNumber >= leaf.Submission.SequenceNumber)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Only siblings that replace the same modified leaf count. New is allowed only when every
        /// such sibling comes strictly later, by sequence number or, with
        /// "DisableHigherSequenceLifeCycle" on, by leaf ID. A replacing sibling at the same or an
        /// earlier position blocks it.
        /// </summary>
        private bool CanModifiedLeafBeAppended(ILeafObject leaf, LeafObjectCollection lcLeaves)
        {
            if (leaf == null || lcLeaves == null)
            {
                return false;
            }

            ILeafObject modifiedLeaf = leaf.ModifiedLeaf;
            if (modifiedLeaf == null)
            {
                return false;
            }

            foreach (ILeafObject lcLeaf in lcLeaves)
            {
                if (lcLeaf.ModifiedLeaf != null && lcLeaf.ModifiedLeaf.ID == modifiedLeaf.ID && lcLeaf.Operation == Operation.Replace)
                {
                    if (new ConvertHelper().ToBoolean(System.Configuration.ConfigurationManager.AppSettings["DisableHigherSequenceLifeCycle"]))
                    {
                        if (lcLeaf.ID < leaf.ID)
                        {
                            return false;
                        }
                    }
                    else if (lcLeaf.Submission.SequenceNumber <= leaf.Submission.SequenceNumber)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the displayable DMS attributes of the leaf, or of its reference target. It
        /// returns an empty list for no leaf, Delete leaves, leaves without a file and native
        /// leaves. Compiled leaves with bypassed logon read the compiled output; all others log on,
        /// load the file by bind version or default label, and map its attributes. On the way it
        /// overwrites LeafTitle and XlinkHref with the target leaf's values.
        /// </summary>
        public async Task<List<FileAttribute>> GetFileAttributes(bool autoRefresh)
        {
            var fileAttributes = new List<FileAttribute>();

            var leaf = this.LeafObject;

            if (leaf == null)
            {
                return fileAttributes;
            }

            if (leaf.LeafType == LeafType.Delete)
            {
                return fileAttributes;
            }

            // Any leaf with a ReferenceLeaf is redirected here, whatever its LeafType, so the type
            // checks below apply to the target.
            if (leaf.ReferenceLeaf != null)
            {
                leaf = leaf.ReferenceLeaf;
            }

            if (leaf?.FileObject == null)
            {
                return fileAttributes;
            }

            if (leaf.LeafType == LeafType.Native && leaf.FileObject != null)
            {
                return fileAttributes;
            }

            this.LeafProperties.LeafTitle = leaf.Name;
            this.LeafProperties.XlinkHref = leaf.HRef;

            if (leaf.IsCompiled && BypassSourceLocationLogon)
            {
                DmsFile dmsFile = GetDmsFileFromOutput(leaf);

                if (dmsFile != null)
                {
                    fileAttributes = UpdateFileAttributes(dmsFile, true);
                }
            }
            else
            {
                try
                {
                    // DmsVolume is resolved from the FileObject property, so callers must set it
                    // to the file being shown. A failed logon returns an empty list without a
                    // message.
                    var isLoggedOn = ServiceHelper.DmsManager.LoginProcedure(DmsVolume, null);

                    if (!isLoggedOn)
                    {
                        return fileAttributes;
                    }

                    using (LogTimerFactory.DMSTimer(Log, "toolbar_ButtonClick"))
                    {
                        using (IDmsMetaRepository dmsMetaRepository = ServiceHelper.GetDmsMetaRepository())
                        {
                            var dmsObj = dmsMetaRepository.VolumeGetDmsObjectFromLabel(DmsVolume, leaf.FileObject.InitialID, leaf.BindVersion);

                            if (dmsObj == null)
                            {
                                dmsObj = dmsMetaRepository.VolumeGetDmsObjectFromLabel(DmsVolume, leaf.FileObject.InitialID, DefaultVersionLabel);
                            }

                            if (autoRefresh && leaf.FileObject.Name != DmsVolume.DmsRepositoryName && dmsObj != null)
                            {
                                var file = dmsObj as DmsFile;
                                // GetBindVersion reruns LoadDmsData, which replaces BindVersions
                                // and Renditions; CurrentVersion is then set from the object found
                                // here, and the warning is checked against the new list.
                                GetBindVersion();
                                LeafProperties.CurrentVersion = file.VersionLabel;
                                CheckVersionUpdate(LeafProperties.BindVersions, leaf);
                            }

                            fileAttributes = UpdateFileAttributes(dmsObj, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error("toolbar_ButtonClick threw exception: ", ex);
                    }

                    throw;
                }
            }

            return await Task.FromResult(fileAttributes);
        }

        /// <summary>
        /// Reloads the versions and renditions of the current leaf through LoadDmsData and ignores
        /// the returned file.
        /// </summary>
        private void GetBindVersion()
        {
            LoadDmsData();
        }

        /// <summary>
        /// Uses the file's own attribute list when it is loaded and non-empty; otherwise it asks
        /// the repository. With autoRefresh, every DMS attribute is listed, under its mapped label
        /// when a visible mapping matches the product, attribute name and volume, or under its raw
        /// name otherwise. Without it, only the visible mappings of the user's product are listed,
        /// and a mapping with no matching DMS attribute adds an entry with an empty name and no
        /// value. Any exception adds a single "Failed to retrieve some attributes." entry after
        /// those already collected.
        /// </summary>
        public List<FileAttribute> UpdateFileAttributes(DmsObject dmsObj, bool autoRefresh)
        {
            var fileAttributes = new List<FileAttribute>();

            try
            {
                IList<DmsAttributeInfo> dmsAttrInfo = null;

                if (dmsObj is DmsFile && ((DmsFile)dmsObj).Attributes != null && ((DmsFile)dmsObj).Attributes.Count > 0)
                {
                    dmsAttrInfo = ((DmsFile)dmsObj).Attributes;
                }
                else
                {
                    using (LogTimerFactory.DMSTimer(Log, "LoadAttributesForFileSystem"))
                    {
                        using (IDmsMetaRepository dmsMetaRepository = ServiceHelper.GetDmsMetaRepository())
                        {
                            dmsAttrInfo = dmsMetaRepository.ObjectGetAttributes(dmsObj).OfType<DmsAttributeInfo>().ToList();
                        }
                    }
                }

                IEnumerable attribuateMappingEuumerable = CreateAttributeMapping.Invoke().GetAttributeMappingList();

                if (autoRefresh)
                {
                    if (dmsObj != null)
                    {
                        foreach (var item in dmsAttrInfo)
                        {
                            // The first value is used when it is non-null; otherwise the whole
                            // value list is formatted.
                            var value = item?.Values?.FirstOrDefault();
                            var isAdded = false;

                            foreach (IAttributeMapping aMap in attribuateMappingEuumerable)
                            {
                                // A mapping applies only when product key, DMS attribute name,
                                // ShowLabel of 1 and volume name all match; the first match wins
                                // and ends the search.
                                if (aMap.DataModel.ProductKey == ServiceHelper.LoginService.User.ProductId && aMap.DataModel.DmsAttr == item.Name && aMap.DataModel.ShowLabel == 1 &&
                                    aMap.DataModel.Volume == dmsObj.Volume.Name)
                                {
                                    FileAttribute attr = new FileAttribute();
                                    attr.Name = aMap.DataModel.Label;

                                    object attribute;

                                    if (value == null)
                                    {
                                        attribute = GetMappedValue(item.Values);
                                    }
                                    else
                                    {
                                        attribute = GetMappedValue(value);
                                    }

                                    attr.Value = attribute.ToString();

                                    fileAttributes.Add(attr);

                                    isAdded = true;

                                    break;
                                }
                            }

                            if (!isAdded)
                            {
                                FileAttribute attr = new FileAttribute();

                                attr.Name = item.Name;

                                object attribute;

                                // Unmapped attributes with more than one value are shown joined,
                                // while mapped attributes show only their first non-null value.
                                if (value == null || item.Values.Count > 1)
                                {
                                    attribute = GetMappedValue(item.Values);
                                }
                                else
                                {
                                    attribute = GetMappedValue(value);
                                }

                                attr.Value = attribute.ToString();

                                fileAttributes.Add(attr);
                            }
                        }
                    }
                }
                else
                {
                    foreach (IAttributeMapping aMap in attribuateMappingEuumerable)
                    {
                        if (aMap.DataModel.ShowLabel == 1)
                        {
                            FileAttribute attr = new FileAttribute();
                            attr.Name = aMap.DataModel.Label;

                            // Mappings that belong to another product are skipped entirely, even
                            // when ShowLabel is 1.
                            if (aMap.DataModel.ProductKey == ServiceHelper.LoginService.User.ProductId)
                            {
                                // Existing Leaf Properties attributes whose name matches with attribute name as configured in AttributeMapping.
                                DmsAttributeInfo dmsAttr = dmsAttrInfo?.FirstOrDefault(a => aMap.DataModel.DmsAttr.Equals(a.Name));

                                if (dmsAttr != null)
                                {
                                    attr.Value = GetMappedValue(dmsAttr.Values);
                                }
                                else
                                {
                                    attr.Name = string.Empty;
                                }

                                fileAttributes.Add(attr);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                FileAttribute fileAttribute = new FileAttribute();
                fileAttribute.Name = "Failed to retrieve some attributes.";
                fileAttribute.Value = string.Empty;
                fileAttributes.Add(fileAttribute);
            }
            return fileAttributes;
        }

        /// <summary>
        /// Arrays and List&lt;object&gt; values are joined with DmsAttributeInfoHelper.
        /// DateTime.MinValue and DateTime.MaxValue become an empty string, and everything else uses
        /// ToString. A null argument throws, which the catch in UpdateFileAttributes turns into the
        /// failure entry.
        /// </summary>
        private string GetMappedValue(object obj)
        {
            string value = string.Empty;

            if (obj.GetType().IsArray)
            {
                value = new DmsAttributeInfoHelper().Join(obj as object[]).ToString();
            }
            else if (obj is List<object>)
            {
                value = new DmsAttributeInfoHelper().Join((obj as List<object>).ToArray()).ToString();
            }
            else if (obj is DateTime)
            {
                DateTime dateTime = (DateTime)obj;

                if (dateTime == DateTime.MaxValue || dateTime == DateTime.MinValue)
                {
                    value = "";
                }
                else
                {
                    value = obj.ToString();
                }
            }
            else
            {
                value = obj.ToString();
            }
            return value;
        }

        [Dependency]
        public Func<ITrsApplication> TrsApplication { get; set; }
        /// <summary>
        /// Finds the regional package by SelectedSubmission's region and version and caches its
        /// explorer logic. A missing package is logged and gives null, and the lookup is tried
        /// again on the next read. Once built, the instance is kept even if SelectedSubmission is
        /// later replaced.
        /// </summary>
        private VELTATIA.TRS.eCTD.Region.Core.Base.Logic.ApplicationExplorerLogic LogicRegionalInstance
        {
            get
            {
                if (_logicRegional == null)
                {
                    // TrsApplication.Invoke() should be registered in DI
                    // Uity.BuildUp() can be used for instantiating class from unit test case where DI is not available
                    VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage regionMefPackage = TrsApplication.Invoke().FindRegionMefPackage(SelectedSubmission.Region, SelectedSubmission.Version) as VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;

                    if (regionMefPackage != null)
                    {
                        ClientRegionDtd dtdInfo = regionMefPackage.EctdRegionDtd as ClientRegionDtd;
                        _logicRegional = dtdInfo?.RegionalApplicationExplorerLogic();
                    }
                    else
                    {
                        Log.Error("Target Regional MEF Package not found!");
                    }
                }
                return _logicRegional;
            }
        }
        /// <summary>
        /// Same lazy pattern as the regional logic, keyed by SelectedSubmission's ICH version. A
        /// missing package is logged and gives null, so callers such as GetMaxHrefLength then fail
        /// on the null.
        /// </summary>
        protected VELTATIA.TRS.eCTD.ICH.Base.Logic.ApplicationExplorerLogic LogicIchInstance
        {
            get
            {
                if (_logicIch == null)
                {
                    // Instantiate the ApplicationExplorerLogic instance using the ICH MEF from the MEF Package.
                    // This needs to be resolved after the submission has been resolved, since we only find the version after resolving the submission.

                    // TrsApplication.Invoke() should be registered in DI
                    // Uity.BuildUp() can be used for instantiating class from unit test case where DI is not available
                    VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage ichMefPackage = TrsApplication.Invoke().FindIchMefPackage(SelectedSubmission.IchVersion) as VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
                    if (ichMefPackage != null)
                    {
                        ClientIchDtd dtdInfo = ichMefPackage.EctdIchDtd as ClientIchDtd;
                        _logicIch = dtdInfo?.ICHApplicationExplorerLogic();
                    }
                    else
                    {
                        Log.Error("Target ICH MEF Package not found!");
                    }
                }
                return _logicIch;
            }
        }
        /// <summary>
        /// Return the href length for the specified xml-schema type
        /// </summary>
        public int GetMaxHrefLength(ISubmission submission)
        {
            // Delegates to the ICH framework, using the name of the submission's regional node
            // group template.
            return LogicIchInstance.ICHFrameworkCommon.GetMaxHrefLength(submission.RegionalNodeGroup.Template.Name);
        }

        /// <summary>
        /// Determines whether [is region maximum length guideline] [the specified submission].
        /// </summary>
        public bool IsRegionMaxLengthGuideline(ISubmission submission)
        {
            // Asks the ICH framework whether href length limits apply to the template of the
            // submission's regional node group.
            return LogicIchInstance.ICHFrameworkCommon.IsRegionMaxLengthGuideline(submission.RegionalNodeGroup.Template.Name);
        }

        /// <summary>
        /// Builds nothing lasting: each call looks up the ICH package again and returns null when
        /// the package or its DTD info is missing.
        /// </summary>
        protected FrameworkCommon ICHFrameworkCommonLogic(string ichDtdVersion)
        {
            // TrsApplication.Invoke() should be registered in DI
            // Uity.BuildUp() can be used for instantiating class from unit test case where DI is not available
            VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage ichMefPackage = TrsApplication.Invoke().FindIchMefPackage(ichDtdVersion) as VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
            ClientIchDtd dtdInfo = ichMefPackage?.EctdIchDtd as ClientIchDtd;
            return dtdInfo?.ICHFrameworkCommonLogic;
        }

        /// <summary>
        /// Stops at the first difference, checking title, href, operation, bind version and
        /// rendition in that order. The title compares case-sensitively and the href ignores case;
        /// for example, "A.pdf" and "a.pdf" count as the same href. Null fields in the request mean
        /// "unchanged", except the title, where null differs from any non-null name.
        /// </summary>
        public bool IsChanged(CustomLeafProperties customLeafProperties)
        {
            var isChanged = !string.Equals(this.LeafObject.Name, customLeafProperties.LeafTitle, StringComparison.InvariantCulture);

            if (!isChanged && customLeafProperties.XlinkHref != null)
            {
                isChanged = !string.Equals(this.LeafObject.xlinkHref, customLeafProperties.XlinkHref, StringComparison.InvariantCultureIgnoreCase);
            }

            if (!isChanged && customLeafProperties.Operation != null)
            {
                isChanged = !string.Equals(this.LeafObject.Operation.ToString(), customLeafProperties.Operation);
            }

            if (!isChanged && customLeafProperties.BindVersion != null)
            {
                isChanged = !string.Equals(this.LeafObject.BindVersion, customLeafProperties.BindVersion);
            }

            if (!isChanged && customLeafProperties.Rendition != null)
            {
                isChanged = !string.Equals(this.LeafObject.DmsRendition.ContentType, customLeafProperties.Rendition);
            }

            return isChanged;
        }

        /// <summary>
        /// Checks every rule and collects all messages instead of stopping at the first one;
        /// Success turns false when any rule fails. Errors cover length limits and bind version
        /// format. Confirm messages, for naming, referencing leaves and reused source content, are
        /// raised only until the matching "answered" flag is set. When the bind version or
        /// rendition changes, the DMS is queried to check that the new source exists and has the
        /// rendition.
        /// </summary>
        public ApiResult CheckValid(CustomLeafProperties customLeafProperties)
        {
            ApiResult apiResult = new ApiResult();
            var leaf = this.LeafObject;
            // Despite its name, fileInitialID holds the leaf's bind version, which is compared
            // with the requested one below.
            var fileInitialID = leaf?.BindVersion;

            if (leaf == null)
            {
                apiResult.Messages.Add(new ErrorMessage { MessageSubject = "LeafPropertyPad.NoLeaf", Message = "LeafPropertyPad.NoLeaf", Type = MessageType.Error });
                apiResult.Success = false;
                return apiResult;
            }

            // Titles longer than 512 characters are rejected; a null title skips the check.
            if (customLeafProperties.LeafTitle != null && customLeafProperties.LeafTitle.Length > 512)
            {
                apiResult.Messages.Add(new ErrorMessage { MessageSubject = "Err_TitleTooLong", Message = "Err_TitleTooLong", Type = MessageType.Error });
                apiResult.Success = false;
            }

            // The href length limit applies only when the region uses the length guideline and the
            // leaf is not being deleted; the limit comes from the ICH template.
            if (customLeafProperties.XlinkHref != null && this.LeafObject.Operation != Operation.Delete && IsRegionMaxLengthGuideline(SelectedSubmission))
            {
                int robustnessMaxLength = GetMaxHrefLength(SelectedSubmission);

                if (customLeafProperties.XlinkHref.Length > robustnessMaxLength)
                {
                    apiResult.Messages.Add(new ErrorMessage
                    {
                        MessageSubject = "Err_PathTooLong.1",
                        Message = "Err_PathTooLong.1",
                        Params = new List<string> { robustnessMaxLength.ToString().ToUpper() },
                        Type = MessageType.Error
                    });

                    apiResult.Success = false;
                }
            }

            bool byPassNaming;

            // The naming check uses the requested href when one is given and the leaf's current
            // href otherwise.
            if (customLeafProperties.XlinkHref != null)
            {
                byPassNaming = this.LeafObject.IsValidHref(customLeafProperties.XlinkHref, true);
            }
            else
            {
                byPassNaming = this.LeafObject.IsValidHref(this.LeafObject.xlinkHref, true);
            }

            if (!byPassNaming && !customLeafProperties.XlinkHrefByPassNamingCheckConfirmAnswered)
            {
                apiResult.Messages.Add(new ErrorMessage { MessageSubject = "Message.Confirm.BypassNamingCheck", Message = "Message.Confirm.BypassNamingCheck", Type = MessageType.Confirm });
                apiResult.Success = false;
            }



            if (customLeafProperties.Operation != null)
            {
                if (!string.Equals(customLeafProperties.Operation, leaf.Operation.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    // Changing the operation of a leaf that other leaves reference needs a
                    // confirmation, which names the leaf's file.
                    if (leaf.ReferencedLeafs != null && leaf.ReferencedLeafs.Count > 0 && !customLeafProperties.LifecycleOperationChangeConfirmAnswered)
                    {
                        apiResult.Messages.Add(new ErrorMessage
                        {
                            MessageSubject = "Message.Confirm.LifecycleOperationChange.1",
                            Message = "Message.Confirm.LifecycleOperationChange.1",
                            Params = new List<string> { leaf.FileObject.Name },
                            Type = MessageType.Confirm
                        });

                        apiResult.Success = false;
                    }
                }
            }

            var file = this.LeafObject.FileObject;

            if (customLeafProperties.BindVersion != null && this.LeafObject.FileObject != null)
            {
                string newVersion = customLeafProperties.BindVersion.Trim();

                // "CURRENT" is accepted in any case; every other bind version must pass the
                // version number format check.
                if (!string.Equals(newVersion, "CURRENT", StringComparison.OrdinalIgnoreCase) && !new VersionNumberHelper().IsVersionNumberFormat(newVersion))
                {
                    apiResult.Messages.Add(new ErrorMessage { MessageSubject = "Err_InvalidBindVersion", Message = "Err_InvalidBindVersion", Type = MessageType.Error });
                    apiResult.Success = false;
                }

                string sourceContentType = leaf.DmsRendition.ContentType;
                string newRendition = customLeafProperties.Rendition ?? sourceContentType;
                string sourceVersion = string.Empty;

                // The DMS is queried only when the bind version or rendition actually changes,
                // compared case-insensitively. For example, bound "1.0" with a request of "1.0"
                // and no rendition skips the query.
                if (!string.Equals(fileInitialID, newVersion, StringComparison.OrdinalIgnoreCase) ||
                        !string.Equals(sourceContentType, newRendition, StringComparison.OrdinalIgnoreCase))
                {
                    sourceVersion = newVersion.ToUpper();

                    try
                    {
                        DmsFile dmsFile;

                        using (LogTimerFactory.DMSTimer(Log, "CheckValid"))
                        {
                            using (IDmsMetaRepository dmsMetaRepository = ServiceHelper.GetDmsMetaRepository())
                            {
                                string driver = ServiceHelper.DmsManager.GetDriverServiceEndpoint(leaf.FileObject.Dms);
                                // Reassigns the cached volume on every call; Save later uses this
                                // cached volume for its own lookup.
                                _dmsVolume = ServiceHelper.DmsManager.GetVolume(driver, leaf.FileObject.Volume);

                                if (_dmsVolume != null)
                                {
                                    dmsFile = dmsMetaRepository.VolumeGetDmsObjectFromLabel(_dmsVolume, file.InitialID, sourceVersion) as DmsFile;

                                    if (dmsFile != null)
                                    {
                                        var dmsContent = new DmsContent(dmsFile, newRendition);
                                        var existingSource = ApplicationExplorerBusiness.Invoke().GetExistingSourceDocuments(dmsContent, newVersion, SelectedSubmission);

                                        if (existingSource.Count > 0 && !customLeafProperties.SourceContentExistedConfirmAnswered)
                                        {
                                            apiResult.Messages.Add(new ErrorMessage
                                            {
                                                MessageSubject = "Message.Confirm.SourceContentExisted.1",
                                                Message = "Message.Confirm.SourceContentExisted.1",
                                                Params = existingSource.Cast<string>().ToList(),
                                                Type = MessageType.Confirm
                                            });

                                            apiResult.Success = false;
                                        }

                                        if (!HasRendition(dmsFile, newRendition))
                                        {
                                            apiResult.Messages.Add(new ErrorMessage
                                            {
                                                MessageSubject = "Message.Error.RenditionNotExist.1",
                                                Message = "Message.Error.RenditionNotExist.1",
                                                Params = new List<string> { newRendition },
                                                Type = MessageType.Error
                                            });

                                            apiResult.Success = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (Log.IsErrorEnabled)
                        {
                            Log.Error("CheckValid threw exception: ", ex);
                        }

                        // Repository failures are logged and rethrown to the caller instead of
                        // becoming messages.
                        throw;
                    }
                }
            }

            return apiResult;
        }

        /// <summary>
        /// Applies the edits in a fixed order and persists as it goes: title, href and file moves,
        /// operation and referencing leaves, bind version and rendition, PDF version, database
        /// update, language and regional fields, virtual links, referencing hrefs, then manual
        /// validation. Result lists the IDs of every leaf changed. Exceptions never escape: they
        /// are logged and Success is set to false, and the method returns the partial result.
        /// Writes already sent to the database by then stay in place.
        /// </summary>
        public async Task<ApiResult> Save(CustomLeafProperties customLeafProperties)
        {
            ApiResult apiResult = new ApiResult();
            ILeafObject leaf = this.LeafObject;

            apiResult.Result.Add(leaf.ID);

            try
            {
                bool xlinkHrefChanged = false;
                string newOldVersion = leaf.BindVersion;
                bool nonDefaultRendition = false;

                if (customLeafProperties.LeafTitle != null && leaf.Name != customLeafProperties.LeafTitle)
                {
                    // The audit entry is written before the change, using the old and new titles;
                    // AuditAsync is not awaited.
                    ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(leaf.ID, LifecycleHistoryLabel, LeafModifiedAuditKey, "Leaf Title", "Title: " + leaf.Name, "Title: " + customLeafProperties.LeafTitle));
                    leaf.Name = customLeafProperties.LeafTitle;
                }

                // The href from before any change; it is used to move files and to derive the href
                // when the rendition changes.
                string originalHref = leaf.HRef;

                if (customLeafProperties.XlinkHref != null && originalHref != customLeafProperties.XlinkHref)
                {
                    ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(leaf.ID, LifecycleHistoryLabel, LeafModifiedAuditKey, "XLink:Href", "Href: " + leaf.HRef, "Href: " + customLeafProperties.XlinkHref));
                    leaf.HRef = customLeafProperties.XlinkHref;

                    xlinkHrefChanged = true;
                    // A changed href counts as a change of the visible file, so it later clears
                    // manual validation when IsSaveManually is set.
                    nonDefaultRendition = true;
                }

                // Kept so the virtual links and bookmarks can be moved to the new rendition key
                // after the save.
                long oldDmsRenditionKey = leaf.DmsRenditionKey;

                if (leaf.FileObject != null)
                {
                    EctdDragDrop app = this.CreateEctdDragDrop.Invoke();
                    // Runs for every leaf with a file, even when the href did not change, and
                    // passes the href from before the edit.
                    app.MoveFileToHref(leaf, originalHref);
                    app.MoveCompiledFileToHref(leaf, originalHref);
                }

                string lfcOperation = customLeafProperties.Operation;

                if (lfcOperation != null && lfcOperation != leaf.Operation.ToString())
                {
                    // Enum.Parse is case-sensitive, so an unknown operation name throws and ends
                    // the save through the outer catch.
                    Operation operation = (Operation)Enum.Parse(typeof(Operation), lfcOperation);

                    Operation oldOperation = leaf.Operation;
                    leaf.Operation = operation;

                    // Setting None takes the leaf out of its lifecycle. Leaves that chain from it
                    // get its ID as their new origin, and the leaf is reinserted with its
                    // modified-file links cleared. It is removed before and inserted after the
                    // change so the folder places it anew.
                    if (leaf.Operation == Operation.None)
                    {
                        ILifeCycleFolder folder = SelectedNode.ParentNode.Tag as ILifeCycleFolder;
                        LeafObjectCollection lifeCycleLeaves = new LeafObjectCollection();
                        foreach (ILeafObject lifeCycleLeaf in folder.GetLifeCycleLeafs(leaf.LifeCycleOrigin))
                        {
                            lifeCycleLeaves.Add(lifeCycleLeaf);
                        }
                        ChangeLifeCycleOriginByRecursion(lifeCycleLeaves, leaf, leaf.ID, folder);
                        folder.RemoveLeaf(leaf);
                        leaf.ModifiedFile = string.Empty;
                        leaf.ModifiedFileID = null;
                        leaf.LifeCycleOrigin = 0;
                        folder.InsertLeaf(leaf);
                    }

                    ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(leaf.ID, LifecycleHistoryLabel, LeafModifiedAuditKey, "Leaf Operation", "Operation: " + oldOperation.ToString(), "Operation: " + leaf.Operation.ToString()));

                    // Referencing leaves follow the new operation only when the user confirmed it;
                    // each one changed is saved at once and listed in Result.
                    if (leaf.ReferencedLeafs != null && leaf.ReferencedLeafs.Count > 0 && customLeafProperties.LifecycleOperationChangeConfirm)
                    {
                        foreach (ILeafObject refLeaf in leaf.ReferencedLeafs)
                        {
                            if (refLeaf.Operation != operation)
                            {
                                Operation oldRefOperation = refLeaf.Operation;
                                refLeaf.Operation = operation;
                                if (operation == Operation.None)
                                {
                                    refLeaf.ModifiedFile = string.Empty;
                                    refLeaf.ModifiedFileID = null;
                                    refLeaf.LifeCycleOrigin = 0;
                                }
                                refLeaf.UpdateDb();

                                apiResult.Result.Add(refLeaf.ID);

                                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(refLeaf.ID, LifecycleHistoryLabel, LeafModifiedAuditKey, "Reference Leaf Operation", "Operation: " + oldRefOperation.ToString(), "Operation: " + refLeaf.Operation.ToString()));
                            }
                        }
                    }
                }

                bool byBindVersion = false;
                string initialId = string.Empty;
                var file = leaf.FileObject;

                if (file != null)
                {
                    // Missing request values default to the leaf's current bind version and
                    // rendition.
                    string newBindVersion = customLeafProperties.BindVersion ?? leaf.BindVersion;
                    string newRendition = customLeafProperties.Rendition ?? leaf.DmsRendition.ContentType;
                    string sourceContentType = leaf.DmsRendition.ContentType;

                    // Despite its name, initialId holds the content type from before the edit; it
                    // is used later to detect and audit a rendition change.
                    initialId = sourceContentType;

                    string sourceVersion = string.Empty;

                    if (!string.Equals(leaf.BindVersion, newBindVersion?.Trim(), StringComparison.OrdinalIgnoreCase) ||
                            !string.Equals(sourceContentType, newRendition, StringComparison.OrdinalIgnoreCase))
                    {
                        sourceVersion = newBindVersion?.Trim().ToUpper();

                        try
                        {
                            DmsFile dmsFile;

                            using (LogTimerFactory.DMSTimer(Log, "Save Leaf Properties"))
                            {
                                using (IDmsMetaRepository dmsMetaRepository = ServiceHelper.GetDmsMetaRepository())
                                {
                                    // Uses the volume cached by an earlier LoadDmsData or
                                    // CheckValid call on this instance.
                                    dmsFile = dmsMetaRepository.VolumeGetDmsObjectFromLabel(_dmsVolume, file.InitialID, sourceVersion) as DmsFile;

                                    if (dmsFile != null)
                                    {
                                        var dmsContent = new DmsContent(dmsFile, newRendition);

                                        // Declining the "source already used" confirmation ends
                                        // the save here. Changes made to this leaf above are
                                        // written first, while the bind version and rendition
                                        // stay as they were.
                                        if (ApplicationExplorerBusiness.Invoke().GetExistingSourceDocuments(dmsContent, newBindVersion?.Trim(), SelectedSubmission).Count > 0 &&
                                                customLeafProperties.SourceContentExistedConfirmAnswered &&
                                                !customLeafProperties.SourceContentExistedConfirm)
                                        {
                                            leaf.UpdateDb();

                                            if (xlinkHrefChanged)
                                            {
                                                UpdateHrefOfReferenceLeafs(leaf);
                                            }

                                            return apiResult;
                                        }

                                        // The rendition is switched only when the request names
                                        // one and the chosen DMS file has it; the new rendition
                                        // record is created for the requested version.
                                        if (HasRendition(dmsFile, newRendition) && customLeafProperties.Rendition != null)
                                        {
                                            if (sourceContentType != customLeafProperties.Rendition)
                                            {
                                                sourceContentType = customLeafProperties.Rendition;
                                            }

                                            var renditionContent = new DmsContent(dmsFile, sourceContentType);
                                            var lastDmsRenditionStatus = leaf.DmsRendition?.Status;
                                            leaf.DmsRendition = LogicRegionalInstance.CreateDmsRendition(renditionContent, sourceVersion, renditionContent.ContentType);

                                            if (lastDmsRenditionStatus != leaf.DmsRendition?.Status)
                                            {
                                                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(leaf.ID, LifecycleHistoryLabel, LeafModifiedAuditKey, "Status", lastDmsRenditionStatus ?? "None", leaf.DmsRendition?.Status ?? "Unknown"));
                                            }

                                            // The href keeps its base and takes the new
                                            // rendition's extension. For example, "m1/doc.doc"
                                            // with a PDF rendition becomes "m1/doc.pdf" before
                                            // GetNewHref runs. An href without a dot gives an
                                            // empty base.
                                            string lowerDosExt = dmsMetaRepository.VolumeContentType2DosExt(_dmsVolume, customLeafProperties.Rendition).ToLower();
                                            string newHref = leaf.GetNewHref(originalHref.Substring(0, (originalHref.LastIndexOf(".") + 1)) + lowerDosExt);

                                            if (!StringHelper.Equals(originalHref, newHref, true, true, true))
                                            {
                                                // A clash with an existing href only adds a warning;
                                                // the save continues.
                                                if (LogicRegionalInstance.IsXlinkHrefExists(leaf.ParentFolder, newHref))
                                                {
                                                    apiResult.Messages.Add(new ErrorMessage { Message = "Message.Warn.FileExist.1", Params = new List<string> { newHref }, Type = MessageType.Warn });
                                                }

                                                // An href the user typed takes priority; the derived
                                                // href is applied only when the href was not edited
                                                // in this save.
                                                if (!xlinkHrefChanged)
                                                {
                                                    xlinkHrefChanged = true;

                                                    leaf.HRef = newHref;

                                                    ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(this.LeafObject.ID, LifecycleHistoryLabel, LeafModifiedAuditKey, "XLink:Href", "Href: " + originalHref, "Href: " + newHref));
                                                }
                                            }

                                            ClearLeafALCStatus(leaf);
                                        }

                                        // The visible file counts as changed when the rendition
                                        // differs from the original one, or when the bind version
                                        // changes and either the old or the new DMS file is not
                                        // the current version.
                                        if (!nonDefaultRendition)
                                        {
                                            if (!string.Equals(initialId, newRendition, StringComparison.OrdinalIgnoreCase))
                                            {
                                                nonDefaultRendition = true;
                                            }
                                            else
                                            {
                                                if (!string.Equals(leaf.BindVersion, newBindVersion?.Trim(), StringComparison.OrdinalIgnoreCase))
                                                {
                                                    var currentFile = dmsMetaRepository.VolumeGetDmsObjectFromLabel(_dmsVolume, file.InitialID, leaf.BindVersion) as DmsFile;
                                                    if (currentFile != null)
                                                    {
                                                        if (!currentFile.IsCurrent || !dmsFile.IsCurrent)
                                                        {
                                                            nonDefaultRendition = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (Log.IsErrorEnabled)
                            {
                                Log.Error("toolbar_ButtonClick threw exception: ", ex);
                            }

                            apiResult.Success = false;
                            throw;
                        }

                        // The bind version is stored trimmed and upper-cased, even when only the
                        // rendition changed; for example, "current" is stored as "CURRENT".
                        leaf.BindVersion = sourceVersion;

                        // Every leaf that references this one gets the same rendition and bind
                        // version and is saved at once.
                        foreach (ILeafObject l in this.LeafObject.ReferencedLeafs)
                        {
                            l.DmsRendition = this.LeafObject.DmsRendition;
                            l.BindVersion = sourceVersion;
                            l.UpdateDb();
                        }

                        // Marks that the bind version block ran, which skips the virtual link
                        // update further down.
                        byBindVersion = true;
                    }

                    if (customLeafProperties.PdfVersion != null)
                    {
                        string oldVersion = leaf.CompiledPdfVersion;

                        // "Default" clears the stored PDF version without an audit entry; any
                        // other value is stored and audited with "Default" standing for null.
                        if (customLeafProperties.PdfVersion == "Default")
                        {
                            this.LeafObject.CompiledPdfVersion = null;
                        }
                        else
                        {
                            this.LeafObject.CompiledPdfVersion = customLeafProperties.PdfVersion;

                            ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(this.LeafObject.ID, LifecycleHistoryLabel, LeafModifiedAuditKey, "PDF Version of the output document", oldVersion == null ? "Default" : oldVersion, leaf.CompiledPdfVersion == null ? "Default" : leaf.CompiledPdfVersion));
                        }
                    }

                    leaf.UpdateDb();
                    file.UpdateDb();

                    // The bind version change is audited. Switching to or from "CURRENT" also
                    // returns an information message that holds the old and new labels.
                    if (!string.IsNullOrEmpty(sourceVersion) && !string.Equals(newOldVersion, sourceVersion, StringComparison.OrdinalIgnoreCase))
                    {
                        ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(leaf.ID, LifecycleHistoryLabel, LeafModifiedAuditKey, "Bind Version", newOldVersion.ToUpper(), newBindVersion.Trim().ToUpper()));

                        if (string.Equals(newOldVersion, "CURRENT", StringComparison.OrdinalIgnoreCase) || string.Equals(sourceVersion, "CURRENT", StringComparison.OrdinalIgnoreCase))
                        {
                            apiResult.Messages.Add(new ErrorMessage { Message = "Message.Information.BindVersionChange.2", Params = new List<string> { newOldVersion, sourceVersion }, Type = MessageType.Information });
                        }
                    }

                    // Compares the content type from before the edit with the final one; the audit
                    // records the requested rendition.
                    if (!StringHelper.Equals(initialId, sourceContentType, true, true, true))
                    {
                        ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(this.LeafObject.ID, LifecycleHistoryLabel, LeafModifiedAuditKey, "Rendition", initialId.ToUpper(), customLeafProperties.Rendition?.Trim().ToUpper()));
                    }
                }
                else
                {
                    leaf.UpdateDb();
                }

                var language = customLeafProperties.Language;

                // The request must carry a Language object; the leaf returned by the regional
                // logic replaces the local leaf for the remaining steps.
                if (language.Code != null)
                {
                    leaf = LogicRegionalInstance.SetLanguageCode(leaf, customLeafProperties.Language.Code);
                }

                var eaeuProperties = customLeafProperties.EAEUProperties;



                if (eaeuProperties != null)
                {
                    leaf = LogicRegionalInstance.SetEAEUProperties(leaf, new VELTATIA.TRS.eCTD.Core.Base.Model.EAEUProperties { DocId = eaeuProperties.DocId, DocName = eaeuProperties.DocName, RegDocName = eaeuProperties.RegDocName,
                        RegDocCode = eaeuProperties.RegDocCode, CreationDate = eaeuProperties.CreationDate, FileIndicator = eaeuProperties.FileIndicator });
                }

                // Virtual links and bookmarks are updated only when the bind version block did not
                // run; the update itself checks whether the rendition key changed.
                if (!byBindVersion)
                {
                    string msg = UpdateVlmForRenditionChange(leaf, oldDmsRenditionKey);

                    if (!string.IsNullOrEmpty(msg))
                    {
                        apiResult.Messages.Add(new ErrorMessage { Message = msg, Type = MessageType.Information });
                    }
                }

                if (xlinkHrefChanged)
                {
                    UpdateHrefOfReferenceLeafs(leaf);
                }

                // Save manually validated & validate the Leaf's Latest files

                if (customLeafProperties.IsSaveManually & nonDefaultRendition)
                {
                    // Manual validation is cleared only when the visible file changed in this
                    // save. '&' evaluates both operands, which with bools gives the same result as
                    // '&&'.
                    if (customLeafProperties.ManuallyValidated)
                    {
                        // The request flag is set to false first, so SaveManuallyValidatedLeaf
                        // records the change from true to false.
                        customLeafProperties.ManuallyValidated = false;
                        SaveManuallyValidatedLeaf(leaf, customLeafProperties);
                    }

                    // Each referencing leaf that is marked as manually validated is reset, and its
                    // ID is added to Result once, compared as a number.
                    if (leaf.ReferencedLeafs.Count > 0)
                    {
                        foreach (ILeafObject refLeaf in leaf.ReferencedLeafs)
                        {
                            SaveManuallyValidatedByActionContext(refLeaf, SelectedSubmission);

                            if (apiResult.Result.FindIndex(x => Convert.ToInt64(x) == refLeaf.ID) < 0)
                            {
                                apiResult.Result.Add(refLeaf.ID);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                apiResult.Success = false;
            }

            return await Task.FromResult(apiResult);
        }

        public string UpdateVlmForRenditionChange(ILeafObject leaf, long oldDmsRenditionKey)
        {
            // Public form that updates every link and bookmark with the old key, not just those of
            // this leaf and submission.
            return UpdateVlmForRenditionChange(leaf, oldDmsRenditionKey, false);
        }

        /// <summary>
        /// Acts only when both rendition keys are non-zero and different, for example 10 changed to
        /// 12. With specificOnly, the update is limited to this leaf's ID and the submission key
        /// built from DocMapSubmissionKey. The '|' operators run all four updates even after one
        /// reports a change, and the message key is returned if any of them did.
        /// </summary>
        private string UpdateVlmForRenditionChange(ILeafObject leaf, long oldDmsRenditionKey, bool specificOnly)
        {
            if (leaf.DmsRenditionKey != 0 &&
                    oldDmsRenditionKey != 0 &&
                    leaf.DmsRenditionKey != oldDmsRenditionKey)
            {
                var currentFileObj = leaf.FileObject;

                if (currentFileObj != null)
                {
                    bool updated = false;

                    long leafId = 0;
                    string dmtSubmissionKey = string.Empty;

                    if (specificOnly)
                    {
                        leafId = leaf.ID;
                        dmtSubmissionKey = string.Format(DocMapSubmissionKey, leaf.Submission.ID);
                    }

                    VlmLink link = CreateVcmLink.Invoke();
                    VlmBookmark bookmark = CreateVcmBookmark.Invoke();

                    if (updated |
                            link.UpdateDocumentKey(oldDmsRenditionKey, leaf.DmsRenditionKey, leafId, dmtSubmissionKey) |
                            link.UpdateDestDocKeyName(oldDmsRenditionKey, leaf.DmsRenditionKey, currentFileObj.ReferencePath, leafId, dmtSubmissionKey) |
                            bookmark.UpdateDocumentKey(oldDmsRenditionKey, leaf.DmsRenditionKey, leafId, dmtSubmissionKey) |
                            bookmark.UpdateDestDocKeyName(oldDmsRenditionKey, leaf.DmsRenditionKey, currentFileObj.ReferencePath, leafId, dmtSubmissionKey))
                    {
                        return "AutoRename.VirtualLinkBookmarkUpdated";
                    }
                }
            }

            return null;
        }

        private void UpdateHrefOfReferenceLeafs(ILeafObject leaf)
        {
            // Only non-reference leaves have referencing leaves to update. Each referencing leaf
            // with a non-empty href gets a recomputed href and is saved only when it differs.
            if (leaf.LeafType != LeafType.Reference)
            {
                string xlinkHref = string.Empty;
                string sHref = string.Empty;
                var leafObject = leaf.CreateLeafObject();

                foreach (ILeafObject refLeaf in leafObject.GetReferencedLeafs(leaf.ID))
                {
                    sHref = refLeaf.HRef;
                    if (sHref == string.Empty)
                    {
                        continue;
                    }

                    xlinkHref = leafObject.GetNewHrefForReferenceLeafs(leaf, refLeaf);

                    if (sHref != xlinkHref)
                    {
                        refLeaf.HRef = xlinkHref;
                        refLeaf.UpdateDb();
                    }
                }
            }
        }

        /// <summary>
        /// Follows the lifecycle chain from the given leaf. Each leaf whose ModifiedFileID equals
        /// the current leaf's LeafID gets the new origin, is saved and reinserted into the folder,
        /// and then becomes the start of the next step. For example, in a chain A, B modifying A, C
        /// modifying B, both B and C move to the new origin. The set being walked is not changed,
        /// only the folder.
        /// </summary>
        private void ChangeLifeCycleOriginByRecursion(LeafObjectCollection lifeCycleLifeSet, ILeafObject leaf, long newLifeCycleOrigin, ILifeCycleFolder lcFolder)
        {
            foreach (ILeafObject lifeCycleLeaf in lifeCycleLifeSet)
            {
                if (leaf.LeafID == lifeCycleLeaf.ModifiedFileID)
                {
                    lcFolder.RemoveLeaf(lifeCycleLeaf);
                    lifeCycleLeaf.LifeCycleOrigin = newLifeCycleOrigin;
                    lifeCycleLeaf.UpdateDb();
                    lcFolder.InsertLeaf(lifeCycleLeaf);
                    ChangeLifeCycleOriginByRecursion(lifeCycleLifeSet, lifeCycleLeaf, newLifeCycleOrigin, lcFolder);
                }
            }
        }

        /// <summary>
        /// Removes the "ReplacedByALC" value from the leaf's property and saves it; nothing is
        /// written when the value is absent or the leaf has no property.
        /// </summary>
        private void ClearLeafALCStatus(VELTATIA.TRS.Common.Core.Interface.ILeafObject leaf)
        {
            if (leaf == null)
            {
                return;
            }

            var property = leaf.Property;

            if (property?.HasValueName("ReplacedByALC") == true)
            {
                property.DeleteValue("ReplacedByALC");
                property.Save();
            }
        }

        /// <summary>
        /// Result always starts with the leaf ID. SaveManuallyValidatedLeaf catches its own
        /// exceptions, so Success turns false here only for exceptions that escape it.
        /// </summary>
        public async Task<ApiResult> SaveManuallyValidated(CustomLeafProperties customLeafProperties)
        {
            ApiResult apiResult = new ApiResult();
            ILeafObject leaf = this.LeafObject;

            apiResult.Result.Add(leaf.ID);

            try
            {
                SaveManuallyValidatedLeaf(leaf, customLeafProperties);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                apiResult.Success = false;
            }

            return await Task.FromResult(apiResult);
        }

        /// <summary>
        /// Stores the flag through the regional logic, then mirrors it on this.LeafObject, even
        /// when the leaf passed in is a different leaf, such as a referencing one. The audit's old
        /// value is taken as the opposite of the new one. For example, setting true records "FALSE"
        /// to "TRUE". Errors are logged and not rethrown.
        /// </summary>
        public void SaveManuallyValidatedLeaf(ILeafObject leaf, CustomLeafProperties customLeafProperties)
        {
            try
            {
                this.LogicRegionalInstance.SetManuallyVaidated(leaf, customLeafProperties.ManuallyValidated);

                //audit the Manual validation
                var thisLeaf = this.LeafObject as VELTATIA.TRS.Common.Core.Logic.LeafObject;

                if (thisLeaf != null)
                {
                    thisLeaf.ManuallyValidated = customLeafProperties.ManuallyValidated;
                }

                var fromValue = !customLeafProperties.ManuallyValidated;
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(leaf.ID, LifecycleHistoryLabel, LeafModifiedAuditKey, "Manually Validated", fromValue.ToString().ToUpper(), customLeafProperties.ManuallyValidated.ToString().ToUpper()));
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Replaces SelectedSubmission with the given submission, then clears manual validation
        /// only when the leaf has a property key and is currently marked as validated. Null
        /// arguments and errors end the call silently.
        /// </summary>
        public void SaveManuallyValidatedByActionContext(ILeafObject leaf, ISubmission submission)
        {
            try
            {
                if (submission == null || leaf == null)
                {
                    return;
                }

                this.SelectedSubmission = submission;
                var selectedManuallyValidated = false;

                var leafObject = leaf as VELTATIA.TRS.Common.Core.Logic.LeafObject;

                if (leaf != null && !leaf.PropertyKey.IsNull)
                {
                    if (leafObject != null)
                    {
                        selectedManuallyValidated = leafObject.ManuallyValidated;
                    }
                }

                if (selectedManuallyValidated)
                {
                    var customLeafProperties = new CustomLeafProperties();
                    customLeafProperties.ManuallyValidated = false;

                    SaveManuallyValidatedLeaf(leaf, customLeafProperties);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);

            }

        }
        /// <summary>
        /// Drops only these injected references; the cached volume, localizer and regional and ICH
        /// logic stay referenced until the instance is collected.
        /// </summary>
        public void Dispose()
        {
            GetLocalizer = null;
            ServiceHelper = null;
            GetPreferenceSettings = null;
            GetConfigService = null;
            GetDmsMetaRepository = null;
            CreateAttributeMapping = null;
            CreateVcmBookmark = null;
            CreateVcmLink = null;
            CreatePdfVersionManager = null;
        }
    }
}
