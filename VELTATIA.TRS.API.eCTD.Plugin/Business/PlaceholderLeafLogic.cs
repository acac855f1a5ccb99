/*
 * Creates placeholder leaves in eCTD submission folders and decides whether placeholder creation
 * is enabled for a folder. CreatePlaceholderLeaf validates the input with ValidateControls,
 * resolves the tree node and the submission, and lets the region's dialog logic combine the folder
 * path. It rejects duplicate file names, then has the region or ICH package's placeholder object
 * add the leaf, audits it, inserts it into the folder and returns the folder id.
 * CreatePlaceholderLeaves repeats these steps for each model. The _fileName field is shared state:
 * it must be set before IsDuplicateFileName reads it. IsEnabledForFolder chains the DTD, status,
 * lock, primary-submission and privilege checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.ICH.Package.Logic;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Win;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using VELTATIA.TRS.eCTD.Placeholder.Interface;
using Unity;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Data.Domain;
using System.IO;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
using Path = VELTATIA.TRS.Common.Win.IO.Path;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class PlaceholderLeafLogic : IDisposable
    {
        [Dependency]
        public Lazy<VELTATIA.TRS.Common.Package.Interface.ITrsApplication> TrsApplication { get; set; }

        [Dependency]
        public Lazy<Application> ApplicationLogic { get; set; }

        [Dependency]
        public Lazy<ApplicationExplorer> ApplicationExplorerLogic { get; set; }

        [Dependency]
        public Func<IServiceHelper> ServiceHelper { get; set; }

        [Dependency]
        public Func<IAuditTrailManager> GetAuditTrailService { get; set; }

        private IAuditTrailManager _auditTrailService;
        /// <summary>
        /// Creates the audit trail manager on first read from the injected factory, timing the
        /// call, and caches it. If the factory is cleared by Dispose before the first read, this
        /// returns null from then on.
        /// </summary>
        public IAuditTrailManager AuditTrailService
        {
            get
            {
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

        [Dependency]
        public Lazy<EctdFrameworkCommon> EctdFrameworkCommonLogic { get; set; }

        [Dependency]
        public Func<LockSectionBusiness> GetLockSectionBusiness { get; set; }
        private LockSectionBusiness _lockSectionBusiness;
        /// <summary>
        /// Lazily created from the injected factory and cached. IsEnabledForFolder uses it for the
        /// lock check, and it is null when no factory was injected.
        /// </summary>
        protected LockSectionBusiness LockSectionBusiness
        {
            get
            {
                if (_lockSectionBusiness == null && GetLockSectionBusiness != null)
                {
                    _lockSectionBusiness = GetLockSectionBusiness();
                }
                return _lockSectionBusiness;
            }
        }

        // Member variable to hold the file name, while checking for duplicates
        private string _fileName = string.Empty;

        public PlaceholderLeafLogic()
        {
            
        }

        /// <summary>
        /// True when a placeholder or refactor leaf in the folder has the file name held in
        /// _fileName. The comparison is ordinal and ignores case, and leaves of other types never
        /// count as duplicates.
        /// </summary>
        private bool IsDuplicateFileName(EctdTreeNode node)
        {
            // Only the file-name part of each HRef is compared: an HRef such as "docs/Report.PDF"
            // matches a _fileName of "report.pdf".
            foreach (ILeafObject objLeaf in node.FolderObject.Leaves)
            {
                if ((objLeaf.LeafType == LeafType.PLACEHOLDER || objLeaf.LeafType == LeafType.REFACTOR) && string.Equals(Path.GetFileName(objLeaf.HRef), _fileName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns "" when all inputs pass, otherwise "field|message" for the first failure in the
        /// order title, folder path, file name. When formatting only changed the file name, it
        /// returns three parts, "eCTDXPress|message|formattedName". The caller treats that as a
        /// warning and continues with the third part.
        /// </summary>
        private string ValidateControls(string title, string folderPath, string fileName)
        {
            DmsDocumentHelper dmsDocumentHelper = new DmsDocumentHelper();

            string errorMessage = "";

            string formattedTitle = dmsDocumentHelper.FormatTitle(title, 512, false);
            if (formattedTitle.Trim().Length == 0)
            {
                errorMessage = "title|Title is Invalid";
            }
            else
            {
                errorMessage = "";
            }
            if (errorMessage.Length > 0)
            {
                return errorMessage;
            }

            formattedTitle = folderPath;
            // The folder path is only checked for being empty. It is not formatted, and it is
            // combined with the template path later by the caller.
            if (formattedTitle.Length == 0)
            {
                errorMessage = "folderpath|Folder path is Invalid";
            }
            else
            {
                errorMessage = "";
            }
            if (errorMessage.Length > 0)
            {
                return errorMessage;
            }

            string fileExtension = Path.GetExtension(fileName);
            // True when the last dot is exactly where the extension from Path.GetExtension starts.
            // For example, if "a.pdf" yields ".pdf", the last dot is at 1 and 5 - 4 = 1. The flag
            // is passed to FormatTitle for the file name.
            bool appendExtn = (fileName.LastIndexOf(".") == (fileName.Length - fileExtension.Length)) ? true : false;
            formattedTitle = dmsDocumentHelper.FormatTitle(fileName, 64, appendExtn);
            if (formattedTitle.Trim().Length == 0)
            {
                errorMessage = "fileName|File name is Invalid";
            }
            else if (formattedTitle.Trim() != fileName)
            {
                // The trimmed, formatted name is carried only inside the returned message. The
                // caller reads it back from the third part.
                fileName = formattedTitle.Trim();
                errorMessage = "eCTDXPress|The file name is formatted according to ICH Guidelines|" + fileName;
            }

            return errorMessage;
        }

        

        /// <summary>
        /// Looks up the region package for the submission's region and version. It returns null
        /// when no package is found (logged) or when the package's regional DTD is not a
        /// ClientRegionDtd. Callers then keep the folder path unchanged.
        /// </summary>
        private PlaceHolderDlgLogic PlaceHolderDialogLogic(ISubmission submission)
        {
            IClientMefPackage regionPackage = TrsApplication.Value.FindRegionMefPackage(submission.Region, submission.Version) as IClientMefPackage;
            if (regionPackage != null)
            {
                return (regionPackage.EctdRegionDtd as ClientRegionDtd)?.PlaceHolderDialogLogic();
            }
            else
            {
                Log.Error($"Target Dialog Logic regional DTD MEF Package not found. [{submission.Region}-{submission.Version}]");
                return null;
            }
        }

        /// <summary>
        /// REGIONAL modules are checked against the region DTD info matching both region name and
        /// DTD version. Every other module is checked against the ICH DTD info for the ICH version.
        /// An unknown DTD counts as not outdated.
        /// </summary>
        private bool IsNodeOutdatedDtd(Modules module, string region, string dtdVersion, string ichVersion)
        {
            switch (module == Modules.REGIONAL ? "REGIONAL" : "ICH")
            {
                case "REGIONAL":
                    IRegionDTDInfo regionDTDObject = (TrsApplication.Value).RegionDtdInfos
                    .FirstOrDefault(x => x.RegionName == region && x.RegionDTDVersion == dtdVersion);
                    if (regionDTDObject == null)
                    {
                        return false;
                    }
                    return regionDTDObject.IsOutdatedDTD;

                case "ICH":
                    IIchDTDInfo ichDTDObject = (TrsApplication.Value).IchDtdInfos.FirstOrDefault(x => x.IchDTDVersion == ichVersion);
                    if (ichDTDObject == null)
                    {
                        return false;
                    }
                    return ichDTDObject.IsOutDateDtd;
                default:
                    return false;
            }
        }

        private bool HasPrivilegeOnModule(Modules module, IPrivileges priv)
        {
            // Non-short-circuit | and & are used, so every GetPrivilege call runs. CREATE or
            // MODIFY is required. For M1 to M5 the matching module privilege is also required,
            // while any other module needs only CREATE or MODIFY. Example: CREATE true, MODIFY
            // false and M3 false gives false for M3.
            bool bPrivilege = priv.GetPrivilege(AccessPrivileges.CREATE) | priv.GetPrivilege(AccessPrivileges.MODIFY);
            switch (module)
            {
                case Modules.M1:
                    bPrivilege = bPrivilege & priv.GetPrivilege((AccessPrivileges.M1));
                    break;
                case Modules.M2:
                    bPrivilege = bPrivilege & priv.GetPrivilege(AccessPrivileges.M2);
                    break;
                case Modules.M3:
                    bPrivilege = bPrivilege & priv.GetPrivilege(AccessPrivileges.M3);
                    break;
                case Modules.M4:
                    bPrivilege = bPrivilege & priv.GetPrivilege(AccessPrivileges.M4);
                    break;
                case Modules.M5:
                    bPrivilege = bPrivilege & priv.GetPrivilege(AccessPrivileges.M5);
                    break;
            }
            return bPrivilege;
        }

        /// <summary>
        /// An errorMessage of "" means plain success. A message with the "eCTDXPress" prefix means
        /// the leaf was created under the reformatted name. Any other message means nothing was
        /// created. folderId is set only when the target folder converts to a folder node.
        /// </summary>
        public async Task<PlaceholderLeafResult> CreatePlaceholderLeaf(string title, string folderPath, string fileName, long applicationId, long submissionId, long leafId)
        {
            PlaceholderLeafResult placeholderResult = new PlaceholderLeafResult();
            placeholderResult.errorMessage = "";
            string validateResult = ValidateControls(title, folderPath, fileName);
            if (!string.IsNullOrEmpty(validateResult))
            {
                placeholderResult.errorMessage = validateResult;
                // Only the formatting warning lets creation go on. The warning stays in
                // errorMessage, so the caller sees it alongside the created leaf.
                if (validateResult.Split('|')[0] != "eCTDXPress")
                {
                    return placeholderResult;
                }
                fileName = validateResult.Split('|')[2];
            }

            var node = ApplicationExplorerLogic.Value.GetEctdNode(applicationId, submissionId, leafId);
            // A leaf node cannot hold another leaf, so the request is refused before any lookups.
            if (node.IsLeaf)
            {
                placeholderResult.errorMessage = "isLeaf| node selected is leaf";
                return placeholderResult;
            }

            var application = await ApplicationLogic.Value.GetApplication(applicationId);
            ISubmission selectedSubmission = application.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == submissionId);

            PlaceHolderDlgLogic placeHolderDlgLogic = PlaceHolderDialogLogic(selectedSubmission);
            // Without the region dialog logic, the caller's folder path is used as given.
            folderPath = placeHolderDlgLogic != null ? placeHolderDlgLogic.CombineFolderPath(folderPath, node.FolderObject.TemplateNodeID) : folderPath;

            // This must run before IsDuplicateFileName, which compares folder leaves against this
            // field rather than against a parameter.
            _fileName = fileName.Length == 0 ? string.Empty : fileName;
            ILeafObject newLeaf = null;

            // The comparison ignores case, which matters because the name is stored lower-cased
            // further down.
            if (IsDuplicateFileName(node))
            {
                string errMsg = "duplicate|" + "'" + _fileName + "' already exists.";
                placeholderResult.errorMessage = errMsg;
                return placeholderResult;;
            }
            ICommon common = null;
            // Regional folders use the region package of the folder's submission. Every other
            // module uses the ICH package for the submission's ICH version.
            if (node.FolderObject.Module == Modules.REGIONAL)
            {
                common = (TrsApplication.Value.FindRegionMefPackage(node.FolderObject.Submission.RegionType, node.FolderObject.Submission.RegionVersion) as VELTATIA.TRS.Common.Region.Core.Package.Logic.ClientMefPackage).PlaceHolderCommon;
            }
            else
            {
                common = (TrsApplication.Value.FindIchMefPackage(node.FolderObject.Submission.IchVersion) as VELTATIA.TRS.Common.ICH.Package.Logic.ClientMefPackage).PlaceHolderCommon;
            }
            // The file name is stored lower-cased, and the audit entry also records it
            // lower-cased.
            newLeaf = common.AddNewleaf(title, folderPath, _fileName.ToLower(), node.FolderObject);
            var folderName = EctdFrameworkCommonLogic.Value.GetFolderNameForAuditTrail(node.FolderObject);

            // AuditAsync is not awaited, so the method returns without waiting for the audit entry
            // to be written.
            ServiceHelper().AuditTrailService.AuditAsync(new TrsHistory(newLeaf.ID, 4, "AuditTrail.PlaceholderLeaf.Created.3", new string[] { title, fileName.ToLower(), folderName }));
            // The leaf is inserted into the node's folder object only when the node's Tag is a
            // folder. The node text is refreshed either way.
            var targetFolder = node.Tag as IFolderObject;
            if (targetFolder != null)
            {
                targetFolder.InsertLeaf(newLeaf);
            }
            node.RefreshNodeText(true);
            FolderNode folderNode = this.ApplicationExplorerLogic.Value.Convert2FolderNodePlaceholderModel(targetFolder);
            if (folderNode != null)
            {
                placeholderResult.folderId = folderNode.Id;
            }
            return placeholderResult;
        }

        /// <summary>
        /// Runs the same steps as CreatePlaceholderLeaf for each model, but without
        /// ValidateControls or the duplicate check. It writes the combined path back into each
        /// model's folderPath. The first leaf node stops the loop, and leaves created before it
        /// remain. folderId ends up as that of the last converted folder, and an empty list returns
        /// "" with no folderId.
        /// </summary>
        public async Task<PlaceholderLeafResult> CreatePlaceholderLeaves(List<PlaceholderLeafModel> placholderLeafParams)
        {
            PlaceholderLeafResult placeholderResult = new PlaceholderLeafResult();
            placeholderResult.errorMessage = "";
            foreach (PlaceholderLeafModel p in placholderLeafParams)
            {
                var node = ApplicationExplorerLogic.Value.GetEctdNode(p.applicationId, p.submissionId, p.leafId);
                if (node.IsLeaf)
                {
                    placeholderResult.errorMessage = "isLeaf| node selected is leaf";
                    return placeholderResult;
                }

                var application = await ApplicationLogic.Value.GetApplication(p.applicationId);
                ISubmission selectedSubmission = application.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == p.submissionId);

                PlaceHolderDlgLogic placeHolderDlgLogic = PlaceHolderDialogLogic(selectedSubmission);
                p.folderPath = placeHolderDlgLogic != null ? placeHolderDlgLogic.CombineFolderPath(p.folderPath, node.FolderObject.TemplateNodeID) : p.folderPath;

                _fileName = p.fileName.Length == 0 ? string.Empty : p.fileName;
                ILeafObject newLeaf = null;
                ICommon common = null;
                if (node.FolderObject.Module == Modules.REGIONAL)
                {
                    common = (TrsApplication.Value.FindRegionMefPackage(node.FolderObject.Submission.RegionType, node.FolderObject.Submission.RegionVersion) as VELTATIA.TRS.Common.Region.Core.Package.Logic.ClientMefPackage).PlaceHolderCommon;
                }
                else
                {
                    common = (TrsApplication.Value.FindIchMefPackage(node.FolderObject.Submission.IchVersion) as VELTATIA.TRS.Common.ICH.Package.Logic.ClientMefPackage).PlaceHolderCommon;
                }

                newLeaf = common.AddNewleaf(p.title, p.folderPath, _fileName.ToLower(), node.FolderObject);
                var folderName = EctdFrameworkCommonLogic.Value.GetFolderNameForAuditTrail(node.FolderObject);

                ServiceHelper().AuditTrailService.AuditAsync(new TrsHistory(newLeaf.ID, 4, "AuditTrail.PlaceholderLeaf.Created.3", new string[] { p.title, p.fileName.ToLower(), folderName }));
                var targetFolder = node.Tag as IFolderObject;
                if (targetFolder != null)
                {
                    targetFolder.InsertLeaf(newLeaf);
                }
                node.RefreshNodeText(true);
                FolderNode folderNode = this.ApplicationExplorerLogic.Value.Convert2FolderNodePlaceholderModel(targetFolder);
                if (folderNode != null)
                {
                    placeholderResult.folderId = folderNode.Id;
                }
            }
            return placeholderResult;
        }

        /// <summary>
        /// Returns true only when every check passes in this order: the submission exists and has
        /// privileges, the folder exists, its DTD is not outdated, its status is NONE, and it is
        /// not locked by another user. The region package must also exist and accept the submission
        /// as primary, the module privileges must hold, and the folder must accept leaves.
        /// </summary>
        public bool IsEnabledForFolder(IEctdApplication application, long subId, long folderKey, IEnumerable<FolderNodeLock> folderNodeLocks)
        {
            var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(s => s.ID == subId);

            if (submission == null)
            {
                return false;
            }

            var priv = submission?.Privileges;
            if (priv == null)
            {
                return false;
            }

            IFolderObject folderObject = application.GetFolderObject(submission, folderKey);
            if (folderObject == null)
            {
                return false;
            }

            if (IsNodeOutdatedDtd(folderObject.Module, submission.Region, submission.Version, submission.IchVersion))
            {
                return false;
            }

            if (folderObject.FolderNodeStatus != FolderStatus.NONE)
            {
                return false;
            }
            if (this.LockSectionBusiness.IsSectionLockedByAnotherUser(new List<long> { folderObject.ID }))
            {
                return false;
            }

            IClientMefPackage regionPackage = TrsApplication.Value.FindRegionMefPackage(submission.Region, submission.Version) as IClientMefPackage;
            // When EctdPrimarySubmissionLogic is null, the ?. result is null rather than false, so
            // the primary-submission check passes.
            if (regionPackage == null || regionPackage.EctdPrimarySubmissionLogic?.IsPrimarySubmission(submission) == false)
            {
                return false;
            }

            return HasPrivilegeOnModule(folderObject.Module, priv)
                && folderObject.CanHaveLeaf;
        }

        /// <summary>
        /// Only the factories are cleared. An audit trail manager that was already cached is still
        /// returned by AuditTrailService.
        /// </summary>
        public void Dispose()
        {
            GetAuditTrailService = null;
            ServiceHelper = null;
        }

        #region Variables

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
