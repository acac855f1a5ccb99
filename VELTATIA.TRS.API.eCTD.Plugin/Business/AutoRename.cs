/*
 * Renames document leaves of a submission to file names built from a folder's auto-rename pattern,
 * and decides whether that action is offered for a leaf, a folder or a leaf in folder view. The
 * IsEnabled methods run a chain of lookups and checks (submission, privileges, node, outdated DTD,
 * primary submission, module access, rename pattern, PDF check) and return false at the first one
 * that fails. RunFolder and RunLeaves collect leaves, pick an IAutoRenameModule for their module,
 * store per-run state in instance fields and hand everything to Rename. Rename sorts each leaf
 * into a warning bucket or renames it through ChangeXlink, which updates the href, audit trail,
 * files, database rows, virtual links and bookmarks, and the hrefs of referencing leaves.
 * Dependencies arrive as injected factories and are created lazily on first use.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Core.Logic.Vlm;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.ICH.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Unity;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using ITrsApplication = VELTATIA.TRS.Common.Package.Interface.ITrsApplication;
using WinTrsApplication = VELTATIA.TRS.Common.Package.Interface.ITrsApplication;
using RegionMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
using IchMefPackage = VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
using VELTATIA.TRS.Common.Integration.Core.Model;
using IPrimarySubmissionLogic = VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands.IPrimarySubmissionLogic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class AutoRename : IDisposable
    {
        /// <summary>
        /// Gets the logger.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Submission picked by RunFolder or RunLeaves; ChangeXlink passes it to
        /// SaveManuallyValidatedByActionContext, so it must be set before Rename runs.
        /// </summary>
        private ISubmission selectSub;
        /// <summary>
        /// Parsed from the UpdatedManuallyValidated app setting on every run. A missing or
        /// non-boolean value makes TryParse yield false, and the manually-validated save in
        /// ChangeXlink is then skipped.
        /// </summary>
        private bool configUpdatedManuallyValidated;
        /// <summary>
        /// IDs collected during one run and returned as RenameTitleResult.ListParentLeavesId. It
        /// holds the processed folder or the first leaf's parent folder, plus referenced leaf IDs
        /// added by ChangeXlink. Each Run method replaces the list, so two runs on the same
        /// instance would share and overwrite it.
        /// </summary>
        private List<long> listParentLeavesId;
        /// <summary>
        /// Cached result of GetTrsApplication. It is filled on first access to TrsApplication and
        /// cleared by Dispose.
        /// </summary>
        private ITrsApplication _trsApplication;

        #region -- Injections --

        /// <summary>
        /// Factory set by the Unity container through property injection. The matching property
        /// calls it only while the cache is still null, so it normally runs once.
        /// </summary>
        [Dependency]
        public Func<ITrsApplication> GetTrsApplication { get; set; }
        protected ITrsApplication TrsApplication
        {
            get
            {
                // If the factory returns null, nothing is cached and the factory is called again
                // on the next access. After Dispose both the cache and the factory are null, so
                // the property returns null.
                if (_trsApplication == null && GetTrsApplication != null)
                {
                    _trsApplication = GetTrsApplication();
                }
                return _trsApplication;
            }
        }

        private FrameworkCommon _frameworkCommonLogic;
        [Dependency]
        public Func<FrameworkCommon> GetFrameworkCommonLogic { get; set; }
        protected FrameworkCommon FrameworkCommonLogic
        {
            get
            {
                if (_frameworkCommonLogic == null && GetFrameworkCommonLogic != null)
                {
                    _frameworkCommonLogic = GetFrameworkCommonLogic();
                }
                return _frameworkCommonLogic;
            }
        }

        private IServiceHelper _serviceHelper;
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        protected IServiceHelper ServiceHelper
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

                /// <summary>
                /// Unlike the other dependencies these factories are not cached.
                /// UpdateVlmForRenditionChange calls each one per rename, so every call builds a
                /// fresh link or bookmark object.
                /// </summary>
                [Dependency]
        public Func<VELTATIA.TRS.Common.Core.Logic.Vlm.VlmLink> CreateVcmLink{ get; set; }
        [Dependency]
        public Func<VELTATIA.TRS.Common.Core.Logic.Vlm.VlmBookmark> CreateVcmBookmark{ get; set; }

        private EctdDragDrop _ectdDragDrop;
        [Dependency]
        public Func<EctdDragDrop> GetEctdDragDrop { get; set; }
        protected EctdDragDrop EctdDragDrop
        {
            get
            {
                if (_ectdDragDrop == null && GetEctdDragDrop != null)
                {
                    _ectdDragDrop = GetEctdDragDrop();
                }
                return _ectdDragDrop;
            }
        }

        /// <summary>
        /// Read each time IsAvilableType runs. It supplies the
        /// eCTD:UsePredefinedValidFileTypesForAutoRename flag and the
        /// eCTD:ValidFileTypesForAutoRename list.
        /// </summary>
        [Dependency]
        public Func<IConfiguration> GetConfiguration { get; set; }

        private EctdFrameworkCommon _ectdFrameworkCommonLogic;
        [Dependency]
        public Func<EctdFrameworkCommon> GetEctdFrameworkCommon { get; set; }
        protected EctdFrameworkCommon EctdFrameworkCommonLogic
        {
            get
            {
                if (_ectdFrameworkCommonLogic == null && GetEctdFrameworkCommon != null)
                {
                    _ectdFrameworkCommonLogic = GetEctdFrameworkCommon();
                }
                return _ectdFrameworkCommonLogic;
            }
        }

        [Dependency]
        public Func<LeafPropertiesLogic> GetLeafPropertiesLogic { get; set; }
        #endregion

        /// <summary>
        /// Set by GetGuidelineName and read by Rename straight afterwards, so it always describes
        /// the leaf currently being processed. GetGuidelineName first resets it to false.
        /// </summary>
        private bool InvalidFileType
        {
            get;
            set;
        }

        /// <summary>
        /// Determines whether the specified leaf key is valid.
        /// </summary>
        /// <param name="leafKey">The leaf key.</param>
        /// <returns>Enabled status.</returns>
        public bool IsEnabledForLeaf(IEctdApplication application, long submissionKey, long leafKey, long parentFolderKey)
        {
            // The `as` cast gives null when Submissions is another collection type, and the next
            // line would then throw. A missing submission or missing privileges both disable the
            // action.
            SubmissionCollection subs = application.Submissions as SubmissionCollection;
            ISubmission sub = subs.GetSubmission(submissionKey);
            IPrivileges priv = sub?.Privileges;
            if (priv == null)
            {
                return false;
            }

            IFolderObject parent = application.GetFolderObject(sub, parentFolderKey);
            if (parent == null)
            {
                return false;
            }
            // A blank leaf created from the parent folder is passed to GetLeaf, which fills it for
            // leafKey within that folder's context.
            ILeafObject temp = parent.CreateLeafObject();

            ILeafObject leaf = application.GetLeaf(leafKey, temp);
            if (leaf == null)
            {
                return false;
            }

            // Nodes whose DTD version is marked outdated are never offered for renaming, whatever
            // the user's rights.
            if (IsNodeOutdatedDtd(leaf.Module, sub.Region, sub.Version, sub.IchVersion))
            {
                return false;
            }

            // When the leaf belongs to a different submission (for example, an earlier sequence),
            // access is judged by that submission's privileges rather than the selected one's.
            if (leaf.Submission.ID != sub.ID)
                priv = leaf.Submission.Privileges;
            if (leaf.LeafNodeStatus != LeafStatus.Available)
            {
                return false;
            }

            // The region package is cast directly, so a package of another type throws here. A
            // package without primary-submission logic gives null, and the `?? true` on the next
            // line then treats the submission as primary.
            IPrimarySubmissionLogic ectdPrimarySubmissionLogic = ((RegionMefPackage)TrsApplication.FindRegionMefPackage(sub.Region, sub.Version)).EctdPrimarySubmissionLogic;
            bool isPrimarySub = ectdPrimarySubmissionLogic?.IsPrimarySubmission(sub) ?? true;
            if (isPrimarySub == false)
            {
                return false;
            }

            // Needs READ or READPLUS plus the module-specific read right. Without them the method
            // falls through to the final false.
            if (HasPrivilegeOnModule(leaf.Module, priv))
            {
                if (leaf.DmsRendition == null)
                {
                    return false;
                }

                // A rename pattern must exist on the extension parent folder. Null and empty
                // string are both rejected.
                IFolderObject autoRenameParentFolder = leaf.GetExtentionParentFolder();
                if (autoRenameParentFolder == null || autoRenameParentFolder.AutoRename is null || autoRenameParentFolder.AutoRename == String.Empty)
                {
                    return false;
                }

                // The leaf must come from the same sequence as the selected submission, so leaves
                // inherited from other sequences are excluded even when readable.
                if (sub.SequenceNumber != leaf.Submission.SequenceNumber)
                {
                    return false;
                }

                // When no module can be resolved, the PDF check is skipped and the leaf is enabled
                // on the earlier checks alone.
                IAutoRenameModule autoRenameModule = GetAutoRenameModule(leaf.Module, sub.Region, sub.Version, sub.IchVersion);
                if (autoRenameModule != null)
                {
                    if (autoRenameModule.IsPdfAndNotReference(leaf) == false)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// Determines whether the specified submission key is valid.
        /// </summary>
        /// <param name="submissionKey">The submission key.</param>
        /// <param name="folderKey">The folder key.</param>
        /// <returns>Enabled status.</returns>
        public bool IsEnabledForFolder(IEctdApplication application, long submissionKey, long folderKey)
        {
            // Mirrors IsEnabledForLeaf at folder level: the folder itself must exist, be current
            // in DTD terms, be VALID and sit in a primary submission before its leaves are
            // examined.
            SubmissionCollection subs = application.Submissions as SubmissionCollection;
            ISubmission sub = subs.GetSubmission(submissionKey);
            IPrivileges priv = sub?.Privileges;
            if (priv == null)
            {
                return false;
            }

            IFolderObject folder = application.GetFolderObject(sub, folderKey);
            if (folder == null)
            {
                return false;
            }

            if (IsNodeOutdatedDtd(folder.Module, sub.Region, sub.Version, sub.IchVersion))
            {
                return false;
            }

            if (folder.FolderNodeStatus != FolderStatus.VALID)
            {
                return false;
            }

            IPrimarySubmissionLogic ectdPrimarySubmissionLogic = ((RegionMefPackage)TrsApplication.FindRegionMefPackage(sub.Region, sub.Version)).EctdPrimarySubmissionLogic;
            bool isPrimarySub = ectdPrimarySubmissionLogic?.IsPrimarySubmission(sub) ?? true;
            if (isPrimarySub == false)
            {
                return false;
            }

            if (HasPrivilegeOnModule(folder.Module, priv))
            {
                bool isEnabled = false;
                // Resolved once for the folder and reused for every leaf. A null module leaves
                // isEnabled false, because the leaf condition below requires it.
                IAutoRenameModule autoRenameModule = GetAutoRenameModule(folder.Module, sub.Region, sub.Version, sub.IchVersion);
                // An empty folder never sets isEnabled, so it returns false.
                foreach (ILeafObject leaf in folder.Leaves)
                {
                    IFolderObject autoRenameParentFolder = leaf.GetExtentionParentFolder();
                    // One leaf without a usable rename pattern disables the whole folder, even if
                    // an earlier leaf would have qualified. The check only reaches leaves before
                    // the first qualifying one, because the loop breaks there.
                    if (autoRenameParentFolder == null || autoRenameParentFolder.AutoRename is null || autoRenameParentFolder.AutoRename == String.Empty)
                    {
                        return false;
                    }

                    // The first leaf with a rendition that the module accepts as a non-reference
                    // PDF enables the folder and ends the scan.
                    if (leaf.DmsRendition != null && autoRenameModule!=null && autoRenameModule.IsPdfAndNotReference(leaf)==true)
                    {
                        isEnabled = true;
                        break;
                    }
                }
                return isEnabled;
            }
            return false;
        }

        /// <summary>
        /// Lighter check used for a leaf shown in folder view: it looks only at the module's PDF
        /// test and whether the effective parent carries a pattern, not at privileges or status. A
        /// lookup failure is logged and treated as disabled.
        /// </summary>
        public async Task<bool> IsEnabledLeafFolderView(IEctdApplication application, long leafKey)
        {
            ILeafObject leaf = null;
            try
            {
                leaf = application.GetLeaf(leafKey, null);
            }
            catch (Exception err)
            {
                Log.Error(err);
            }

            if (leaf is null)
            {
                return await Task.FromResult(false);
            }

            IFolderObject parent = null;
            // A VER folder that is not a ZA32R extension folder is skipped in favour of its own
            // parent, so the pattern is read one level up. Any other folder is used directly.
            if (leaf.ParentFolder.FolderType ==  FolderType.VER && leaf.ParentFolder.IsZA32RNodeExtensionFolder is false)
            {
                parent = FrameworkCommonLogic.GetParentFolder(leaf.ParentFolder);
            }
            else
            {
                parent = leaf.ParentFolder;
            }

            IAutoRenameModule autoRenameModule = GetAutoRenameModule(leaf.Module, leaf.Submission.Region, leaf.Submission.Version, leaf.Submission.IchVersion);
            if (autoRenameModule == null || autoRenameModule.IsPdfAndNotReference(leaf) == false)
            {
                return await Task.FromResult(false);
            }
            // Only null is rejected here, so an empty pattern still enables the action, unlike the
            // String.Empty checks in the other two methods.
            if (parent != null && parent.AutoRename != null)
            {
                return await Task.FromResult(true);
            }

            return await Task.FromResult(false);
        }
        /// <summary>
        /// Runs the specified submission number with renaming model.
        /// </summary>
        /// <param name="submissionNumber">The submission number.</param>
        /// <param name="folderKey">The folder key.</param>
        /// <returns><see cref="RenameTitleResult"/>rename results.</returns>
        public async Task<RenameTitleResult> RunFolder(IEctdApplication application, string submissionNumber, long folderKey)
        {
            var result = new RenameTitleResult();
            this.listParentLeavesId = new List<long>();

            // Convert.ToInt32 throws FormatException for non-numeric text and OverflowException
            // for values outside int. A missing submission or folder returns an empty result with
            // no messages.
            ISubmission sub = application.GetSubmission(Convert.ToInt32(submissionNumber));
            if (sub == null)
            {
                return result;
            }

            IFolderObject folder = application.GetFolderObject(sub, folderKey);
            if (folder == null)
            {
                return result;
            }
            this.selectSub = sub;
            var isCheckPDF = false;
            bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["UpdatedManuallyValidated"], out isCheckPDF);
            this.configUpdatedManuallyValidated = isCheckPDF;
            // Only a LeafObjectCollection is processed; another collection type casts to null and
            // the method returns the empty result.
            LeafObjectCollection leaves = folder.Leaves as LeafObjectCollection;

            if (leaves != null && leaves.Count != 0)
            {
                // The module follows the folder's own module and the submission's region, version
                // and ICH version. If none matches, an empty result is returned.
                IAutoRenameModule autoRenameModule = GetAutoRenameModule(folder.Module, sub.Region, sub.Version, sub.IchVersion);
                if (autoRenameModule == null)
                {
                    return await Task.FromResult(result);
                }
                result = Rename(leaves, autoRenameModule);
                // The folder's own ID is added after Rename, so it appears in the list once even
                // if ChangeXlink already added referenced leaf IDs.
                var checkFolder = this.listParentLeavesId.FindIndex(x => x == folder.ID);
                if (checkFolder < 0) { 
                    this.listParentLeavesId.Add(folder.ID);
                }
                result.ListParentLeavesId = this.listParentLeavesId;

                // The module comes from a factory call in GetAutoRenameModule, so each run owns it
                // and disposes it here after Rename.
                autoRenameModule.Dispose();
            }

            return await Task.FromResult(result);
        }

        /// <summary>
        /// Keys that throw during lookup or return no leaf are logged and skipped, so a partly bad
        /// key list still renames the rest. All leaves are handled with the module, submission and
        /// parent folder of the first leaf found, so mixed-module input uses the first leaf's
        /// rules.
        /// </summary>
        public async Task<RenameTitleResult> RunLeaves(IEctdApplication application, IEnumerable<long> leafKeys)
        {

            var result = new RenameTitleResult();
            this.listParentLeavesId = new List<long>();
            LeafObjectCollection leaves = new LeafObjectCollection();
            foreach (long key in leafKeys)
            {
                ILeafObject leaf = null;
                try
                {
                    leaf = application.GetLeaf(key, null);
                }
                catch (Exception err)
                {
                    Log.Error(err);
                }
                if (leaf is null)
                {
                    continue;
                }
                leaves.Add(leaf);
            }
            if (leaves != null && leaves.Count != 0)
            {
                ILeafObject leaf = leaves.GetFirst();

                if (leaf != null)
                {
                    IAutoRenameModule autoRenameModule = GetAutoRenameModule(leaf.Module, leaf.Submission.Region, leaf.Submission.Version, leaf.Submission.IchVersion);
                    if (autoRenameModule == null)
                    {
                        return await Task.FromResult(result);
                    }
                    SubmissionCollection subs = application.Submissions as SubmissionCollection;
                    // selectSub comes from the application's collection by the first leaf's
                    // submission ID. If the collection is not a SubmissionCollection it becomes
                    // null and is passed on as null.
                    this.selectSub = subs?.GetSubmission(leaf.Submission.ID);
                    var isCheckPDF = false;
                    bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["UpdatedManuallyValidated"], out isCheckPDF);
                    this.configUpdatedManuallyValidated = isCheckPDF;
                    result = Rename(leaves, autoRenameModule);
                    var checkFolder = this.listParentLeavesId.FindIndex(x => x == leaf.ParentFolder.ID);
                    if (checkFolder < 0)
                    {
                        this.listParentLeavesId.Add(leaf.ParentFolder.ID);
                    }
                    result.ListParentLeavesId = this.listParentLeavesId;
                    // Runs after Rename, so the leaf's href is already the new one when the EAEU
                    // document name is taken from it.
                    var leafPropertiesLogic = this.GetLeafPropertiesLogic.Invoke();
                    leafPropertiesLogic.SelectedSubmission = leaf.Submission;
                    if (leafPropertiesLogic.EAEUProperties)
                    {
                        var model = new EAEUPropertyLeaf();
                        // The document name is the last path segment of the href:
                        // "m1/eu/cover.pdf" gives "cover.pdf". A null href gives an empty name.
                        string[] split = leaf.HRef?.Split('/');
                        model.DocName = split?[split.Length - 1] ?? String.Empty;
                        await EctdFrameworkCommonLogic.SetEAEULeaf(leaf, model);
                    }
                    autoRenameModule.Dispose();

                }
            }


            return await Task.FromResult(result);
        }

        /// <summary>
        /// Maps any module other than REGIONAL, including WORKING, MEETING and MISCELLANEOUS, to
        /// the ICH package. Returns null when no package or DTD logic exists for the given
        /// versions. Each call invokes the package's AutoRenameLogic factory and returns a new
        /// instance, which the caller disposes.
        /// </summary>
        private IAutoRenameModule GetAutoRenameModule(Modules module, string region, string dtdVersion, string ichVersion)
        {
            RegionMefPackage regionPackage = null;
            IchMefPackage ichPackage = null;
            string moduleName = (module == Modules.REGIONAL) ? "REGIONAL" : "ICH";

            switch (moduleName)
            {
                case "REGIONAL":
                    regionPackage = TrsApplication.FindRegionMefPackage(region, dtdVersion) as RegionMefPackage;
                    if (regionPackage == null) return null;
                    break;
                case "ICH":
                    ichPackage = TrsApplication.FindIchMefPackage(ichVersion) as IchMefPackage;
                    if (ichPackage == null) return null;
                    break;
                default:
                    return null;
            }

            if (moduleName == "REGIONAL")
            {
                IClientRegionDtd logic = regionPackage.EctdRegionDtd;
                if (logic == null)
                {
                    return null;
                }
                // A package whose EctdRegionDtd exists but whose AutoRenameLogic is null throws
                // here. The ICH path below uses `?.` on EctdIchDtd only.
                return logic.AutoRenameLogic.Invoke();

            }

            return ichPackage.EctdIchDtd?.AutoRenameLogic();
        }


        /// <summary>
        /// Checks leaves in collection order. Reference leaves and leaves marked for deletion are
        /// skipped silently. Keeper leaves and leaves whose status is not DEFAULT are logged, and
        /// the remaining leaves get a target name from the pattern. Warnings are gathered into
        /// separate StringBuilders and turned into one message per category at the end. Renames
        /// happen as the loop goes, so a later duplicate-name error does not undo earlier renames.
        /// </summary>
        private RenameTitleResult Rename(LeafObjectCollection leaves, IAutoRenameModule autoRenameModule)
        {
            var result = new RenameTitleResult();
            if (leaves == null || leaves.Count == 0)
            {
                return result;
            }

            var renameCount = 0;
            var totalCheckCount = 0;
            string checkCountMessages = string.Empty;
            LeafObjectCollection renameLeaves = new LeafObjectCollection();
            string autoRenameName;
            string properName;
            string properHref;
            bool isNoProperName = false;
            bool hasInvalidLeaf = false;
            bool hasInvalidLeafStatus = false;
            bool hasZeroSize = false;
            bool hasGuidelinesResult = false;
            // Each log starts with the text "{0}", so every warning message carries that
            // placeholder ahead of its list of names, one per line.
            StringBuilder loginfoXlinkUnchanged = new StringBuilder("{0}");
            StringBuilder logInvalidFileTypeLeaves = new StringBuilder("{0}");
            StringBuilder logInvalidStatusLeaves = new StringBuilder("{0}");
            StringBuilder logZeroSizeLeaves = new StringBuilder("{0}");
            StringBuilder logLoginFailData = new StringBuilder("{0}");
            // The href length limit comes from the regional template of the first leaf's
            // submission and applies to every leaf in the batch. The empty check above ensures
            // GetFirst has a leaf here.
            int maxHrefLength = FrameworkCommonLogic.GetMaxHrefLength(leaves.GetFirst().Submission.RegionalNodeGroup.Template.Name);
            List<string> noNameExceedingPathLength = new List<string>();
            IList<long> invalidLeaves = new List<long>();
            foreach (ILeafObject leaf in leaves)
            {

                if (leaf.LeafType == LeafType.Ref)
                {
                    continue;
                }
                else
                {
                    if (leaf.LeafType == LeafType.SecureKeeper)
                    {
                        logInvalidFileTypeLeaves.Append($"{leaf.Name}\r\n");
                        hasInvalidLeaf = true;
                        continue;
                    }

                    if (leaf.LeafType == LeafType.SubKeeper)
                    {
                        logInvalidFileTypeLeaves.Append($"{leaf.Name}\r\n");
                        hasInvalidLeaf = true;
                        continue;
                    }
                    if (leaf.Operation == Operation.Delete)
                    {
                        continue;
                    }
                    bool hasProperName = true;
                    if (leaf.LeafNodeStatus != LeafStatus.DEFAULT)
                    {
                        logInvalidStatusLeaves.Append($"{leaf.Name}\r\n");
                        hasInvalidLeafStatus = true;
                        continue;
                    }

                    // GetGuidelineName also sets InvalidFileType, which the branch two steps below
                    // relies on.
                    autoRenameName = GetGuidelineName(leaf, autoRenameModule);
                    // Folders that show names require a non-blank pattern result. Otherwise the
                    // leaf's href is listed under LeafWithNoName and it is not renamed.
                    if ((leaf.ParentFolder.ShowNameInFolder() && string.IsNullOrWhiteSpace(autoRenameName)))
                    {
                        logLoginFailData.Append($"{leaf.HRef}\r\n");
                        isNoProperName = true;
                        continue;
                    }

                    // A null name caused by a file type outside the configured list is reported as
                    // an invalid file type. A null name for other reasons, such as a missing
                    // extension parent folder or pattern, still goes on to GenerateProperName.
                    if (autoRenameName == null && InvalidFileType)
                    {
                        logInvalidFileTypeLeaves.Append($"{leaf.HRef}\r\n");
                        hasInvalidLeaf = true;
                    }
                    else
                    {
                        string href = leaf.HRef;
                        // The current file name is the text after the last "/". The target href
                        // keeps the folder part: "m1/eu/a.pdf" with proper name "cover.pdf" gives
                        // "m1/eu/cover.pdf".
                        properName = autoRenameModule.GenerateProperName(leaf, autoRenameName, href.Substring(href.LastIndexOf("/") + 1));
                        properHref = href.Substring(0, href.LastIndexOf("/") + 1) + properName;

                        // hasProperName stays true when the href already equals the target, which
                        // later routes the leaf to the already-named warning. When properName is
                        // null the target is just the folder prefix, so it differs, but the leaf
                        // is not queued.
                        if (href != properHref)
                        {
                            if (properName != null)
                            {
                                hasProperName = false;
                                renameLeaves.Add(leaf);
                            }
                        }

                        // The branches are ordered: no pattern name and no generated name means no
                        // name; a pattern but no generated name is logged under FailToLoginDms
                        // with the file's reference folder; an unchanged href is "already named";
                        // only the rest are checked and renamed.
                        if (autoRenameName == null && properName == null)
                        {
                            logLoginFailData.Append($"{leaf.HRef}\r\n");
                            isNoProperName = true;
                        }
                        else if (properName is null)
                        {
                            string filePath = string.Empty;
                            var fullRef = leaf?.FileObject?.ReferencePath as string;
                            if (fullRef != null)
                            {
                                // Keeps the reference path up to and including the last backslash,
                                // so the folder is logged rather than the file name. A leaf
                                // without a file object logs an empty line.
                                filePath = fullRef.Substring(0, fullRef.LastIndexOf("\\") + 1);
                            }
                            logZeroSizeLeaves.Append($"{filePath}\r\n");
                            hasZeroSize = true;
                        }
                        else if (hasProperName)
                        {
                            loginfoXlinkUnchanged.Append($"{leaf.HRef}\r\n");
                            hasGuidelinesResult = true;
                        }
                        else if (properName != null)
                        {
                            // The module may add IDs to invalidLeaves through the ref parameter.
                            // An empty string means the name is free.
                            string errorMsg = autoRenameModule.CheckNameOccupied(leaf, properName, leaves, ref invalidLeaves);
                            if (errorMsg != string.Empty)
                            {
                                totalCheckCount++;
                                // The entry is numbered from totalCheckCount. Because the loop
                                // stops right after, only one entry is ever recorded, as "1) "
                                // followed by the module's message.
                                checkCountMessages = $"{checkCountMessages}{totalCheckCount}) {errorMsg}";
                                break;// Stop autorename while duplicate pdf name found
                            }
                            else
                            {
                                // FormatHRef returns a file name that fits the remaining href
                                // length, not a full href; ChangeXlink joins it to the folder part
                                // of the current href.
                                string href2 = FormatHRef(properName, leaf.HRef, maxHrefLength);
                                if (href2 == null)
                                {
                                    // For track the object that href name length is over than maxHrefLength
                                    noNameExceedingPathLength.Add(leaf.HRef);
                                }
                                else
                                {
                                    properHref = href2;
                                    ChangeXlink(leaf, properHref, ref result);
                                    renameCount++;
                                }
                            }
                        }
                    }
                }

            }

            // Messages are added in a fixed order: already named, invalid file type, invalid
            // status, no name, FailToLoginDms, path too long, success, then the duplicate-name
            // error.
            if (hasGuidelinesResult == true)
            {
                var guidelinesXlinkResultMessage = new RenameTitleMessage();
                guidelinesXlinkResultMessage.Title = TrsProducts.TRSeCTD.ToString();
                guidelinesXlinkResultMessage.ResourceKey = $"{nameof(AutoRename)}.LeavesAlreadyNamed";
                guidelinesXlinkResultMessage.Type = MessageType.Warning;
                guidelinesXlinkResultMessage.Message = loginfoXlinkUnchanged.ToString();
                result.Messages.Add(guidelinesXlinkResultMessage);
            }

            if (hasInvalidLeaf == true)
            {
                var invaildFileTypeResultMessage = new RenameTitleMessage();
                invaildFileTypeResultMessage.Title = TrsProducts.TRSeCTD.ToString();
                invaildFileTypeResultMessage.ResourceKey = $"{nameof(AutoRename)}.LeavesWithInvalidFileType";
                invaildFileTypeResultMessage.Type = MessageType.Warning;
                invaildFileTypeResultMessage.Message = logInvalidFileTypeLeaves.ToString();
                result.Messages.Add(invaildFileTypeResultMessage);
            }

            if (hasInvalidLeafStatus == true)
            {
                var invalidLeafStatusResultMessage = new RenameTitleMessage();
                invalidLeafStatusResultMessage.Title = TrsProducts.TRSeCTD.ToString();
                invalidLeafStatusResultMessage.ResourceKey = $"{nameof(AutoRename)}.LeafWithInvalidStatus";
                invalidLeafStatusResultMessage.Type = MessageType.Warning;
                invalidLeafStatusResultMessage.Message = logInvalidStatusLeaves.ToString();
                result.Messages.Add(invalidLeafStatusResultMessage);
            }

            if (isNoProperName == true)
            {
                var noProperNameResultMessage = new RenameTitleMessage();
                noProperNameResultMessage.Title = TrsProducts.TRSeCTD.ToString();
                noProperNameResultMessage.ResourceKey = $"{nameof(AutoRename)}.LeafWithNoName";
                noProperNameResultMessage.Type = MessageType.Warning;
                noProperNameResultMessage.Message = logLoginFailData.ToString();
                result.Messages.Add(noProperNameResultMessage);
            }

            if (hasZeroSize == true)
            {
                var zeroSizeResultMessage = new RenameTitleMessage();
                zeroSizeResultMessage.Title = TrsProducts.TRSeCTD.ToString();
                zeroSizeResultMessage.ResourceKey = $"{nameof(AutoRename)}.FailToLoginDms";
                zeroSizeResultMessage.Type = MessageType.Warning;
                zeroSizeResultMessage.Message = logZeroSizeLeaves.ToString();
                result.Messages.Add(zeroSizeResultMessage);
            }

            // exceeding maximum path length
            if (noNameExceedingPathLength.Any())
            {
                var noProperNameResultMessage = new RenameTitleMessage();
                noProperNameResultMessage.Title = TrsProducts.TRSeCTD.ToString();
                noProperNameResultMessage.ResourceKey = $"{nameof(AutoRename)}.LeavesExceedPathLength";
                // The limit is passed as a parameter, and the message body is "{0}" followed by
                // each rejected href on its own line.
                noProperNameResultMessage.Params.Add(maxHrefLength.ToString());
                noProperNameResultMessage.Type = MessageType.Warning;
                string messages = string.Join(Environment.NewLine, new[] { "{0}" }.Concat(noNameExceedingPathLength).ToArray());
                noProperNameResultMessage.Message = messages;
                result.Messages.Add(noProperNameResultMessage);
            }

            if (renameCount > 0)
            {
                var successMsg = new RenameTitleMessage();
                successMsg.Title = TrsProducts.TRSeCTD.ToString();
                // Success.Single is used for exactly one rename and Success.Multi for two or more,
                // with the count passed as a parameter.
                if (renameCount > 1)
                {
                    successMsg.ResourceKey = $"{nameof(AutoRename)}.Success.Multi";
                }
                else
                {
                    successMsg.ResourceKey = $"{nameof(AutoRename)}.Success.Single";
                }
                successMsg.Type = MessageType.Success;
                successMsg.Params.Add(renameCount.ToString());
                successMsg.Message = "{0}";
                result.Messages.Add(successMsg);
            }
            if (checkCountMessages != string.Empty)
            {
                var errorMsg = new RenameTitleMessage();
                errorMsg.Title = TrsProducts.TRSeCTD.ToString();
                errorMsg.ResourceKey = $"{nameof(AutoRename)}.LeafInvalid";
                errorMsg.Message = $"{{0}}{checkCountMessages}";
                errorMsg.Type = MessageType.Error;
                result.Messages.Add(errorMsg);
                // Leaves flagged by CheckNameOccupied are returned only when a duplicate-name
                // error was recorded.
                result.InvalidLeaves = invalidLeaves;

            }
            return result;
        }
        /// <summary>
        /// Applies one rename and everything that depends on it. The file moves need the old href,
        /// and the VLM update compares the rendition key captured before the move, so this order
        /// matters. An empty name returns without changes. result is passed by ref so VLM messages
        /// land in the caller's result.
        /// </summary>
        private void ChangeXlink(ILeafObject leaf, string newName, ref RenameTitleResult result)
        {
            if (string.IsNullOrEmpty(newName))
            {
                return;
            }
            var oldHref = leaf.HRef;

            // Folder part of the old href plus the new name, for example "m1/eu/a.pdf" with
            // "cover.pdf" gives "m1/eu/cover.pdf". GetNewHref then makes the final href from it,
            // so the result may differ from that input.
            string href = leaf.GetNewHref(oldHref.Substring(0, oldHref.LastIndexOf("/") + 1) + newName);

            if (oldHref != href)
            {
                // The audit entry is sent before the href is assigned, with the user name, leaf
                // ID, old and new hrefs. AuditAsync is not awaited, so the rename continues
                // without waiting for it.
                ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(ServiceHelper.LoginService.User.Name, leaf.ID, OperTypeEnum.Update, "AuditTrail.Leaf.Modified.3", new string[] { "XLink:Href", $"Href: {oldHref}", $"Href: {href}" }));
                leaf.HRef = href;
            }


            // Saved before the file moves so UpdateVlmForRenditionChange can tell whether moving
            // gave the leaf a new rendition key.
            long oldDmsRenditionKey = leaf.DmsRenditionKey;
            if (leaf.FileObject != null)
            {
                // Both the main file and its compiled copy are moved to the path of the new href,
                // using the old href to find them.
                this.EctdDragDrop.MoveFileToHref(leaf, oldHref);
                this.EctdDragDrop.MoveCompiledFileToHref(leaf, oldHref);
            }

            if (oldHref != href)
            {
                // The leaf row is saved only when the href actually changed. Manually-validated
                // state is then saved for the leaf and each leaf that references it, against
                // selectSub.
                leaf.UpdateDb();
                if (this.configUpdatedManuallyValidated == true)
                {
                    this.GetLeafPropertiesLogic().SaveManuallyValidatedByActionContext(leaf, this.selectSub);
                    if (leaf.ReferencedLeafs.Count > 0)
                    {
                        foreach (ILeafObject refLeaf in leaf.ReferencedLeafs)
                        {
                            this.GetLeafPropertiesLogic().SaveManuallyValidatedByActionContext(refLeaf, this.selectSub);
                            // Referencing leaf IDs go into the same list as parent folder IDs,
                            // without duplicates, so the caller receives them in
                            // ListParentLeavesId.
                            var checkFolder = this.listParentLeavesId.FindIndex(x => x == refLeaf.ID);
                            if (checkFolder < 0)
                            {
                                this.listParentLeavesId.Add(refLeaf.ID);
                            }
                        }
                    }

                }
            }

            if (leaf.FileObject != null)
            {
                leaf.FileObject.UpdateDb();
                // specificOnly is false, so the VLM update runs with parent key 0 and an empty
                // parent object name rather than scoping to this leaf.
                UpdateVlmForRenditionChange(leaf, oldDmsRenditionKey, false, ref result);
            }

            // Runs whether or not this leaf's href changed. Reference leaves return at once there.
            UpdateHrefOfReferenceLeafs(leaf);
        }
        /// <summary>
        /// Acts only when both keys are non-zero and different, so a first-time key or an unchanged
        /// key leaves links and bookmarks alone. With specificOnly the update is scoped to this
        /// leaf's ID and a name built from its submission ID.
        /// </summary>
        private void UpdateVlmForRenditionChange(ILeafObject leaf, long oldDmsRenditionKey, bool specificOnly, ref RenameTitleResult result)
        {
            // If the dmsRendition key has changed, it means that the leaf was updated so virtual links
            // and bookmarks would need to be updated for the new document.
            if (leaf.DmsRenditionKey != 0 && oldDmsRenditionKey != 0 && leaf.DmsRenditionKey != oldDmsRenditionKey)
            {
                IDmsDocument doc = leaf.FileObject;
                if (doc != null)
                {
                    bool isVLMsUpdated = false;
                    long parentKey = 0;
                    string parentObjName = string.Empty;
                    if (specificOnly)
                    {
                        parentKey = leaf.ID;
                        parentObjName = $"EXCTDXP\\SubmissionKey\\{leaf.Submission.ID}";
                    }

                    var vcmLink = CreateVcmLink();
                    var vcmBookmark = CreateVcmBookmark();

                    // If the DM item does not exist for the original file key, the links will be in an orphaned state and will require
                    // a separate fix to resolve. Until that is done, the links can't be moved with the file key has changed becasue the
                    // DestDocKeyName parameter does not exist anywhere.
                    // fix VLM update
                    if (isVLMsUpdated |
                        vcmLink.UpdateDocumentKey(oldDmsRenditionKey, leaf.DmsRenditionKey, parentKey, parentObjName) |
                        vcmLink.UpdateDestDocKeyName(oldDmsRenditionKey, leaf.DmsRenditionKey, doc.ReferencePath, parentKey, parentObjName) |
                        vcmBookmark.UpdateDocumentKey(oldDmsRenditionKey, leaf.DmsRenditionKey, parentKey, parentObjName) |
                        vcmBookmark.UpdateDestDocKeyName(oldDmsRenditionKey, leaf.DmsRenditionKey, doc.ReferencePath, parentKey, parentObjName))
                    {
                        var successMsg = new RenameTitleMessage();
                        successMsg.Title = "Virtual Link/Bookmark Updated";
                        successMsg.ResourceKey = $"{nameof(AutoRename)}.VirtualLinkBookmarkUpdated";
                        successMsg.Type = MessageType.Info;
                        successMsg.Message = "{0}";
                        result.Messages.Add(successMsg);
                    }
                }
            }
        }
        /// <summary>
        /// Reference leaves are skipped. For each leaf that references this one, the href is
        /// recomputed by GetNewHrefForReferenceLeafs, and only changed ones are set, audited and
        /// saved.
        /// </summary>
        private void UpdateHrefOfReferenceLeafs(ILeafObject leaf)
        {
            if (leaf.LeafType == LeafType.Ref)
                return;
            foreach (ILeafObject referenceLeaf in leaf.ReferencedLeafs)
            {
                string oldReferenceLeafHref = referenceLeaf.HRef;
                string newReferenceLeafHref = leaf.GetNewHrefForReferenceLeafs(leaf, referenceLeaf);
                if (oldReferenceLeafHref != newReferenceLeafHref)
                {
                    referenceLeaf.HRef = newReferenceLeafHref;

                    // The new-value text has a leading space (" Href: ") unlike the ChangeXlink
                    // entry, so audit strings from the two paths differ by that character.
                    ServiceHelper.AuditTrailService.AuditAsync(new TrsHistory(ServiceHelper.LoginService.User.Name, referenceLeaf.ID, OperTypeEnum.Update, "AuditTrail.Leaf.Modified.3", new string[] { "XLink:Href", $"Href: {oldReferenceLeafHref}", $" Href: {newReferenceLeafHref}" }));

                    referenceLeaf.UpdateDb();
                }
            }
        }
        /// <summary>
        /// Returns the file name to use, shortened to fit maxHrefLength, or null when it cannot
        /// fit. Example: "m1/eu/old.pdf" has its file name at 6, so with a limit of 64 the name may
        /// take 58 characters. An href with no folder part (position 0 or not found) returns
        /// properName unchanged.
        /// </summary>
        private string FormatHRef(string properName, string href, int maxHrefLength)
        {

            // LastIndexOf locates the current file name inside the href, and its position is the
            // length of the folder part the new name must follow.
            int fileNamePos = href.LastIndexOf(Path.GetFileName(href));
            if (fileNamePos > 0)
            {
                int fileNameLength = maxHrefLength - fileNamePos;
                if (fileNameLength <= 0)
                {
                    return null;
                }

                string splitName = (new DmsDocumentHelper()).FormatTitle(properName, fileNameLength, true);
                // If the name is over budget and FormatTitle returned it unchanged (ignoring
                // case), it could not be shortened and null is returned. Rename then lists the
                // href under LeavesExceedPathLength.
                if (properName.Length > fileNameLength && splitName.Equals(properName, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                return splitName;
            }

            return properName;
        }

        /// <summary>
        /// Builds the pattern text for a leaf: it reads the AutoRename pattern of the extension
        /// parent folder and lets the module replace its variables. Returns null when there is no
        /// such folder, no pattern, or the file type is not allowed; only the file-type case sets
        /// InvalidFileType.
        /// </summary>
        private string GetGuidelineName(ILeafObject leaf, IAutoRenameModule autoRenameModule)
        {
            InvalidFileType = false;
            var parent = leaf.GetExtentionParentFolder();
            if (parent == null)
            {
                return null;
            }
            // The test uses the file name from the current href, so the allowed list is matched
            // against the leaf's existing extension.
            if (!IsAvilableType(Path.GetFileName(leaf.HRef)))
            {
                InvalidFileType = true;
                return null;
            }

            string guidelineName = null;
            if (parent.AutoRename != null)
            {
                guidelineName = parent.AutoRename;
            }

            if (guidelineName == null)
            {
                return null;
            }

            guidelineName = autoRenameModule.ReplaceVariable(leaf, guidelineName);
            return guidelineName;
        }

        /// <summary>
        /// When the eCTD:UsePredefinedValidFileTypesForAutoRename flag is false or missing, every
        /// file type is allowed. Otherwise the file name must end with one of the configured
        /// values.
        /// </summary>
        private bool IsAvilableType(string filename)
        {
            var configuration = GetConfiguration();
            if (!configuration.GetValue<bool>("eCTD:UsePredefinedValidFileTypesForAutoRename"))
            {
                return true;
            }


            var section = configuration.GetSection("eCTD:ValidFileTypesForAutoRename").GetChildren();

            bool isAvilible = false;
            if (section != null)
            {
                foreach (var item in section)
                {
                    // EndsWith here is case-sensitive, so a ".pdf" entry accepts "a.pdf" but not
                    // "a.PDF". Entries without a value are ignored, and an empty list rejects
                    // every file.
                    if (item != null && item.Value != null && filename.EndsWith(item.Value))
                    {
                        isAvilible = true;
                        break;
                    }
                }
            }

            return isAvilible;
        }

        #region CheckPrivilege

        /// <summary>
        /// Any module other than REGIONAL is looked up among the ICH DTD infos by ICH version. When
        /// no matching info exists, the node counts as current.
        /// </summary>
        private bool IsNodeOutdatedDtd(Modules module, string region, string dtdVersion, string ichVersion)
        {
            string moduleName = (module == Modules.REGIONAL) ? "REGIONAL" : "ICH";
            switch (moduleName)
            {
                case "REGIONAL":
                    IRegionDTDInfo nodeRegionDtdInfo = TrsApplication.RegionDtdInfos.FirstOrDefault(x => x.RegionName == region && x.RegionDTDVersion == dtdVersion);
                    return (nodeRegionDtdInfo != null) ? nodeRegionDtdInfo.IsOutdatedDTD : false;

                case "ICH":
                    IIchDTDInfo nodeIchDtdInfo = TrsApplication.IchDtdInfos.FirstOrDefault(x => x.IchDTDVersion == ichVersion);
                    return (nodeIchDtdInfo != null) ? nodeIchDtdInfo.IsOutDateDtd : false;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Requires READ or READPLUS and, for the five listed modules, that module's own read
        /// right. For example, a REGIONAL node with READ but no REGIONALREAD is denied. Any other
        /// module needs only the general right.
        /// </summary>
        private bool HasPrivilegeOnModule(Modules module, IPrivileges priv)
        {
            bool access = priv.GetPrivilege(AccessPrivileges.READ) || priv.GetPrivilege(AccessPrivileges.READPLUS);
            switch (module)
            {
                case Modules.REGIONAL:
                    access = access && priv.GetPrivilege(AccessPrivileges.REGIONALREAD);
                    break;
                case Modules.ICH:
                    access = access && priv.GetPrivilege(AccessPrivileges.ICHREAD);
                    break;
                case Modules.WORKING:
                    access = access && priv.GetPrivilege(AccessPrivileges.WORKINGREAD);
                    break;
                case Modules.MEETING:
                    access = access && priv.GetPrivilege(AccessPrivileges.MEETINGREAD);
                    break;
                case Modules.MISCELLANEOUS:
                    access = access && priv.GetPrivilege(AccessPrivileges.MISCREAD);
                    break;
            }

            return access;
        }
        #endregion

        /// <summary>
        /// Drops the cached dependencies and their factories, disposing the service helper and
        /// drag-drop objects only if they were created. The lazy properties then return null, so
        /// the instance cannot run again.
        /// </summary>
        public void Dispose()
        {
            _trsApplication = null;
            GetTrsApplication = null;
            _frameworkCommonLogic = null;
            GetFrameworkCommonLogic = null;
            _serviceHelper?.Dispose();
            GetServiceHelper = null;
            this.CreateVcmLink = null;
            this.CreateVcmBookmark = null;
            _ectdDragDrop?.Dispose();
            GetEctdDragDrop = null;
        }
    }
}
