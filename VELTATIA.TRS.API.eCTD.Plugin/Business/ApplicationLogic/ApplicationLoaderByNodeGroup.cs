/*
 * Runs the staged loading of an eCTD application from OnThreadStart, choosing stages from the
 * OpenFlag bits it was created with. Each stage fetches one or more DataSets through lazily
 * created repositories and hands them to a single ApplicationLoader. That loader's Load decides
 * from the tables present what to attach: level 0 and level 1 node group trees, then leaves, then
 * documents, versions, renditions and comments. Before the node group stages ask for data, they
 * resolve the logged-in user's user groups and send a key list built from the user and those
 * groups. One loader serves every stage of a run and is disposed when OnThreadStart ends.
 */
using System;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VeltatiaLogger = log4net.Core.ILogger;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using Unity;
using Unity.Injection;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Security.Base;
using System.Collections;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.ApplicationLogic
{
    public class ApplicationLoaderByNodeGroup : AbstractApplicationLoader
    {
        #region Injected dependency

        /// <summary>
        /// Pattern for every repository below: the factory is invoked on first access only and its
        /// result cached. With no factory injected the property returns null.
        /// </summary>
        [Dependency]
        public Func<IDBNodeGroupRepository> GetDBNodeGroupRepository { get; set; }
        IDBNodeGroupRepository _dbNodeGroupRepository;
        protected IDBNodeGroupRepository DBNodeGroupRepository
        {
            get {
                if (_dbNodeGroupRepository == null && GetDBNodeGroupRepository != null) {
                    _dbNodeGroupRepository = GetDBNodeGroupRepository();
                }
                return _dbNodeGroupRepository;
            }
        }

        [Dependency]
        public Func<IDBEctdMetaDataRepository> GetDBEctdMetaDataRepository { get; set; }
        IDBEctdMetaDataRepository _dbEctdMetaDataRepository;
        protected IDBEctdMetaDataRepository DBEctdMetaDataRepository
        {
            get {
                if (_dbEctdMetaDataRepository == null && GetDBEctdMetaDataRepository != null) {
                    _dbEctdMetaDataRepository = GetDBEctdMetaDataRepository();
                }
                return _dbEctdMetaDataRepository;
            }
        }

        [Dependency]
        public Func<IDBFolderNodeRepository> GetDBFolderNodeRepository { get; set; }
        IDBFolderNodeRepository _dbFolderNodeRepository;
        protected IDBFolderNodeRepository DBFolderNodeRepository
        {
            get {
                if (_dbFolderNodeRepository == null && GetDBFolderNodeRepository != null) {
                    _dbFolderNodeRepository = GetDBFolderNodeRepository();
                }
                return _dbFolderNodeRepository;
            }
        }

        [Dependency]
        public Func<IDBLeafNodeRepository> GetDBLeafNodeRepository { get; set; }
        IDBLeafNodeRepository _dbLeafNodeRepository;
        protected IDBLeafNodeRepository DBLeafNodeRepository
        {
            get {
                if (_dbLeafNodeRepository == null && GetDBLeafNodeRepository != null) {
                    _dbLeafNodeRepository = GetDBLeafNodeRepository();
                }
                return _dbLeafNodeRepository;
            }
        }

        [Dependency]
        public Func<IDBDmsDocumentRepository> GetDBDmsDocumentRepository { get; set; }
        IDBDmsDocumentRepository _dbDmsDocumentRepository;
        protected IDBDmsDocumentRepository DBDmsDocumentRepository
        {
            get {
                if (_dbDmsDocumentRepository == null && GetDBDmsDocumentRepository != null) {
                    _dbDmsDocumentRepository = GetDBDmsDocumentRepository();
                }
                return _dbDmsDocumentRepository;
            }
        }

        [Dependency]
        public Func<IDBDmsVersionRepository> GetDBDmsVersionRepository { get; set; }
        IDBDmsVersionRepository _dbDmsVersionRepository;
        protected IDBDmsVersionRepository DBDmsVersionRepository
        {
            get {
                if (_dbDmsVersionRepository == null && GetDBDmsVersionRepository != null) {
                    _dbDmsVersionRepository = GetDBDmsVersionRepository();
                }
                return _dbDmsVersionRepository;
            }
        }

        [Dependency]
        public Func<IDBDmsRenditionRepository> GetDBDmsRenditionRepository { get; set; }
        IDBDmsRenditionRepository _dbDmsRenditionRepository;
        protected IDBDmsRenditionRepository DBDmsRenditionRepository
        {
            get {
                if (_dbDmsRenditionRepository == null && GetDBDmsRenditionRepository != null) {
                    _dbDmsRenditionRepository = GetDBDmsRenditionRepository();
                }
                return _dbDmsRenditionRepository;
            }
        }

        [Dependency]
        public Func<IDBCommentRepository> GetDBCommentRepository { get; set; }
        IDBCommentRepository _dbCommentRepository;
        protected IDBCommentRepository DBCommentRepository
        {
            get {
                if (_dbCommentRepository == null && GetDBCommentRepository != null) {
                    _dbCommentRepository = GetDBCommentRepository();
                }
                return _dbCommentRepository;
            }
        }
        #endregion

        #region "Func variables"

        /// <summary>
        /// Builds the loader for one run, with this object as its controller and _app as the
        /// application to fill.
        /// </summary>
        [Dependency]
        public Func<IApplicationLoader, IEctdApplication, ApplicationLoader> CreateApplicationLoader { get; set; }

        [Dependency]
        public Func<TrsUser> CreateTrsUser { get; set; }
        TrsUser _trsUser = null;
        /// <summary>
        /// Created through CreateTrsUser on first read and reused afterwards; null when no factory
        /// was injected.
        /// </summary>
        public TrsUser VELVOVOUser
        {
            get
            {
                if (_trsUser == null && CreateTrsUser != null)
                {
                    _trsUser = CreateTrsUser();
                }
                return _trsUser;
            }
        }

        /// <summary>
        /// Invoked anew on each LoadListUserGroup call, unlike the cached repositories.
        /// </summary>
        [Dependency]
        public Func<UserGroup> GetUserGroupService { get; set; }

        #endregion

        public ApplicationLoaderByNodeGroup(object appObject, OpenFlag flags) : base(appObject, flags)
        {
        }

        protected ApplicationLoader _loader = null;

        /// <summary>
        /// Stages run in a fixed order: level 0 tree, level 1 tree, leaves, then leaf detail. Level
        /// 1 and the leaf step walk the sub.RootNodeGroup that level 0 made. Each stage runs only
        /// while every earlier one returned true.
        /// </summary>
        public override void OnThreadStart()
        {
            try
            {
                bool needTree = (_flags & OpenFlag.NodeGroup) > 0;
                bool needRoot = (_flags & OpenFlag.Root) > 0;
                bool needLeaf = (_flags & OpenFlag.Leafs) > 0;
                bool needDetail = (_flags & OpenFlag.LeafDetail) > 0;
                int step = 0;
                if (needTree)
                    step += 4;
                if (needRoot)
                    step += 4;
                if (needLeaf)
                    step += 1;
                if (needDetail)
                    step += 1;
                bool isError = false;
                // One loader serves every stage, so Load calls build on the object graph left by
                // the previous ones.
                _loader = CreateApplicationLoader(this, _app);
                if (!isError && needTree)
                {
                    isError = !GetNodeGroup(0);
                }
                if (!isError && needRoot)
                {
                    isError = !GetNodeGroup(1);
                }
                if (!isError && needLeaf)
                {
                    isError = !GetLeafObjects();
                }
                if (!isError && needDetail)
                {
                    isError = !GetLeafDetail();
                }
            }
            finally
            {
                // Runs even when a stage throws.
                _loader.Dispose();
            }
        }

        /// <summary>
        /// Level 0 asks for the application data with includeParent false. Any other level sets it
        /// and also applies extended access.
        /// </summary>
        protected bool GetNodeGroup(int level)
        {
            var isDetail = level != 0;
            var user = GetServiceHelper().LoginService.User;

            // Prefers the key from the user's data model and falls back to ID. If both are null,
            // userKey is null and LoadListUserGroup returns an empty list.
            var userKey = user?.DataModel?.UserKey ?? user?.ID;

            // Passes 1 as adminType; LoadListUserGroup fills its list only when that equals
            // (long)UserGroupType.User. The task comes from Task.FromResult with no other await,
            // so .Result does not wait. Entries are anonymous objects, read through dynamic to
            // take their key.
            var lstUserGroupKey = LoadListUserGroup(1, userKey).Result.Cast<dynamic>().Select(x => (long)x.key).ToList();

            // The key list is the group keys followed by the user key. For example, groups 5 and 9
            // for user 3 give "5,9,3"; with no groups it is just the user key.
            DataSet ds = GetApplicationIncrementallyByKey(isDetail, _app.ID, lstUserGroupKey.Count > 0 ? string.Join(",", lstUserGroupKey) + "," + userKey : userKey.ToString());
            if (isDetail)
            {
                // Extended access is built from the tbExtendedAccess table of the same data set,
                // the user key and the number of groups found.
                this._app.GetExtendedAccess(userKey.Value, true, lstUserGroupKey.Count, ds.Tables["tbExtendedAccess"]);
            }

            // The filter flag is pushed to the loader before every Load, so a SetFilterDetach call
            // made between stages applies from the next one.
            _loader.SetFilterDetach(this.IsFilterDetach);
            _loader.Load(ds, level);
            return true;
        }

        bool IsFilterDetach = false;
        public void SetFilterDetach(bool isFilterDetach = false)
        {
            this.IsFilterDetach = isFilterDetach;
        }

        /// <summary>
        /// Level 0 is passed, but Load acts only on the tables that are set, here the leaf rows for
        /// the whole application.
        /// </summary>
        protected bool GetLeafObjects()
        {
            DataSet ds = new DataSet();
            ds = GetLeafNodesbyApplication(_app.ID);
            _loader.Load(ds, 0);
            return true;
        }

        /// <summary>
        /// Documents, versions, renditions and comments are merged into one DataSet because Load
        /// attaches renditions only when rendition, version and document tables arrive in the same
        /// call.
        /// </summary>
        protected bool GetLeafDetail()
        {
            DataSet ds = new DataSet();
            ds = GetAllDocumentsbyApplication(_app.ID);
            DataSet dsTemp = GetVersionsbyApplication(_app.ID);
            ds.Merge(dsTemp);
            DataSet dsTemp1 = GetAllRenditionsbyApplication(_app.ID);
            ds.Merge(dsTemp1);
            DataSet dsTemp2 = GetAllCommentsbyApplication(_app.ID);
            ds.Merge(dsTemp2);
            _loader.Load(ds, 0);
            return true;
        }

        /// <summary>
        /// These methods forward to one lazily created repository each, passing their arguments
        /// through unchanged.
        /// </summary>
        public DataSet GetNodeGroupsIncludePrimarySubmission(bool includeParent, long applicationId)
        {
            return DBNodeGroupRepository.GetNodeGroupsIncludePrimarySubmission(includeParent, applicationId);
        }

        public DataSet GetPrimaryNodeGroups(bool includeParent, long applicationId)
        {
            return DBNodeGroupRepository.GetPrimaryNodeGroups(includeParent, applicationId);
        }

        public DataSet GetMetadatasIncludePrimary(bool includeParent, long applicationId)
        {
            return DBEctdMetaDataRepository.GetMetadatasIncludePrimary(includeParent, applicationId);
        }

        public DataSet GetFolderNodesIncludePrimary(bool includeParent, long applicationId)
        {
            return DBFolderNodeRepository.GetFolderNodesIncludePrimary(includeParent, applicationId);
        }
        public DataSet GetLeafNodesIncludePrimary(bool includeParent, long applicationId)
        {
            return DBLeafNodeRepository.GetLeafNodesIncludePrimary(includeParent, applicationId);
        }
        public DataSet GetLeafNodesbyApplication(long applicationId)
        {
            return DBLeafNodeRepository.GetLeafNodesByApplicationIncludePrimary(applicationId);
        }
        public DataSet GetAllDocumentsbyApplication(long applicationId)
        {
            return DBDmsDocumentRepository.GetDocumentsIncludePrimaryByApplication(applicationId);
        }
        public DataSet GetVersionsbyApplication(long applicationId)
        {
            return DBDmsVersionRepository.GetVersionsIncludePrimarybyApplication(applicationId);
        }
        public DataSet GetAllRenditionsbyApplication(long applicationId)
        {
            return DBDmsRenditionRepository.GetAllRenditionsIncludePrimarybyApplication(applicationId);
        }
        public DataSet GetAllCommentsbyApplication(long applicationId)
        {
            return DBCommentRepository.GetAllCommentsIncludePrimarybyApplication(applicationId);
        }
        public DataSet GetSpecialNodeGroupsIncludePrimarySubmission(bool includeParent, long applicationId)
        {
            return DBNodeGroupRepository.GetSpecialNodeGroupsIncludePrimarySubmission(includeParent, applicationId);
        }

        /// <summary>
        /// userkey is the comma-separated list built in GetNodeGroup; DBApplicationRepository comes
        /// from the base class.
        /// </summary>
        public DataSet GetApplicationIncrementallyByKey(bool includeParent, long applicationId, string userkey = null)
        {
            return DBApplicationRepository.GetApplicationIncrementallyByKey(includeParent, applicationId, userkey);
        }

        /// <summary>
        /// Returns one entry for each activated user group the user belongs to, with fields key,
        /// isMember and isSystemAdministrator. A null user key returns an empty list at once. A key
        /// of 0 skips the user lookup, so no group matches and the list is empty. Any adminType
        /// other than UserGroupType.User also returns an empty list.
        /// </summary>
        public async Task<ArrayList> LoadListUserGroup(long adminType, long? userKey)
        {
            Hashtable userGroupKeyBelong = new Hashtable();
            ArrayList lstUserGroupKeys = new ArrayList();
            if (!userKey.HasValue)
                return lstUserGroupKeys;

            bool isMemberOfSystemAdministrator = false, isUserLogAdmin = false;

            if (adminType == (long)UserGroupType.User)
            {
                if (userKey != 0L)
                {
                    var user = VELVOVOUser.GetUser(userKey.Value, true);
                    isUserLogAdmin = user.IsSystem;

                    // The Hashtable serves as a set of the IDs of groups related to the user; its
                    // values stay null.
                    foreach (IGroup group in user.GetRelations(false))
                    {
                        userGroupKeyBelong[group.ID] = null;
                    }
                }
                foreach (UserGroup userGroup in GetUserGroupService().GetUserGroups())
                {
                    // Reset for each group and then set from the user's IsSystem flag, so every
                    // entry carries the same isSystemAdministrator value.
                    isMemberOfSystemAdministrator = false;
                    if (userGroup.IsActivated)
                    {
                        if (isUserLogAdmin)
                        {
                            isMemberOfSystemAdministrator = true;
                        }
                        if (userGroupKeyBelong.ContainsKey(userGroup.ID))
                        {
                            // key takes the group's DataModel.UserKey, which GetNodeGroup casts
                            // back to long.
                            lstUserGroupKeys.Add(new { key = userGroup.DataModel.UserKey, isMember = true, isSystemAdministrator = isMemberOfSystemAdministrator });
                        }
                    }
                }//for
            }
            // All work above runs synchronously; the completed task only satisfies the async
            // signature.
            return await Task.FromResult(lstUserGroupKeys);
        }

        /// <summary>
        /// Disposes the base first, then the loader if one is still held, and clears the field.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            if (_loader != null)
            {
                _loader.Dispose();
                _loader = null;
            }
        }
    }
}
