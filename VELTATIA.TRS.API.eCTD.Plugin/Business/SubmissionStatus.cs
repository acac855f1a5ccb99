/*
 * Changes and checks the workflow status of eCTD tree nodes in one submission: locking, unlocking
 * and finalizing leaves and folders, plus the checks that decide whether a section may be locked
 * or unlocked for editing. Each Update method resolves the requested IDs to tree nodes through the
 * ApplicationExplorer it is given and runs the matching Validate method on each node to filter
 * them. Rejected nodes contribute warning text, and the new status is then written to leaves
 * directly, or to folders through a StatusUtility that recurses into the subtree. Every validator
 * checks the node kind and current status, refuses folders whose subtree is not fully loaded, and
 * ends with a per-module privilege lookup on the submission. Collaborators are injected as factory
 * delegates and, apart from the status utilities, created lazily on first use, so the Dependency
 * properties must be set before the Update methods run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Localization;
using log4net;
using VELTATIA.TRS.API.eCTD.Plugin.Resources;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Main.Logic;
using Unity;
using Unity.Resolution;
using VELTATIA.TRS.API.Package;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.Common.Win.Logic;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Logic;
using EctdObject = VELTATIA.TRS.Common.Core.Interface.ILeafObject;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using System.IO;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Holds no state beyond the cached collaborators, so one instance can serve repeated calls.
    /// Each Update method takes the submission, explorer and result lists from its caller.
    /// </summary>
    public class SubmissionStatus
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Cached localizer for the plugin's resource type. It stays null until EctdLocalizer is
        /// first read.
        /// </summary>
        private IStringLocalizer _ectdLocalizer = null;
        private LockSectionBusiness _lockSectionBusiness = null;

        private IServiceHelper _serviceHelper = null;

        /// <summary>
        /// Builds a StatusUtility preset with the folder and leaf status to apply. The folder
        /// branches use it to set a whole subtree in one call, e.g. (Locked, Locked) when locking
        /// and (Draft, Draft) for a confirmed unlock.
        /// </summary>
        [Dependency]
        public Func<FolderStatus, LeafStatus, StatusUtility> CreateStatusUtilityWithParam { get; set; }

        /// <summary>
        /// Parameterless StatusUtility factory, used during finalization only to look up a leaf's
        /// actual version.
        /// </summary>
        [Dependency]
        public Func<StatusUtility> CreateStatusUtility { get; set; }

        [Dependency]
        public Func<ApplicationExplorer> ApplicationExplorerBusiness { get; set; }

        [Dependency]
        public Func<IStringLocalizerFactory> LocalizerFactory { get; set; }

        public IStringLocalizer EctdLocalizer
        {
            get {
                // Created on the first read and reused afterwards. The factory delegate is invoked
                // without a null check, so LocalizerFactory must be injected before this property
                // is read.
                if (_ectdLocalizer == null) {
                    _ectdLocalizer = LocalizerFactory.Invoke().Create(typeof(EctdPluginResource));
                }
                return _ectdLocalizer;
            }
        }

        [Dependency]
        public Func<LockSectionBusiness> GetLockSectionBusiness { get; set; }

        protected LockSectionBusiness LockSectionBusiness
        {
            get {
                // Unlike EctdLocalizer, this returns null instead of invoking a missing factory.
                // The methods below dereference it directly, so GetLockSectionBusiness must be
                // injected for any lock operation.
                if (_lockSectionBusiness == null && GetLockSectionBusiness != null) {
                    _lockSectionBusiness = GetLockSectionBusiness.Invoke();
                }

                return _lockSectionBusiness;
            }
        }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Same lazy pattern as LockSectionBusiness: it is null when no factory was injected, and
        /// the instance is cached after the first successful call.
        /// </summary>
        public IServiceHelper ServiceHelper
        {
            get {
                if (_serviceHelper == null && GetServiceHelper != null) {
                    _serviceHelper = GetServiceHelper.Invoke();
                }

                return _serviceHelper;
            }
        }

        /// <summary>
        /// Locks the given nodes. Each ID is resolved and checked with ValidateLockStatus, and a
        /// rejected node adds its warning to warnInfoList. Folders that already have a lock-section
        /// entry are then dropped without a warning. Each remaining leaf is set to Locked, saved
        /// and audited, and each remaining folder is locked together with its subtree.
        /// </summary>
        public void UpdateLockStatus(long applicationKey, long submissionId, List<long> leafIDs, ApplicationExplorer appExplorerLogic, ISubmission selectedSubmission, ref ArrayList warnInfoList)
        {
            ArrayList realOperationList = new ArrayList();
            // Read once, so the same list both filters the nodes below and is handed to the
            // recursive folder update.
            var lockSectionList = this.LockSectionBusiness.GetLockSectionList(submissionId);

            foreach (long leafid in leafIDs) {
                string warnInfo = string.Empty;
                // An unknown ID can give a null node. ValidateLockStatus rejects it without
                // setting warnInfo, so that ID adds an empty string to warnInfoList.
                EctdTreeNode node = appExplorerLogic.GetEctdNode(applicationKey, submissionId, leafid);
                if (!this.ValidateLockStatus(node, selectedSubmission, ref warnInfo)) {
                    warnInfoList.Add(warnInfo);
                    continue;
                }
                realOperationList.Add(node);
            }
            // Iterates over a copy because nodes are removed from realOperationList inside the
            // loop, and changing an ArrayList while enumerating it makes its enumerator throw.
            foreach (EctdTreeNode node in new ArrayList(realOperationList)) {
                // Any node whose ID equals some lock section's FolderNodeKey is removed silently.
                // A section currently held for editing is therefore left at its status.
                if (lockSectionList.Where(ls => ls.FolderNodeKey == (node as EctdTreeNode).ID).FirstOrDefault() != null) {
                    realOperationList.Remove(node);
                }
            }

            // Leaves are updated here one by one. Folders go to StatusUtility.RecSetStatus with
            // the lock-section list and false as the last argument; unlocking passes true for that
            // argument.
            foreach (EctdTreeNode etn in realOperationList) {
                if (etn.IsLeaf) {
                    //update Leaf
                    ILeafObject leafObj = etn.LeafObject;
                    
                    // The status is set on the object first and then persisted by UpdateDb. The
                    // audit entry is queued only after the save.
                    leafObj.LeafNodeStatus = LeafStatus.Locked;

                    leafObj.UpdateDb();
                    //audit trail
                    string title = "N/A";
                    // The audit title is the file name of the leaf's href. A leaf without a file
                    // object takes the name from its reference leaf instead, and the title stays
                    // "N/A" when there is no reference leaf.
                    if (leafObj.FileObject == null)
                    {
                        ILeafObject leafObject = leafObj.ReferenceLeaf;
                        if (leafObject != null)
                        {
                            title = VELTATIA.TRS.Common.Win.IO.Path.GetFileName(leafObject.HRef);
                        }
                    }
                    else
                    {
                        title = VELTATIA.TRS.Common.Win.IO.Path.GetFileName(leafObj.HRef);
                    }
                    //log audit trail action Lock on leaf 
                    GetServiceHelper.Invoke().AuditTrailService.AuditAsync(new TrsHistory(leafObj.DataModel.LeafNodeKey, (long)ObjectType.Leaf, "AuditTrail.Leaf.Locked.3", leafObj.Name, leafObj.LeafID, title));
                }
                else {
                    //update Folder
                    CreateStatusUtilityWithParam(FolderStatus.Locked, LeafStatus.Locked).RecSetStatus(etn.Tag as IFolderObject, selectedSubmission, lockSectionList.ToList(), false);
                }
            }
        }

        /// <summary>
        /// Decides whether one node may be locked. A leaf must belong to the submission and be
        /// Draft; a folder must have a fully loaded subtree and be Draft. Both then need LockM1 to
        /// LockM5 for their module. A null node, a non-leaf without a folder object, or a module
        /// outside M1 to M5 returns false and leaves warnInfo unchanged. Success resets warnInfo to
        /// an empty string.
        /// </summary>
        public bool ValidateLockStatus(EctdTreeNode node, ISubmission submission, ref string warnInfo)
        {
            bool retBool = false;
            if (node == null) return false;
            if (node.IsLeaf) {
                //Check if the leaf belong to current submission.
                if (node.LeafObject.Submission.ID != submission.ID) {
                    // Messages in this validator are built with plain string.Format, not taken
                    // from the localizer or the resource service.
                    warnInfo = string.Format("Leaf:'{0}' doesn't belong current submission.", node.LeafObject.Name);
                    return false;
                }
                //lock simple
                if (node.LeafObject.LeafNodeStatus != LeafStatus.Draft) {
                    warnInfo = string.Format("Leaf:'{0}' cannot be locked, because its current status is {1}.", node.LeafObject.Name, node.LeafObject.LeafNodeStatus.ToString());
                    return false;
                }
            }
            else {
                // A non-leaf node without a folder object is rejected without a message.
                if (node.FolderObject == null) return false;

                // Loading is checked before status, so a folder that is both unloaded and not
                // Draft is reported as needing a refresh.
                if (IsNotChildInitialized(node)) {
                    // A Latest-type folder is named by FullTitle alone, and any other folder by
                    // Name/FullTitle. The same choice is made in every folder message in this
                    // class.
                    if (node.FolderObject.FolderType == FolderType.TypeLatest)
                    {
                        warnInfo = string.Format("Node:'{0}' cannot be locked as section is not loaded. Please refresh the folder.", node.FolderObject.FullTitle);
                    }
                    else
                    {
                        warnInfo = string.Format("Node:'{0}/{1}' cannot be locked as section is not loaded. Please refresh the folder.", node.FolderObject.Name, node.FolderObject.FullTitle);
                    }

                    return false;
                }

                if (node.FolderObject.FolderNodeStatus != FolderStatus.Draft) {
                    if (node.FolderObject.FolderType == FolderType.TypeLatest)
                    {
                        warnInfo = string.Format("Node:'{0}' cannot be locked, because its current status is {1}.", node.FolderObject.FullTitle, node.FolderObject.FolderNodeStatus.ToString());
                    }
                    else
                    {
                        warnInfo = string.Format("Node:'{0}/{1}' cannot be locked, because its current status is {2}.", node.FolderObject.Name, node.FolderObject.FullTitle, node.FolderObject.FolderNodeStatus.ToString());
                    }
                    return false;
                }
            }
            //check privilege
            Modules module = (node.LeafObject != null) ? node.LeafObject.Module : node.FolderObject.Module;
            // The module comes from the leaf object when there is one, otherwise from the folder
            // object. For example, a folder in M3 passes only if the submission grants LockM3.
            switch (module) {
                case Modules.M1:
                    retBool = submission.Privileges.GetPrivilege(AccessPrivileges.LockM1);
                    break;
                case Modules.M2:
                    retBool = submission.Privileges.GetPrivilege(AccessPrivileges.LockM2);
                    break;
                case Modules.M3:
                    retBool = submission.Privileges.GetPrivilege(AccessPrivileges.LockM3);
                    break;
                case Modules.M4:
                    retBool = submission.Privileges.GetPrivilege(AccessPrivileges.LockM4);
                    break;
                case Modules.M5:
                    retBool = submission.Privileges.GetPrivilege(AccessPrivileges.LockM5);
                    break;
                default:
                    return false;
            }
            if (!retBool) {
                warnInfo = string.Format("Node:'{0}' has no Module {1} privilege.", node.Text, module.ToString());
            }
            else {
                warnInfo = "";
            }
            return retBool;
        }

        /// <summary>
        /// Returns true when this folder or any folder below it has not loaded its children yet.
        /// Leaf children are skipped, and the search stops at the first uninitialized folder. For
        /// example, if A and its child folder B are loaded but B's child C is not, the call on A
        /// returns true through B and C.
        /// </summary>
        public bool IsNotChildInitialized(EctdTreeNode etn)
        {   
            if (!etn.ChildInitialized()) return true;
            foreach (EctdTreeNode etnchld in etn.Nodes) {
                if (etnchld.IsLeaf) continue;
                if (IsNotChildInitialized(etnchld)) return true;
            }

            return false;
        }

        /// <summary>
        /// Tells the caller whether unlocking would reach content under a folder, so the user can
        /// be asked before UpdateUnlockStatus is called with isOkOfConfirmation. Nodes are filtered
        /// with ValidateUnLockStatus just as in the update, but the warnings are dropped. Leaves
        /// never need confirmation. The result is true as soon as one valid folder's current
        /// version has a subfolder or a leaf, and false for an empty ID list.
        /// </summary>
        public bool NeedConfirmationToUnlockContent(long applicationKey, long submissionId, List<long> leafIDs, ApplicationExplorer appExplorerLogic, ISubmission selectedSubmission
            )
        {
            ArrayList realOperationList = new ArrayList();
            foreach (long leafid in leafIDs) {
                string warnInfo = string.Empty;
                EctdTreeNode node = appExplorerLogic.GetEctdNode(applicationKey, submissionId, leafid);
                if (!this.ValidateUnLockStatus(node, selectedSubmission, ref warnInfo)) {
                    continue;
                }
                realOperationList.Add(node);
            }
            foreach (EctdTreeNode etn in realOperationList) {
                if (etn.IsLeaf) continue;
                //we should use node of preview by getting normal node first and then getting version node
                IFolderObject folder = (etn.Tag as IFolderObject).GetCurrentFolder(selectedSubmission);
                // A folder with no current version in the selected submission cannot need
                // confirmation and is skipped.
                if (folder == null) continue;
                if (folder.SubFolders.Count > 0 || folder.GetLeafNodes().Count > 0) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlocks the given nodes with the same validate-then-update flow as UpdateLockStatus, but
        /// uses ValidateUnLockStatus and does not drop nodes by lock section. Leaves return to
        /// Draft and are audited twice: once synchronously as Unlocked, then asynchronously with
        /// name, leaf ID and file title. For folders, isOkOfConfirmation chooses between unlocking
        /// the whole subtree and resetting only the folder's current version.
        /// </summary>
        public void UpdateUnlockStatus(long applicationKey, long submissionId, List<long> leafIDs, bool isOkOfConfirmation,
            ApplicationExplorer appExplorerLogic, ISubmission selectedSubmission, ref ArrayList warnInfoList
            )
        {
            // Used only for the recursive folder unlock; unlike in locking, it does not filter the
            // nodes.
            IList<LockSection> lockSectionList = this.LockSectionBusiness.GetLockSectionList(submissionId);
            ArrayList realOperationList = new ArrayList();
            foreach (long leafid in leafIDs) {
                string warnInfo = string.Empty;
                EctdTreeNode node = appExplorerLogic.GetEctdNode(applicationKey, submissionId, leafid);
                if (!this.ValidateUnLockStatus(node, selectedSubmission, ref warnInfo)) {
                    warnInfoList.Add(warnInfo);
                    continue;
                }
                realOperationList.Add(node);
            }
            foreach (EctdTreeNode etn in realOperationList) {
                if (etn.IsLeaf) {
                    //update Leaf
                    ILeafObject leafObj = etn.LeafObject;
                    leafObj.LeafNodeStatus = LeafStatus.Draft;
                                       
                    leafObj.UpdateDb();
                    //audit trail
                    ServiceHelper.AuditTrailService.Audit(new TrsHistory(leafObj.DataModel.LeafNodeKey, (long)ObjectType.Leaf, "AuditTrail.Leaf.Unlocked"));
                    //log audit trail action Unlock on leaf 
                    string title = "N/A";
                    if (leafObj.FileObject == null)
                    {
                        // The reference leaf is used only when it is the concrete LeafObject type;
                        // any other ILeafObject leaves the title as "N/A".
                        VELTATIA.TRS.Common.Region.Core.Base.Logic.LeafObject leafObject = leafObj.ReferenceLeaf as VELTATIA.TRS.Common.Region.Core.Base.Logic.LeafObject;
                        if (leafObject != null)
                        {
                            title = VELTATIA.TRS.Common.Win.IO.Path.GetFileName(leafObject.HRef);
                        }
                    }
                    else
                    {
                        title = VELTATIA.TRS.Common.Win.IO.Path.GetFileName(leafObj.HRef);
                    }

                    // This second entry carries the leaf name, leaf ID and file title, and it is
                    // queued asynchronously. The entry above is written synchronously.
                    GetServiceHelper.Invoke().AuditTrailService.AuditAsync(new TrsHistory(leafObj.DataModel.LeafNodeKey, (long)ObjectType.Leaf, "AuditTrail.Leaf.Unlocked.3",
                        leafObj.Name,
                        leafObj.LeafID,
                        title));
                }
                else {
                    //update Folder
                    IFolderObject folder = (etn.Tag as IFolderObject).GetCurrentFolder(selectedSubmission);
                    // Checked on both paths, so a folder without a current version is skipped
                    // entirely. The confirmed path below still passes the tree folder rather than
                    // this resolved one.
                    if (folder == null) continue;
                    // When the user confirmed, the folder and everything under it become Draft
                    // (final argument true). Otherwise only this folder's current version is set
                    // to Draft, saved and audited, and its children keep their status.
                    if (isOkOfConfirmation) {
                        CreateStatusUtilityWithParam(FolderStatus.Draft, LeafStatus.Draft).RecSetStatus(etn.Tag as IFolderObject, selectedSubmission, lockSectionList.ToList(), true);
                    }
                    else {
                        folder.FolderNodeStatus = FolderStatus.Draft;
                        folder.UpdateDb();
                        //audit trail
                        GetServiceHelper.Invoke().AuditTrailService.AuditAsync(new TrsHistory(folder.DataModel.FolderNodeKey, (long)ObjectType.Folder, "AuditTrail.Folder.Unlocked"));
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether a node may be unlocked for section editing. A leaf must belong to the
        /// submission and not be Locked, and its nearest normal parent folder must not be held by
        /// another user. A folder must be Normal, Version or Latest, be fully loaded, and, if
        /// Normal, appear in folderNodeLocks as locked by the current user unless that user is an
        /// admin. The LockEditSectionM1 to M5 privilege is then required.
        /// </summary>
        public bool ValidateUnlockEditSection(EctdTreeNode node, ISubmission submission, ref string warnInfo, IEnumerable<FolderNodeLock> folderNodeLocks)
        {
            // The null-conditional means that when no service helper or resource service is
            // present, each resource message below becomes an empty string.
            var resourceService = GetServiceHelper.Invoke()?.ResourceService;

            if (node == null) return false;
            if (node.IsLeaf) {
                //Check if the leaf belong to current submission.
                if (node.LeafObject.Submission.ID != submission.ID) {
                    warnInfo = resourceService?.GetString("Message.Warn.ValidateUnLockEditLockLeaf.1", node.LeafObject.Name) ?? string.Empty;
                    return false;
                }

                //lock simple
                if (node.LeafObject.LeafNodeStatus == LeafStatus.Locked) {
                    warnInfo = resourceService?.GetString("Message.Warn.ValidateUnLockEditLockLeaf.2", node.LeafObject.Name, node.LeafObject.LeafNodeStatus.ToString()) ?? string.Empty;
                    return false;
                }

                long parentFolderID = LockSectionBusiness.GetParentNormalFolderID(node.ParentNode.FolderObject);

                //The parent folder of the leaf should be available to unlock and edit
                if (LockSectionBusiness.IsSectionLockedByAnotherUser(new List<long> { parentFolderID })) {
                    // Rejected without a message: false is returned and warnInfo is unchanged.
                    return false;
                }
            }
            else {
                if (node.FolderObject == null) return false;
                // Any other folder type is rejected without a message.
                if (node.FolderObject.FolderType != FolderType.TypeNormal && node.FolderObject.FolderType != FolderType.TypeVersion && node.FolderObject.FolderType != FolderType.TypeLatest) { 
                    return false; 
                }
                if (IsNotChildInitialized(node)) {
                    if (node.FolderObject.FolderType == FolderType.TypeLatest)
                    {
                        warnInfo = resourceService?.GetString("Message.Warn.ValidateUnLockEditLockFolder.1", node.FolderObject.FullTitle) ?? string.Empty;
                    }
                    else
                    {
                        warnInfo = resourceService?.GetString("Message.Warn.ValidateUnLockEditLockFolder.1", node.FolderObject.Name, node.FolderObject.FullTitle) ?? string.Empty;
                    }

                    return false;
                }
                // Reached only for folders. The user's ID is matched against each lock's LockBy,
                // and an admin user matches any lock on the folder.
                var user = ServiceHelper.LoginService.User;
                var isAdmin = user.IsAdmin();
                //The folder should be locked by the current user or user with admin role
                Func<FolderNodeLock, bool> predicate = a =>
                    a.FolderNodekey.Equals(node.FolderObject.ID) && (a.LockBy.Equals(user.ID) || isAdmin);
                // Only Normal folders need a matching lock record; Version and Latest folders skip
                // this lookup. For example, a non-admin user 7 passes for folder 42 only if
                // folderNodeLocks has an entry with FolderNodekey 42 and LockBy 7.
                if (node.FolderObject.FolderType == FolderType.TypeNormal && folderNodeLocks.FirstOrDefault(predicate) == null) {
                    return false;
                }
            }

            //check privilege
            bool retBool;
            Modules module = (node.LeafObject != null) ? node.LeafObject.Module : node.FolderObject.Module;
            switch (module) {
                case Modules.M1:
                    retBool = submission.Privileges.GetPrivilege(AccessPrivileges.LockEditSectionM1);
                    break;
                case Modules.M2:
                    retBool = submission.Privileges.GetPrivilege(AccessPrivileges.LockEditSectionM2);
                    break;
                case Modules.M3:
                    retBool = submission.Privileges.GetPrivilege(AccessPrivileges.LockEditSectionM3);
                    break;
                case Modules.M4:
                    retBool = submission.Privileges.GetPrivilege(AccessPrivileges.LockEditSectionM4);
                    break;
                case Modules.M5:
                    retBool = submission.Privileges.GetPrivilege(AccessPrivileges.LockEditSectionM5);
                    break;
                default:
                    return false;
            }
            if (!retBool) {
                warnInfo = string.Format("Node:'{0}' has no Module {1} privilege.", node.Text, module.ToString());
            }
            else {
                warnInfo = "";
            }
            return retBool;
        }

        /// <summary>
        /// Decides whether a folder may be locked for section editing; a leaf always returns false.
        /// The folder must be Normal, Version or Latest, fully loaded and Draft, and the submission
        /// must grant LockEditSectionM1 to M5 for its module. A null or type rejection leaves
        /// warnInfo unchanged; any other rejection fills it with a formatted message.
        /// </summary>
        public bool ValidateLockEditSection(EctdTreeNode node, ISubmission submission, ref string warnInfo)
        {
            bool retBool = false;
            if (node == null) return false;
            if (node.IsLeaf) return false;
            if (node.FolderObject == null) return false;
            if (node.FolderObject.FolderType != FolderType.TypeNormal && node.FolderObject.FolderType != FolderType.TypeVersion && node.FolderObject.FolderType != FolderType.TypeLatest) 
            { 
                return false; 
            }

            if (IsNotChildInitialized(node)) {
                if (node.FolderObject.FolderType == FolderType.TypeLatest)
                {
                    warnInfo = string.Format("Node:'{0}' cannot be locked as section is not loaded. Please refresh the folder.", node.FolderObject.FullTitle);
                }
                else
                {
                    warnInfo = string.Format("Node:'{0}/{1}' cannot be locked as section is not loaded. Please refresh the folder.", node.FolderObject.Name, node.FolderObject.FullTitle);
                }

                return false;
            }

            if (node.FolderObject.FolderNodeStatus != FolderStatus.Draft) {
                if (node.FolderObject.FolderType == FolderType.TypeLatest)
                {
                    warnInfo = string.Format("Node:'{0}' cannot be locked, because its current status is {1}.", node.FolderObject.FullTitle, node.FolderObject.FolderNodeStatus.ToString());
                }
                else
                {
                    warnInfo = string.Format("Node:'{0}/{1}' cannot be locked, because its current status is {2}.", node.FolderObject.Name, node.FolderObject.FullTitle, node.FolderObject.FolderNodeStatus.ToString());
                }
                return false;
            }

            //check privilege
            Modules module = (node.LeafObject != null) ? node.LeafObject.Module : node.FolderObject.Module;
            // Only folder nodes reach this point, so the module here comes from the folder object.
            switch (module) {
                case Modules.M1:
                    retBool = submission.Privileges.GetPrivilege(AccessPrivileges.LockEditSectionM1);
                    break;
                case Modules.M2:
                    retBool = submission.Privileges.GetPrivilege(AccessPrivileges.LockEditSectionM2);
                    break;
                case Modules.M3:
                    retBool = submission.Privileges.GetPrivilege(AccessPrivileges.LockEditSectionM3);
                    break;
                case Modules.M4:
                    retBool = submission.Privileges.GetPrivilege(AccessPrivileges.LockEditSectionM4);
                    break;
                case Modules.M5:
                    retBool = submission.Privileges.GetPrivilege(AccessPrivileges.LockEditSectionM5);
                    break;
                default:
                    return false;
            }
            if (!retBool) {
                warnInfo = string.Format("Node:'{0}' has no Module {1} privilege.", node.Text, module.ToString());
            }
            else {
                warnInfo = "";
            }
            return retBool;
        }

        /// <summary>
        /// Mirror of ValidateLockStatus. A leaf must belong to the submission and not be Draft; a
        /// folder must be fully loaded and not Draft. Any non-Draft status passes, not just Locked.
        /// The same LockM1 to LockM5 privilege applies, so whoever may lock a module may also
        /// unlock it.
        /// </summary>
        public bool ValidateUnLockStatus(EctdTreeNode node, ISubmission submission, ref string warnInfo)
        {
            if (node == null) return false;
            if (node.IsLeaf) {
                //Check if the leaf belong to current submission.
                if (node.LeafObject.Submission.ID != submission.ID) {
                    warnInfo = string.Format("Leaf:'{0}' doesn't belong current submission.", node.LeafObject.Name);
                    return false;
                }
                if (node.LeafObject.LeafNodeStatus == LeafStatus.Draft) {
                    warnInfo = string.Format("Leaf:'{0}' cannot be unlock, because its current status is {1}.", node.LeafObject.Name, node.LeafObject.LeafNodeStatus.ToString());
                    return false;
                }
            }
            else {
                if (node.FolderObject == null) return false;

                if (IsNotChildInitialized(node)) {
                    if (node.FolderObject.FolderType == FolderType.TypeLatest)
                    { 
                        warnInfo = string.Format("Node:'{0}' cannot be unlocked as section is not loaded. Please refresh the folder.", node.FolderObject.FullTitle);
                    }
                    else
                    {
                        warnInfo = string.Format("Node:'{0}/{1}' cannot be unlocked as section is not loaded. Please refresh the folder.", node.FolderObject.Name, node.FolderObject.FullTitle);
                    }

                    return false;
                }

                // A folder already in Draft is rejected with an "has been unlocked" message, so a
                // repeated unlock is reported and not saved again.
                if (node.FolderObject.FolderNodeStatus == FolderStatus.Draft) {
                    if (node.FolderObject.FolderType == FolderType.TypeLatest)
                    {
                        warnInfo = string.Format("Node:'{0}' has been unlocked, because its current status is {1}", node.FolderObject.FullTitle, node.FolderObject.FolderNodeStatus.ToString());
                    }
                    else
                    {
                        warnInfo = string.Format("Node:'{0}/{1}' has been unlocked, because its current status is {2}", node.FolderObject.Name, node.FolderObject.FullTitle, node.FolderObject.FolderNodeStatus.ToString());
                    }


                    return false;
                }
            }

            //check privilege
            bool retBool = false;
            Modules module = (node.LeafObject != null) ? node.LeafObject.Module : node.FolderObject.Module;
            switch (module) {
                case Modules.M1:
                    retBool = submission.Privileges.GetPrivilege(AccessPrivileges.LockM1);
                    break;
                case Modules.M2:
                    retBool = submission.Privileges.GetPrivilege(AccessPrivileges.LockM2);
                    break;
                case Modules.M3:
                    retBool = submission.Privileges.GetPrivilege(AccessPrivileges.LockM3);
                    break;
                case Modules.M4:
                    retBool = submission.Privileges.GetPrivilege(AccessPrivileges.LockM4);
                    break;
                case Modules.M5:
                    retBool = submission.Privileges.GetPrivilege(AccessPrivileges.LockM5);
                    break;
                default:
                    return false;
            }
            if (!retBool) {
                warnInfo = string.Format("Node:'{0}' has no Module {1} privilege.", node.Text, module.ToString());
            }
            else {
                warnInfo = "";
            }
            return retBool;
        }

        //submission finalization
        public void UpdateFinalizeStatus(long applicationKey, long submissionId, List<long> leafIDs, 
            ApplicationExplorer appExplorerLogic, ISubmission selectedSubmission, ref ArrayList warnInfoList,
            ref ArrayList errorList, ref ArrayList fromCurrentList)
        {
            // Finalization filters nodes with ValidateFinalizedStatusToUpdate and adds each
            // non-empty warning to warnInfoList once. A leaf bound to CURRENT gets its actual
            // version: success adds its title to fromCurrentList, while an empty result adds it to
            // errorList unless it is deleted or a removed leaf. Folders are finalized with their
            // subtree by StatusUtility, which fills the same two lists.
            ArrayList realOperationList = new ArrayList();
            var lockSectionList = this.LockSectionBusiness.GetLockSectionList(submissionId);

            foreach (long leafid in leafIDs) {
                string warnInfo = string.Empty;
                EctdTreeNode node = appExplorerLogic.GetEctdNode(applicationKey, submissionId, leafid);
                if (!this.ValidateFinalizedStatusToUpdate(node, selectedSubmission, ref warnInfo)) {
                    // Duplicates are skipped because folder validation can return the same
                    // localized section warning for several nodes.
                    if (!string.IsNullOrEmpty(warnInfo) && !warnInfoList.Contains(warnInfo))
                        warnInfoList.Add(warnInfo);

                    continue;
                }

                realOperationList.Add(node);
            }
            foreach (EctdTreeNode etn in realOperationList) {
                if (etn.IsLeaf) {
                    //update Leaf
                    ILeafObject leafObj = etn.LeafObject;

                    // A link leaf first takes its reference leaf's binding, so the CURRENT check
                    // below follows the target. Whatever the link had before is overwritten.
                    if (leafObj.LeafType == LeafType.Link) {
                        leafObj.BindVersion = leafObj.ReferenceLeaf.BindVersion;
                    }

                    // A leaf bound to CURRENT is pinned to a concrete version before it is
                    // finalized.
                    if (StringHelper.Equals(leafObj.BindVersion, "CURRENT", true, true, true)) {
                        string actualVersion = string.Empty;

                        if (leafObj.LeafType == LeafType.Link) {
                            // For a link the version is looked up on the reference leaf, matching
                            // the binding copied above.
                            actualVersion = CreateStatusUtility().GetActualVersion(leafObj.ReferenceLeaf);
                        } else {
                            actualVersion = CreateStatusUtility().GetActualVersion(leafObj);
                        }

                        // When no actual version is found, BindVersion keeps the value CURRENT.
                        // That value is not empty, so the leaf is still finalized below even if
                        // its title went to errorList.
                        if (StringHelper.IsNullOrEmpty(actualVersion, true)) {
                            if (leafObj.Operation != Operation.Delete && leafObj.LeafType != LeafType.RemovedLeaf) {
                                errorList.Add(leafObj.Title);
                            }
                        }
                        else {
                            leafObj.BindVersion = actualVersion;
                            fromCurrentList.Add(leafObj.Title);
                        }
                    }

                    // Only a leaf whose binding is empty stays unfinalized, for example a non-link
                    // leaf with no bind version.
                    if (!StringHelper.IsNullOrEmpty(leafObj.BindVersion, true)) {
                        leafObj.LeafNodeStatus = LeafStatus.Finalized;
                        leafObj.UpdateDb();

                        //audit trail
                        string title = "N/A";
                        // Unlike in lock and unlock, the title here is the file object's name, and
                        // the audit is written synchronously, keyed by the leaf's ID.
                        if (leafObj.FileObject != null)
                        {
                            title = leafObj.FileObject.Name;
                        }

                        ServiceHelper.AuditTrailService.Audit(new TrsHistory(leafObj.ID, (long)ObjectType.Leaf, "AuditTrail.Leaf.Finalized.3", 
                            leafObj.Name, 
                            leafObj.LeafID, 
                            title));
                    }
                }
                else {
                    //update Folder
                    CreateStatusUtilityWithParam(FolderStatus.Finalized, LeafStatus.Finalized).RecSetStatus(etn.Tag as IFolderObject, errorList, 
                        fromCurrentList, selectedSubmission, lockSectionList.ToList(), false);
                }
            }
        }

        /// <summary>
        /// Runs ValidateFinalizedStatus first, and for a folder that passes also requires its whole
        /// subtree to pass ValidateNodeFinalizedStatusToUpdate. If that deeper check fails,
        /// warnInfo is replaced by the localized section warning, overwriting the empty string left
        /// on success.
        /// </summary>
        public bool ValidateFinalizedStatusToUpdate(EctdTreeNode node, ISubmission submission, ref string warnInfo)
        {
            bool retBool = ValidateFinalizedStatus(node, submission, ref warnInfo);
            if (retBool && !node.IsLeaf && node.FolderObject != null) {
                retBool = ValidateNodeFinalizedStatusToUpdate(node, submission);
                if (!retBool) {
                    warnInfo = EctdLocalizer["Warning.Finalize.ValidateSectionFail"].Value;
                }
            }

            return retBool;
        }

        /// <summary>
        /// Recursive readiness check for a subtree. A folder must be Locked, Finalized or
        /// Destoried; a leaf of this submission must be Finalized or Destoried; leaves of other
        /// submissions always pass. For example, a Locked folder whose only leaf is a Locked leaf
        /// of this submission fails, because the leaf is not Finalized yet. A folder node without a
        /// folder object passes, and its children are not checked.
        /// </summary>
        public bool ValidateNodeFinalizedStatusToUpdate(EctdTreeNode node, ISubmission submission)
        {
            if (node.IsLeaf) {
                //Check if the leaf belong to current submission.
                if (node.LeafObject.Submission.ID == submission.ID) {
                    if (node.LeafObject.LeafNodeStatus != LeafStatus.Finalized && node.LeafObject.LeafNodeStatus != LeafStatus.Destoried) {
                        return false;
                    }
                }
            }
            else {
                if (node.FolderObject != null) {
                    if (node.FolderObject.FolderNodeStatus != FolderStatus.Locked && 
                        node.FolderObject.FolderNodeStatus != FolderStatus.Finalized
                        && node.FolderObject.FolderNodeStatus != FolderStatus.Destoried) {
                        return false;
                    }

                    // Returns on the first child that fails, so deeper nodes after it are not
                    // visited.
                    foreach (EctdTreeNode etnchld in node.Nodes) {
                        if (!ValidateNodeFinalizedStatusToUpdate(etnchld, submission)) {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// For a leaf, only the Destoried or Locked status can be finalized; any other status returns a
        /// warning. A folder must be fully loaded and be either Destoried or Locked. Both also need
        /// the FinalizedM1 to FinalizedM5 privilege for their module. A node with neither a leaf
        /// nor a folder object returns false without a warning.
        /// </summary>
        public bool ValidateFinalizedStatus(EctdTreeNode node, ISubmission submission, ref string warnInfo)
        {
            bool retBool = false;
            // The module is read right after this check and before the leaf or folder branch, so a
            // node with neither object must be rejected first.
            if (node == null || (node.LeafObject == null && node.FolderObject == null)) return false;
            Modules module = (node.LeafObject != null) ? node.LeafObject.Module : node.FolderObject.Module;
            if (node.IsLeaf) {
                //Check if the leaf belong to current submission.
                if (node.LeafObject.Submission.ID != submission.ID) {
                    warnInfo = string.Format("Leaf:'{0}' doesn't belong current submission.", node.LeafObject.Name);
                    return false;
                }
                //finalized simple
                if (node.LeafObject.LeafNodeStatus == LeafStatus.Destoried || node.LeafObject.LeafNodeStatus == LeafStatus.Locked) {
                    switch (module) {
                        case Modules.M1:
                            retBool = submission.Privileges.GetPrivilege(AccessPrivileges.FinalizedM1);
                            break;
                        case Modules.M2:
                            retBool = submission.Privileges.GetPrivilege(AccessPrivileges.FinalizedM2);
                            break;
                        case Modules.M3:
                            retBool = submission.Privileges.GetPrivilege(AccessPrivileges.FinalizedM3);
                            break;
                        case Modules.M4:
                            retBool = submission.Privileges.GetPrivilege(AccessPrivileges.FinalizedM4);
                            break;
                        case Modules.M5:
                            retBool = submission.Privileges.GetPrivilege(AccessPrivileges.FinalizedM5);
                            break;
                        default:
                            return false;
                    }
                }
                else {
                    warnInfo = string.Format("Leaf:'{0}' cannot be finalized, because its current status is {1}.", node.LeafObject.Name, node.LeafObject.LeafNodeStatus.ToString());
                    return false;
                }
            }
            else {
                if (node.FolderObject != null) {

                    // Loading is checked before status, as in the lock validators.
                    if (IsNotChildInitialized(node)) {
                        if (node.FolderObject.FolderType == FolderType.TypeLatest)
                        {
                            warnInfo = string.Format("Node:'{0}' cannot be finalized as section is not loaded. Please refresh the folder.", node.FolderObject.FullTitle);
                        }
                        else
                        {
                            warnInfo = string.Format("Node:'{0}/{1}' cannot be finalized as section is not loaded. Please refresh the folder.", node.FolderObject.Name, node.FolderObject.FullTitle);
                        }

                        return false;
                    }

                    if (node.FolderObject.FolderNodeStatus == FolderStatus.Destoried || node.FolderObject.FolderNodeStatus == FolderStatus.Locked) {
                        switch (module) {
                            case Modules.M1:
                                retBool = submission.Privileges.GetPrivilege(AccessPrivileges.FinalizedM1);
                                break;
                            case Modules.M2:
                                retBool = submission.Privileges.GetPrivilege(AccessPrivileges.FinalizedM2);
                                break;
                            case Modules.M3:
                                retBool = submission.Privileges.GetPrivilege(AccessPrivileges.FinalizedM3);
                                break;
                            case Modules.M4:
                                retBool = submission.Privileges.GetPrivilege(AccessPrivileges.FinalizedM4);
                                break;
                            case Modules.M5:
                                retBool = submission.Privileges.GetPrivilege(AccessPrivileges.FinalizedM5);
                                break;
                            default:
                                return false;
                        }
                    }
                    else {
                        if (node.FolderObject.FolderType == FolderType.TypeLatest)
                        {
                            warnInfo = string.Format("Node:'{0}' cannot be finalized, because its current status is {1}.", node.FolderObject.FullTitle, node.FolderObject.FolderNodeStatus.ToString());
                        }
                        else
                        {
                            warnInfo = string.Format("Node:'{0}/{1}' cannot be finalized, because its current status is {2}.", node.FolderObject.Name, node.FolderObject.FullTitle, node.FolderObject.FolderNodeStatus.ToString());
                        }
                        return false;
                    }
                }
            }
            if (!retBool) {
                warnInfo = string.Format("Node:'{0}' has no Module {1} privilege.", node.Text, module.ToString());
            }
            else {
                warnInfo = "";
            }
            return retBool;
        }

        /// <summary>
        /// Tells whether the section holding a node is locked for editing by a different user. A
        /// Normal, Latest or Version folder is looked up by its own ID. A leaf or a folder of any
        /// other type is looked up by the nearest normal folder ID that LockSectionBusiness finds
        /// from the parent. A null node returns false.
        /// </summary>
        public bool IsSectionLockedEditByAnotherUser(EctdTreeNode node)
        {
            if (node == null) return false;

            if (node.IsLeaf) {
                // Stays 0 for a leaf without a parent, so the lookup is then made with folder ID
                // 0.
                long folderID = 0;
                if (node.ParentNode != null) {
                    folderID = LockSectionBusiness.GetParentNormalFolderID(node.ParentNode.FolderObject);
                }

                return LockSectionBusiness.IsSectionLockedByAnotherUser(new List<long> { folderID });
            }

            bool isIMG = false;
            // The null-conditionals send a folder node without a folder object to the else branch,
            // which then uses its parent's section.
            if ((node?.FolderObject?.FolderType == FolderType.TypeNormal) ||
                   (node?.FolderObject?.FolderType == FolderType.TypeLatest) ||
                   (node?.FolderObject?.FolderType == FolderType.TypeVersion))
            {
                isIMG = LockSectionBusiness.IsSectionLockedByAnotherUser(new List<long> { node.FolderObject.ID });
            }
            else {
                long folderID = 0;
                if (node.ParentNode != null)
                {
                    folderID = LockSectionBusiness.GetParentNormalFolderID(node.ParentNode.FolderObject);
                }
                isIMG = LockSectionBusiness.IsSectionLockedByAnotherUser(new List<long> { folderID });
            }

            return isIMG;
        }
    }
}
