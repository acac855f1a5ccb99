/*
 * Decides whether the two "delete all placeholders" commands, for one folder or a whole
 * submission, may run, and carries them out. Both command methods load the application, pick the
 * leaves to process and hand them to DeleteAllPlaceHolders, which deletes disposed and TBD
 * placeholder leaves from the database and from their parent folders, writing an audit entry for
 * each. The result gathers an Error, Info or Success message for the caller. The IsEnabled methods
 * run an ordered chain of checks on status, locking, DTD, primary submission and privileges,
 * returning false at the first failure. Injected factories are used lazily, and some results are
 * cached in fields that Dispose clears.
 */
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.FirstDoc.Services;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.API.eCTD.Plugin.Models;

using CommandType = System.Data.CommandType;

using Unity;
using log4net;
using VELTATIA.TRS.Common.Security.Interface;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
using IPrimarySubmissionLogic = VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands.IPrimarySubmissionLogic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Unity fills the [Dependency] properties after construction. The Lazy and Func wrappers put
    /// off building each service until a method first needs it.
    /// </summary>
    public class PlaceholderDeleteAllLogic
    {
        #region [Logger And Properties]

        /// <summary>
        /// The LOG4Net Logger instance. We use this to perform logging.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

     

        /// <summary>
        /// Supplies the region and ICH DTD info tables and the region MEF packages that the enable
        /// checks look up.
        /// </summary>
        [Dependency]
        public Lazy<ITrsApplication> TrsApplication { get; set; }

        /// <summary>
        /// Gets or sets the Get Application
        /// </summary>
        [Dependency]
        public Lazy<Application> GetApplication { get; set; }

        /// <summary>
        /// Gets or sets the ApplicationExplorer
        /// </summary>
        [Dependency]
        public Lazy<ApplicationExplorer> ApplicationExplorerLogic { get; set; }
        /// <summary>
        /// Gets or sets the SubmissionStatusLogic
        /// </summary>
        private SubmissionStatus _submissionStatusBusiness;

        /// <summary>
        /// Lazy instantiated Get submission status business object.
        /// </summary>
        [Dependency]
        public Func<SubmissionStatus> GetSubmissionStatusBusiness { get; set; }

        /// <summary>
        /// Builds the submission status service from its factory on first read and caches it. It
        /// returns null if no factory was injected.
        /// </summary>
        protected SubmissionStatus SubmissionStatusBusiness
        {
            get
            {
                // If the factory returns null, nothing is cached, so the next read calls the
                // factory again.
                if (_submissionStatusBusiness == null && GetSubmissionStatusBusiness != null)
                {
                    _submissionStatusBusiness = GetSubmissionStatusBusiness();
                }
                return _submissionStatusBusiness;
            }
        }

        /// <summary>
        /// Factory function that supplies an instance of IServiceHelper.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Cached result of GetServiceHelper. Dispose sets it back to null.
        /// </summary>
        private IServiceHelper _serviceHelper;

        /// <summary>
        /// Gets the IServiceHelper instance, created on first use from GetServiceHelper.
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

        /// <summary>
        /// Cached result of GetCustomStatusService. Dispose clears it together with the factory.
        /// </summary>
        private ICustomStatus _customStatusService;
        /// <summary>
        /// Gets the Factory function that supplies an instance of ICustomStatus
        /// </summary>
        [Dependency]
        public Func<ICustomStatus> GetCustomStatusService { get; set; }

        /// <summary>
        /// Gets the ICustomStatus instance
        /// </summary>
        public ICustomStatus CustomStatusService {
            get
            {
                if (_customStatusService == null && GetCustomStatusService != null)
                {
                    _customStatusService = GetCustomStatusService();
                }
                return _customStatusService;
            }
        }
        #endregion[Logger And Properties]

        /// <summary>
        /// Delete all placeholder from application explorer grid
        /// </summary>
        public bool DeleteAllPlaceHolders(LeafObjectCollection leaves, IFolderObject folder, out bool allFilesDeleted)
        {
            // Set to true once any leaf, including a referenced leaf, is deleted. It is returned
            // even when an exception stops the loop partway, so true together with allFilesDeleted
            // false can mean a partial deletion.
            var leafDeleted = false;
            try
            {
               

                // Overwritten for each deleted leaf and passed as arguments to its audit entry.
                string title = string.Empty;
                string unit = string.Empty;
                string fileName = string.Empty;
                var startTime = DateTime.Now;
                // Cleared only when a leaf is skipped for a review state. Leaves of other types,
                // and TBD leaves kept because their ELNEREN has content, do not clear it. An empty
                // collection leaves it true.
                allFilesDeleted = true;


                foreach (ILeafObject currentLeaf in leaves)
                {
                    // For the folder command a folder is passed in, and its status gates every
                    // leaf. For the submission command folder is null, so each leaf's own parent
                    // folder is checked instead. Example: a folder in FinalReview holding five
                    // placeholders has none deleted, the method returns false, and allFilesDeleted
                    // is false.
                    if (folder != null)
                    {
                        if (folder.FolderNodeStatus == FolderStatus.PendingReview || folder.FolderNodeStatus == FolderStatus.InitialCompare
                          || folder.FolderNodeStatus == FolderStatus.FinalReview)
                        {
                            allFilesDeleted = false;
                            continue;
                        }
                    }
                    else
                    {
                        if (currentLeaf.ParentFolder.FolderNodeStatus == FolderStatus.PendingReview || currentLeaf.ParentFolder.FolderNodeStatus == FolderStatus.InitialCompare
                           || currentLeaf.ParentFolder.FolderNodeStatus == FolderStatus.FinalReview)
                        {
                            allFilesDeleted = false;
                            continue;
                        }
                    }

                    // Leaf-level review states skip only this leaf, even when its folder is Open.
                    if (currentLeaf.LeafNodeStatus == LeafStatus.PendingReview || currentLeaf.LeafNodeStatus == LeafStatus.InitialCompare
                          || currentLeaf.LeafNodeStatus == LeafStatus.FinalReview)
                    {
                        allFilesDeleted = false;
                        continue;
                    }

                    // Only these two placeholder types are deleted. Every other leaf is passed
                    // over.
                    if (currentLeaf.LeafType == LeafType.DisposedPlaceholder || currentLeaf.LeafType == LeafType.TbdPlaceholder)
                    {
                     
                        // A TBD placeholder is kept when its ELNEREN root holds any element,
                        // copied-forward element or non-placeholder leaf. When GetElneren returns
                        // null, the leaf is deleted.
                        if (currentLeaf.LeafType == LeafType.TbdPlaceholder)
                        {
                            // CreateElneren builds an ELNEREN object for the leaf's submission.
                            // GetElneren then resolves the one tied to this particular leaf.
                            IElneren elneren = ApplicationExplorerLogic.Value.CreateElneren(currentLeaf.Submission);
                            elneren = elneren.GetElneren(currentLeaf);
                            if (elneren != null)
                            {
                                var isNested = false;
                                // Stops at the first qualifying leaf. A root whose leaves are all
                                // placeholders of other types lets the deletion go ahead.
                                foreach (ILeafObject item in elneren.NodeGroup.RootFolder.GetLeafNodes())
                                {
                                    if (item.LeafType == LeafType.ElementCopiedForward || item.LeafType == LeafType.Element || !item.IsPlaceholder)
                                    {
                                        isNested = true;
                                        break;
                                    }

                                }
                                // This skips the outer leaf, so the TBD leaf and all of its
                                // referenced leaves stay in place.
                                if (isNested)
                                {
                                    continue;
                                }
                              
                            }

                        }
                        // Referenced placeholders are removed before the leaf that references
                        // them. Each one gets its own audit entry.
                        if (currentLeaf.ReferencedLeafs.Count > 0)
                        {
                            foreach (ILeafObject referenceLeaf in currentLeaf.ReferencedLeafs)
                            {
                                if (referenceLeaf.LeafType == LeafType.DisposedPlaceholder || referenceLeaf.LeafType == LeafType.TbdPlaceholder)
                                {
                                    if (referenceLeaf.LeafNodeStatus == LeafStatus.PendingReview || referenceLeaf.LeafNodeStatus == LeafStatus.InitialCompare
                                          || referenceLeaf.LeafNodeStatus == LeafStatus.FinalReview)
                                    {
                                        allFilesDeleted = false;
                                        // This continue moves only the inner loop forward. The
                                        // referenced leaf in review stays, but the current leaf is
                                        // still deleted after the loop ends.
                                        continue;
                                    }

                                    title = referenceLeaf.Title;
                                    fileName = referenceLeaf.Name;
                                    unit = referenceLeaf.ParentFolder.Name;

                                    referenceLeaf.DeleteDb();

                                    // Quotes the path application name/submission name/href, for
                                    // example 'App1/0003/m1/cover.pdf'.
                                    var auditDetail = $"\'{referenceLeaf.Submission.Application.Name}/{referenceLeaf.Submission.Name}/{referenceLeaf.HRef}\'";

                                    // The resource key receives four arguments: the parent folder
                                    // name, the file name, the leaf ID and the quoted path.
                                    this.GetServiceHelper().AuditTrailService.Audit(new TrsHistory(referenceLeaf.ID, 4,
                                        "AuditTrail.ReferenceLeaf.Removed.4", new string[] { unit, fileName, referenceLeaf.LeafID, auditDetail }));

                                    leafDeleted = true;
                                    // The database row is deleted before the leaf is detached from
                                    // its folder. If DeleteDb throws, the leaf stays in the
                                    // in-memory tree and the catch below reports a partial
                                    // deletion.
                                    referenceLeaf.ParentFolder.RemoveLeaf(referenceLeaf);
                                }
                            }
                        }

                        title = currentLeaf.Title;
                        fileName = currentLeaf.Name;

                        unit = currentLeaf.ParentFolder.Name;

                        currentLeaf.DeleteDb();

                        // Unlike the referenced-leaf entry, this one passes title, file name and
                        // parent folder name.
                        this.GetServiceHelper().AuditTrailService.Audit(new TrsHistory(currentLeaf.ID, 4,
                            "AuditTrail.PlaceholderLeaf.Removed.3", new string[] { title, fileName, unit }));

                        leafDeleted = true;
                        currentLeaf.ParentFolder.RemoveLeaf(currentLeaf);
                    }
                }

                var end = DateTime.Now;
                end.Subtract(startTime);

            }
            catch (Exception exception)
            {
                // Any exception ends the whole loop. Leaves already deleted stay deleted, and
                // allFilesDeleted is forced to false so the caller adds its Info message.
                Log.Error(@"DeleteAllPlaceHolders not all file deleted", exception);
                allFilesDeleted = false;
            }
            return leafDeleted;
        }

        /// <summary>
        /// REGIONAL modules are matched on region name plus regional DTD version. Every other
        /// module is treated as ICH and matched on the ICH version alone. A missing table entry
        /// counts as not outdated. Example: a MED_DRA folder takes the ICH branch.
        /// </summary>
        private bool IsNodeOutdatedDtd(Modules module, string region, string dtdVersion, string ichVersion)
        {
            switch (module == Modules.REGIONAL ? "REGIONAL" : "ICH")
            {
                case "REGIONAL":
                    var regionDtdInfo = TrsApplication.Value.RegionDtdInfos.FirstOrDefault(x => x.RegionName == region && x.RegionDTDVersion == dtdVersion);
                    if (regionDtdInfo == null)
                    {
                        return false;
                    }

                    return regionDtdInfo.IsOutdatedDTD;
                case "ICH":
                    var ichDTDInfo = TrsApplication.Value.IchDtdInfos.FirstOrDefault(x => x.IchDTDVersion == ichVersion);
                    if (ichDTDInfo == null)
                    {
                        return false;
                    }

                    return ichDTDInfo.IsOutDateDtd;
            }

            return false;
        }
        /// <summary>
        /// Maps each module to one privilege. Any module value outside these five yields false,
        /// which disables the folder command.
        /// </summary>
        private bool HasPrivilegeOnModule(Modules module, IPrivileges priv)
        {
            var hasPrivilege = false;
            switch (module)
            {
                case Modules.REGIONAL:
                    hasPrivilege = priv.GetPrivilege(AccessPrivileges.Regional);
                    break;
                case Modules.MED_DRA:
                    hasPrivilege = priv.GetPrivilege(AccessPrivileges.MedDRA);
                    break;
                case Modules.WHO_DRUG:
                    hasPrivilege = priv.GetPrivilege(AccessPrivileges.WHO);
                    break;
                case Modules.ATC:
                    hasPrivilege = priv.GetPrivilege(AccessPrivileges.ATC);
                    break;
                case Modules.UCUM:
                    hasPrivilege = priv.GetPrivilege(AccessPrivileges.UCUM);
                    break;
            }

            return hasPrivilege;
        }

        /// <summary>
        /// Reads the "Finalized" entry of the "SubmissionStatus" config section and resolves it as
        /// a custom status of type "Submission Status". The submission counts as finalized only
        /// when that status ID equals sub.Status. A missing config entry or an unknown status means
        /// not finalized.
        /// </summary>
        private bool IsSubmissionStatusFinalized(ISubmission sub)
        {
            NameValueCollection options = new ConfigurationHelper().GetConfigCollection("SubmissionStatus");

            var finalizedStatus = string.Empty;

            if (options != null)
            {
                finalizedStatus = options.Get("Finalized");
            }

            if (StringHelper.IsNullOrEmpty(finalizedStatus, true))
            {
                return false;
            }

            // Calls the factory directly rather than reading the cached CustomStatusService
            // property.
            var status = GetCustomStatusService().GetCustomStatus(finalizedStatus, "Submission Status");

            if (status == null)
            {
                return false;
            }

            if (status.ID == sub.Status)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks run in this order: submission by ID, privileges, folder by key, outdated DTD,
        /// folder Open, section lock, primary submission, module privilege. The first failure
        /// returns false.
        /// </summary>
        public bool IsEnabledDeleteFolderPlaceHoldersCommand(IEctdApplication application, long subId, long folderKey, IEnumerable<FolderNodeLock> folderNodeLocks)
        {
            var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == subId);
            if (submission == null)
            {
                return false;
            }

            var privileges = submission?.Privileges;
            if (privileges == null)
            {
                return false;
            }

            var folder = application.GetFolderObject(submission, folderKey);
            if (folder == null)
            {
                return false;
            }

            if (IsNodeOutdatedDtd(folder.Module, submission.Region, submission.Version, submission.IchVersion))
            {
                return false;
            }

            if (folder.FolderNodeStatus != FolderStatus.Open)
            {
                return false;
            }

            var ectdTreeNode = ApplicationExplorerLogic.Value.GetEctdNode(application.ID, subId, folderKey, false);

            if (SubmissionStatusBusiness.IsSectionLockedEditByAnotherUser(ectdTreeNode))
            {
                return false; ;
            }
            var publicHelper = (IClientMefPackage)TrsApplication.Value.FindRegionMefPackage(submission.Region, submission.Version);


            // When the package has no primary-submission logic, the ?. gives null. In C#, null ==
            // false is false, so the check passes and only an explicit false blocks the command.
            var primSubCondition = publicHelper.EctdPrimarySubmissionLogic?.IsPrimarySubmission(submission);

            if (primSubCondition == false)
            {
                return false;
            }

            // Once every earlier check has passed, the answer rests only on the privilege for the
            // folder's own module.
            return HasPrivilegeOnModule(folder.Module, privileges);
        }

        /// <summary>
        /// Convert.ToInt32 turns a null string into 0 and throws FormatException on text that is
        /// not numeric.
        /// </summary>
        public bool IsEnabledDeleteSubmissionPlaceholdersCommand(IEctdApplication application, string selectedSubmissionNumber)
        {
            if (application == null || !application.IsOpen())
            {
                return false;
            }
            var submission = application.GetSubmission(Convert.ToInt32(selectedSubmissionNumber));

            var privileges = submission?.Privileges;
            if (privileges == null)
            {
                return false;
            }

            // A submission whose status matches the configured Finalized status cannot have its
            // placeholders deleted.
            if (IsSubmissionStatusFinalized(submission))
            {
                return false;
            }

            var publicHelper = (IClientMefPackage)TrsApplication.Value.FindRegionMefPackage(submission.Region, submission.Version);


            // Same null rule as the folder check: only an explicit false from IsPrimarySubmission
            // disables the command.
            var primSubCondition = publicHelper.EctdPrimarySubmissionLogic?.IsPrimarySubmission(submission);

            if (primSubCondition == false)
            {
                return false;
            }

            // Requires Open or Edit, plus all five module privileges. A user who lacks only UCUM
            // gets false, although that user could still pass the folder check on a REGIONAL
            // folder.
            var isOpen = (privileges != null && (privileges.GetPrivilege(AccessPrivileges.Open) || privileges.GetPrivilege(AccessPrivileges.Edit)));
            var hasPrivilege = (privileges != null && (privileges.GetPrivilege(AccessPrivileges.Regional) && privileges.GetPrivilege(AccessPrivileges.MedDRA) && privileges.GetPrivilege(AccessPrivileges.WHO) &&
                                    privileges.GetPrivilege(AccessPrivileges.ATC) && privileges.GetPrivilege(AccessPrivileges.UCUM)));

            return isOpen && hasPrivilege;
        }

     
        /// <summary>
        /// A missing node or folder returns a single Error message and deletes nothing. An empty
        /// folder skips deletion, leaving IsLeavesDeleted at its default and allFilesDeleted true.
        /// Success is appended in every other case, after any Info. Example: three placeholders,
        /// one in PendingReview, give IsLeavesDeleted true and the messages Info then Success.
        /// </summary>
        public async Task<PlaceholderDeleteAllResult> DeleteFolderPlaceholdersCommand(long applicationKey,long submissionId, long folderId, string infoMessage, string errorMessage)
        {
           var application = await GetApplication.Value.GetApplication(applicationKey, true, null);

            EctdTreeNode ectdTreeNode = ApplicationExplorerLogic.Value.GetEctdNode(applicationKey, submissionId, folderId, false);

            var result = new PlaceholderDeleteAllResult();
            if (ectdTreeNode == null || ectdTreeNode.FolderObject == null)
            {
                result.Messages.Add(new PlaceholderDeleteAllMessage(TrsProducts.CsmTrs.ToString(), errorMessage, PlaceholderDeleteAllMessageType.Error));

                return await Task.FromResult(result);
            }

            LeafObjectCollection leaves;

            var allFilesDeleted = true;
            if (ectdTreeNode.FolderObject.Leaves.Count > 0)
            {
                // With as, a Leaves object of another type becomes null. The foreach on null then
                // throws inside DeleteAllPlaceHolders, which is caught there and gives false and
                // allFilesDeleted false.
                leaves = ectdTreeNode.FolderObject.Leaves as LeafObjectCollection;
                result.IsLeavesDeleted = DeleteAllPlaceHolders(leaves, ectdTreeNode.FolderObject, out allFilesDeleted);
            }

            if (!allFilesDeleted)
            {
                result.Messages.Add(new PlaceholderDeleteAllMessage(TrsProducts.CsmTrs.ToString(), infoMessage, PlaceholderDeleteAllMessageType.Info));
            }

            result.Messages.Add(new PlaceholderDeleteAllMessage(TrsProducts.CsmTrs.ToString(), string.Empty, PlaceholderDeleteAllMessageType.Success));
            return await Task.FromResult(result);
        }

        /// <summary>
        /// Passes a null folder to DeleteAllPlaceHolders, so each leaf is gated by its own parent
        /// folder's status across the whole submission.
        /// </summary>
        public async Task<PlaceholderDeleteAllResult> DeleteSubmissionPlaceholdersCommand(long applicationKey, long submissionId, string infoMessage, string errorMessage)
        {
            var application = await GetApplication.Value.GetApplication(applicationKey, true, null);

            var result = new PlaceholderDeleteAllResult();

            SubmissionCollection submissions = application.Submissions as SubmissionCollection;
            LeafObjectCollection leaves = null;

            var allFilesDeleted = true;
            var submission = submissions.GetSubmission(submissionId);

            if (submission == null)
            {
                result.Messages.Add(new PlaceholderDeleteAllMessage(TrsProducts.CsmTrs.ToString(), errorMessage, PlaceholderDeleteAllMessageType.Error));
                result.Messages.Add(new PlaceholderDeleteAllMessage(TrsProducts.CsmTrs.ToString(), errorMessage, PlaceholderDeleteAllMessageType.Error));
                return await Task.FromResult(result);
            }

            // Unlike the folder command, deletion runs even when the collection is empty. An empty
            // collection then returns false with allFilesDeleted true, so only Success is added.
            leaves = submission.Leaves as LeafObjectCollection;
            result.IsLeavesDeleted = DeleteAllPlaceHolders(leaves, null, out allFilesDeleted);


            if (!allFilesDeleted)
            {
                result.Messages.Add(new PlaceholderDeleteAllMessage(TrsProducts.CsmTrs.ToString(), infoMessage, PlaceholderDeleteAllMessageType.Info));
            }

            result.Messages.Add(new PlaceholderDeleteAllMessage(TrsProducts.CsmTrs.ToString(), string.Empty, PlaceholderDeleteAllMessageType.Success));

            return await Task.FromResult(result);
        }

        #region dispose

        /// <summary>
        /// Releases the references held by this instance
        /// </summary>
        public void Dispose()
        {
            // With both the cache and the factory cleared, ServiceHelper and CustomStatusService
            // return null afterwards. The Lazy dependencies and the cached submission status
            // service are left as they are.
            _serviceHelper = null;
            GetServiceHelper = null;

            _customStatusService = null;
            GetCustomStatusService = null;  
        }

        #endregion[dispose]

    }
}
