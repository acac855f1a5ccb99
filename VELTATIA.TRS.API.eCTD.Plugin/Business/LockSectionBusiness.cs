using System;
using System.Data;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using Unity;
using Unity;
using ILog = log4net.ILog;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Transactions;

    using VELTATIA.TRS.Common.Configuration.Interface;
    using VELTATIA.TRS.Job.Interface;
    using VELTATIA.TRS.Job.Logic;

    using Newtonsoft.Json;

    /// <summary>
    /// Business logic for section locks on a submission tree. Each lock row ties a folder node to a
    /// submission, the user who locked it and the lock time.
    /// </summary>
    public class LockSectionBusiness : BaseLogic
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<TrsUser> CreateTrsUser { set; get; }

        private TrsUser _trsUser;

        protected TrsUser VELVOVOUser
        {
            get
            {
                if (this._trsUser == null && this.CreateTrsUser != null)
                {
                    this._trsUser = this.CreateTrsUser();
                }

                return this._trsUser;
            }
        }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { set; get; }

        private IServiceHelper _serviceHelper;

        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (this._serviceHelper == null && this.GetServiceHelper != null)
                {
                    this._serviceHelper = this.GetServiceHelper();
                }

                return this._serviceHelper;
            }
        }

        [Dependency]
        public Func<ILockSection> GetLockSectionService { set; get; }

        private ILockSection _lockSectionService;

        protected ILockSection LockSectionService
        {
            get
            {
                if (this._lockSectionService == null && this.GetLockSectionService != null)
                {
                    this._lockSectionService = this.GetLockSectionService();
                }

                return this._lockSectionService;
            }
        }

        [Dependency]
        public Func<ApplicationExplorer> GetApplicationExplorer { set; get; }

        private ApplicationExplorer _applicationExplorer;

        protected ApplicationExplorer ApplicationExplorer
        {
            get
            {
                if (_applicationExplorer == null && GetApplicationExplorer != null)
                {
                    _applicationExplorer = GetApplicationExplorer();
                }

                return _applicationExplorer;
            }
        }

        [Dependency]
        public Func<ISubmission> Submisstion { set; get; }

        /// <summary>
        /// Builds view models for every lock in the submission. IsOwner is true when the current
        /// user holds the lock, or for every row when the module privilege applies. That privilege
        /// is only checked when both the submission and a node are present, so a call without a
        /// node reports ownership by user ID alone. If a user lookup fails, that row is still
        /// returned without user names; if the service returns null, the list is empty.
        /// </summary>
        public IList<LockSection> GetLockSectionList(long subId, EctdTreeNode node = null)
        {
            IList<LockSection> lockSectionList = new List<LockSection>();
            // Admin perfomed unlock procedure
            var submission = Submisstion().GetSubmission(subId);
            var hasPrivilegeLock = false;
            if (submission != null && node != null)
            {
                // The leaf's module is used when the node has a leaf; otherwise the folder object
                // must be set.
                var modul = node.LeafObject != null ? node.LeafObject.Module : node.FolderObject.Module;
                hasPrivilegeLock = GetPrivilegeLockSection(modul, submission);
            }

            try
            {
                var dblockSections = this.LockSectionService.GetLockSection(subId);
                if (dblockSections != null)
                {
                    foreach (var dataLockSecton in dblockSections)
                    {
                        var lockSection = new LockSection();
                        lockSection.DataModel = dataLockSecton;
                        // A privileged administrator is treated as owner of all locks in the
                        // module. Callers that skip locks they don't own will then also skip none
                        // of these.
                        lockSection.IsOwner = lockSection.DataModel.LockBy == this.ServiceHelper.LoginService.User.ID|| hasPrivilegeLock;

                        SetLockedUser(lockSection);
                        lockSectionList.Add(lockSection);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("Failed to get lock section: ", ex);
                }
            }

            return lockSectionList;
        }

        /// <summary>
        /// Fills in the names of the user holding the lock. If the user lookup fails, the names
        /// stay empty and the lock is still listed.
        /// </summary>
        private void SetLockedUser(LockSection lockSection)
        {
            try
            {
                var userInfo = this.VELVOVOUser.GetUserById(lockSection.DataModel.LockBy);
                lockSection.LockedByUser = userInfo.Name;
                lockSection.LockedUserFirstName = userInfo.DataModel.FirstName;
                lockSection.LockedUserLastName = userInfo.DataModel.LastName;
            }
            catch (Exception userEx)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("Failed to get lock section user: ", userEx);
                }
            }
        }

        /// <summary>
        /// Does the same as GetLockSectionList, but reads rows from a supplied table instead of the
        /// lock service. The submission is loaded only when none is passed. A null or empty table
        /// gives an empty list.
        /// </summary>
        public IList<LockSection> BuildLockSectionList(long subId, EctdTreeNode node = null, ISubmission submission = null, DataTable lockSectionList = null)
        {
            IList<LockSection> lockSectionListResult = new List<LockSection>();
            if (submission == null)
            {
                submission = Submisstion().GetSubmission(subId);
            }

            var hasPrivilegeLock = false;
            if (submission != null && node != null)
            {
                var modul = node.LeafObject != null ? node.LeafObject.Module : node.FolderObject.Module;
                hasPrivilegeLock = GetPrivilegeLockSection(modul, submission);
            }

            try
            {
                if (lockSectionList != null && lockSectionList.Rows.Count > 0)
                {
                    // subId is a long, so the filter is always a plain numeric comparison on
                    // SubmissionKey.
                    var lockSectionRows = lockSectionList.Select($"SubmissionKey = {subId}");

                    if (lockSectionRows != null && lockSectionRows.Length > 0)
                    {
                        foreach (var row in lockSectionRows)
                        {
                            var lockSection = new FolderNodeLock();
                            // Each column goes through ToString and Parse. A value that does not
                            // parse throws, ends the loop and leaves only the rows built before
                            // it.
                            lockSection.FolderNodeLockKey = long.Parse(row["FolderNodeLockKey"].ToString());
                            lockSection.FolderNodekey = long.Parse(row["FolderNodekey"].ToString());
                            lockSection.SubmissionKey = long.Parse(row["SubmissionKey"].ToString());
                            lockSection.LockBy = long.Parse(row["LockBy"].ToString());
                            // Both ToString and Parse use the current culture, so the date
                            // round-trips within one process.
                            lockSection.LockDate = DateTime.Parse(row["LockDate"].ToString());

                            var lockSectionLogic = new LockSection();
                            lockSectionLogic.DataModel = lockSection;
                            lockSectionLogic.IsOwner = lockSectionLogic.DataModel.LockBy ==
                                                       this.ServiceHelper.LoginService.User.ID || hasPrivilegeLock;

                            SetLockedUser(lockSectionLogic);
                            lockSectionListResult.Add(lockSectionLogic);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("Failed to build lock section: ", ex);
                }
            }

            return lockSectionListResult;
        }

        /// <summary>
        /// Only modules M1 to M5 map to an Add privilege; any other module gives false. The result
        /// needs both the privilege and an administrator login.
        /// </summary>
        public bool GetPrivilegeLockSection(Modules modules, ISubmission submission)
        {
            var hasPrivilegeLock = false;
            switch (modules)
            {
                case Modules.Modules_M1:
                    hasPrivilegeLock = submission.Privileges.GetPrivilege(AccessPrivileges.M1Add);
                    break;
                case Modules.Modules_M2:
                    hasPrivilegeLock = submission.Privileges.GetPrivilege(AccessPrivileges.M2Add);
                    break;
                case Modules.Modules_M3:
                    hasPrivilegeLock = submission.Privileges.GetPrivilege(AccessPrivileges.M3Add);
                    break;
                case Modules.Modules_M4:
                    hasPrivilegeLock = submission.Privileges.GetPrivilege(AccessPrivileges.M4Add);
                    break;
                case Modules.Modules_M5:
                    hasPrivilegeLock = submission.Privileges.GetPrivilege(AccessPrivileges.M5Add);
                    break;
            }

            return hasPrivilegeLock && this.ServiceHelper.LoginService.User.IsAdmin();
        }

        /// <summary>
        /// Returns null when the node has no lock and also on any exception, so callers cannot tell
        /// the two apart. The privilege override applies only when the folder object and its
        /// submission are both given.
        /// </summary>
        public LockSection GetLockSection(long folderNodeKey, IFolderObject folderObject = null)
        {
            try
            {
                // Admin perfomed unlock procedure
                var hasPrivilegeLock = false;
                if (folderObject != null)
                {
                    if (folderObject?.Submission != null)
                    {
                        var modul = folderObject.Module;
                        hasPrivilegeLock = GetPrivilegeLockSection(modul, folderObject.Submission);
                    }
                }

                var dbLockSection = this.LockSectionService.FindLockSection(folderNodeKey);
                if (dbLockSection != null)
                {
                    var lockSection = new LockSection();
                    lockSection.DataModel = dbLockSection;
                    lockSection.IsOwner = lockSection.DataModel.LockBy == this.ServiceHelper.LoginService.User.ID || hasPrivilegeLock;
                    lockSection.LockedByUser = this.VELVOVOUser.GetUserById(lockSection.DataModel.LockBy).Name;

                    lockSection.LockedUserFirstName = this.VELVOVOUser.GetUserById(lockSection.DataModel.LockBy).DataModel.FirstName;
                    lockSection.LockedUserLastName = this.VELVOVOUser.GetUserById(lockSection.DataModel.LockBy).DataModel.LastName;
                    return lockSection;
                }
                else 
                    return null;
            }
            catch (Exception ex) 
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("LockSectionBusiness threw exeption when GetLockSection: ", ex);
                }
                    return null;
                }
            }

        /// <summary>
        /// Locks each selected node together with its whole subtree. All nodes are checked before
        /// anything is inserted, so a Locked or Finalize status, or a lock held by someone else,
        /// throws with nothing written. Once checks pass, a failed insert is logged and skipped,
        /// and the method still returns true.
        /// </summary>
        public bool AddLockSection(long appId, long subId , List<long> folderNodeID)
        {
            var changeStatusNode = new List<IFolderObject>();

            // Iteratively create change status nodes
            foreach (var nodeId in folderNodeID)
            {
                // The list is filled in pre-order, each selected node followed by its descendants.
                CreateListChangeStatus(appId, subId, nodeId, ref changeStatusNode);
            }

            // Get lock section list
            var lockSectionList = this.GetLockSectionList(subId);

            // Before proceeding, check whether the node is free from any locking or dependency
            // If any node is locked or has a dependency, throw an exception
            foreach (var node in changeStatusNode)
            {
                // Exception for locked node
                if (node.FolderNodeStatus == Common.Data.Interface.Enums.FolderStatus.Locked ||
                                node.FolderNodeStatus == Common.Data.Interface.Enums.FolderStatus.Finalize)
                {
                    throw new FormatException("This section is containing Locked or Finalize section");
                }
                

                // Exception for node with loked child active
                var dependentLock = lockSectionList.Where(ls => ls.FolderNodeKey == node.ID && ls.IsOwner == false).FirstOrDefault();
                if (dependentLock != null)
                    throw new FormatException("This section is containing Locked or Finalize section");
            }

            // Iteratively insert lock node
            foreach (var node in changeStatusNode)
            {
                try
                {
                    // Takes a service from the factory instead of the cached LockSectionService,
                    // so setting DataModel here does not touch the shared instance.
                    var lockSectionService = this.GetLockSectionService();
                    lockSectionService.DataModel = new FolderNodeLock()
                                                            {
                                                                FolderNodekey = node.ID,
                                                                SubmissionKey = subId,
                                                                LockBy = this.ServiceHelper.LoginService.User.ID,
                                                                LockDate = DateTime.Now
                                                            };
                    lockSectionService.AddNewLockSection();
                }
                catch (Exception ex)
                {
                    if (Log.IsErrorEnabled)
                    {
                        Log.Error($"Failed to add new lock section for folder node {node.ID}: ", ex);
                    }

                    continue;
                }
            }

            return true;
        }

        /// <summary>
        /// Unlocks the selected nodes. With releaseChildren, their whole subtrees are also
        /// unlocked. Nodes that cannot be released are skipped silently rather than throwing,
        /// unlike AddLockSection.
        /// </summary>
        public bool RemoveLockSection(long appId, long subId , List<long> folderNodeId, bool releaseChildren)
        {
            // The initial application unlock function has been miscoded. The current program intends to be an unlock
            // recursively for any selected node and any of its children.
            if (releaseChildren)
            {
                var changeStatusNode = new List<IFolderObject>();

                foreach (var nodeId in folderNodeId)
                {
                    CreateListChangeStatus(appId, subId, nodeId, ref changeStatusNode);
                }

                var lockSectionList = this.GetLockSectionList(subId);
                
                var isAdmin = ServiceHelper.LoginService.User.IsAdmin();
                // Iterates a copy because changeStatusNode is modified inside the loop. Removing
                // from a list while enumerating it throws InvalidOperationException.
                var currentIteration = new List<IFolderObject>(changeStatusNode);

                // Exclude un-unlockable notes
                foreach (var node in currentIteration)
                {
                    if (node.FolderNodeStatus == Common.Data.Interface.Enums.FolderStatus.Locked || node.FolderNodeStatus == Common.Data.Interface.Enums.FolderStatus.Finalize)
                    {
                        // Exception for locked node
                        changeStatusNode.Remove(node);
                        continue;
                    }

                    // Exception for node with loked child active
                    var dependentLock = lockSectionList.Where(ls => ls.FolderNodeKey == node.ID && !ls.IsOwner && !isAdmin).FirstOrDefault();
                    if (dependentLock != null)
                    {
                        changeStatusNode.Remove(node);
                        continue;
                    }
                }

                // Perform lock node deletion on child
                foreach (var node in changeStatusNode)
                {
                    // Nodes in the subtree that have no lock row are left alone.
                    var selectLockSection = lockSectionList.Where(l => l.FolderNodeKey == node.ID).FirstOrDefault();
                    try
                    {
                        if (selectLockSection != null)
                            this.LockSectionService.DeleteLockSection(selectLockSection.FolderNodeKey);
                    }
                    catch (Exception ex)
                    {
                        if (Log.IsErrorEnabled)
                        {
                            Log.Error($"Failed to delete lock section of folder node {selectLockSection.FolderNodeKey}:", ex);
                        }
                        // Only the message is carried over. Locks deleted before the failure stay
                        // deleted.
                        throw new Exception(ex.Message);
                    }
                 }
            }

            // Main application behaviour: removing lock of a certain node, devoid of its children
            else
            {
                var changeStatusNode = new List<IFolderObject>();

                foreach (var nodeId in folderNodeId)
                {
                    // Only the selected nodes are used; no subtree is expanded and no Locked or
                    // Finalize status is checked in this mode.
                    var selectedNode = this.ApplicationExplorer.GetEctdNode(appId, subId, nodeId, false);
                    changeStatusNode.Add(selectedNode.FolderObject);
                }

                var lockSectionList = this.GetLockSectionList(subId);
                var isAdmin = ServiceHelper.LoginService.User.IsAdmin();
                
                foreach (var node in changeStatusNode)
                {
                    // Skip sections locked by another user
                    var existingLock = lockSectionList.Where(ls => ls.FolderNodeKey == node.ID).FirstOrDefault();
                    // A node with no lock row passes this check, and DeleteLockSection is still
                    // called with its ID.
                    if (existingLock != null && !existingLock.IsOwner && !isAdmin)
                    {
                        continue;
                    }

                    // Delete specified lock section
                    try
                    {
                        this.LockSectionService.DeleteLockSection(node.ID);
                    }
                    catch (Exception ex)
                    {
                        if (Log.IsErrorEnabled)
                        {
                            Log.Error($"Failed to delete lock section of folder node {node.ID}:", ex);
                        }
                        throw new Exception(ex.Message);
                    }
                }
            }
            
            return true;
        }

        /// <summary>
        /// Always false for an administrator. Otherwise returns true at the first node locked by a
        /// different user. An empty list gives false.
        /// </summary>
        public bool IsSectionLockedByAnotherUser(List<long> listNodeId)
        {
            var isAdmin = ServiceHelper.LoginService.User.IsAdmin();
            foreach (var nodeId in listNodeId)
            {
                var lockSection = this.LockSectionService.FindLockSection(nodeId);
                if ((lockSection != null && lockSection.LockBy != this.ServiceHelper.LoginService.User.ID) && !isAdmin)
                {
                    return true;
                }
            }

            return false;
        }        

        /// <summary>
        /// True if any listed node has a lock, whoever holds it. An empty list gives false.
        /// </summary>
        public bool IsSectionLocked(List<long> listNodeId)
        {
            foreach (var nodeId in listNodeId)
            {
                if (this.LockSectionService.FindLockSection(nodeId) != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task. A failure is logged and yields
        /// 0 rather than null.
        /// </summary>
        public Task<long?> RemoveLockSectionByLimitedDateTime()
        {
            long? lockSectionKey;
            try
            {
                lockSectionKey = LockSectionService.DeleteLockSectionByLimitedDateTime();
                return Task.FromResult(lockSectionKey);
        }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("Failed to delete outdated lock sections: ", ex);
                }
                return Task.FromResult<long?>(0);
            }
        }

        public void CreateListChangeStatus(long appId, long subId, long folderNodeID, ref List<IFolderObject> changeStatusNode)
        {
            var selectedNode = this.ApplicationExplorer.GetEctdNode(appId, subId, folderNodeID, false);
            changeStatusNode.Add(selectedNode.FolderObject);
            foreach (IFolderObject child in selectedNode.FolderObject.SubFolders)
            {
                GetChildrenListChangeStatus(child, ref changeStatusNode);
            }
        }

        /// <summary>
        /// Adds the folder and then its descendants depth-first.
        /// </summary>
        public void GetChildrenListChangeStatus(IFolderObject folder, ref List<IFolderObject> changeStatusNode)
        {
            changeStatusNode.Add(folder);
            foreach (var child in folder.SubFolders)
            {
                // Since the item has been explictly casted from 'object' earlier on,
                // further action of assignation is deemed necessary
                GetChildrenListChangeStatus(child as IFolderObject, ref changeStatusNode);
            }
        }

        /// <summary>
        /// Get NodeID Of Sequence in Tree
        /// </summary>
        public List<long> GetNodeIDToRefresh(long appId, long subId, List<long> nodeIds)
        {
            List<long> listSquenceID = new List<long>();
            try 
            {
                // BackgroundLockSection are not permitted to call ApplicationExplorer because of its subscription item
                // Instead, lock section shall utilise explicit parameter.
                foreach (var id in nodeIds)
                {
                    EctdTreeNode selectedNode = this.ApplicationExplorer.GetEctdNode(appId, subId, id, false);
                    var nodeId = GetModuleNodeID(selectedNode);
                    if (!listSquenceID.Contains(nodeId))
                        listSquenceID.Add(nodeId);
                }
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("Failed to get node id to refresh:", ex);
                }
            }
            return listSquenceID;
        }

        /// <summary>
        /// Climbs while the parent is locked and returns the topmost node in that unbroken chain.
        /// The starting node itself need not be locked. A parent with an empty Key counts as the
        /// root. A null node gives 0, but ParentNode must not be null.
        /// </summary>
        public long FindHighestParentNodeLocked(long appId, long subId, EctdTreeNode node)
        {
            if (node != null)
            {
                if (!string.IsNullOrEmpty(node.ParentNode.Key))
                {
                    if (this.LockSectionService.FindLockSection(node.ParentNode.ID) != null)
                    {
                        // Example: A and B locked, with B the parent of C. Starting at C, B is
                        // locked so the climb goes to B, and A is locked so it goes to A. A's
                        // parent is the root, so A's ID is returned.
                        return FindHighestParentNodeLocked(appId, subId, node.ParentNode);
                    }
                    else
                    {
                        return node.ID;
                    }
                }
                else
                {
                    return node.ID;
                }
                
            }
            return 0;
        }

        /// <summary>
        /// Walks up until the parent is null or has ID 0, and returns the last node below that.
        /// Example: root (0) &gt; module 30 &gt; folder 32 &gt; leaf 321 gives 30. A node with no
        /// parent returns its own ID.
        /// </summary>
        public long GetModuleNodeID(EctdTreeNode node)
        {
            EctdTreeNode tmpNode = node;
            long nodeId = tmpNode.ID;
            while (tmpNode.ParentNode != null && tmpNode.ParentNode.ID != 0)
            {
                nodeId = tmpNode.ParentNode.ID;
                tmpNode = tmpNode.ParentNode;
            }
            return nodeId;
        }

        /// <summary>
        /// Skips up past folders whose type is not Normal, Leaf or DTD, and returns the first
        /// matching ancestor's ID. Returns 0 for null input or when the top is reached without a
        /// match.
        /// </summary>
        public long GetParentNormalFolderID(IFolderObject folder)
        {
            if (folder == null)
            {
                return 0;
            }

            if (folder.FolderType != Common.Data.Interface.Enums.FolderType.Normal &&
                                    folder.FolderType != Common.Data.Interface.Enums.FolderType.Leaf &&
                                    folder.FolderType != Common.Data.Interface.Enums.FolderType.DTD)
            {
                if (folder.ParentFolder != null)
                {
                    return GetParentNormalFolderID(folder.ParentFolder);
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return folder.ID;
            }
        }

    }
}
