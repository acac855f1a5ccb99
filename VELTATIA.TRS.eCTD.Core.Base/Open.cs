/*
 * Turns the tables of an eCTD application DataSet into a tree of node group, metadata, folder and
 * leaf objects. InitializeDataSetApplication must run first, because it binds the table fields
 * that every lookup reads. OpenNodeGroup does this, converts one row with Db2NodeGroupObj and then
 * descends through BuildNodeGroupTree. Each node group conversion loads its metadata, builds its
 * folder tree, fills each folder depth first and then loads leaves with their rendition, version,
 * document and comment flags. For non-primary submissions, rows come from a primary node group
 * view and are rekeyed in place to the current submission, under a lock taken from the cache
 * factory.
 */
namespace VELTATIA.TRS.eCTD.Core.Base
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using VELTATIA.TRS.Cache;
    using VELTATIA.TRS.Common.Core.Interface;
    using VELTATIA.TRS.Common.Core.Logic;
    using VELTATIA.TRS.Common.Data.Domain;
    using VELTATIA.TRS.Common.Data.Interface;
    using VELTATIA.TRS.Common.Data.Interface.Enums;
    using VELTATIA.TRS.Common.Logging.Timer;
    using VELTATIA.TRS.Common.Package.Interface;
    using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
    using IServerMefPackage = VELTATIA.TRS.Common.ELNEREN.Package.Interface.IServerMefPackage;
    using IClientMefPackage = VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage;
    using EctdTemplate = VELTATIA.TRS.Common.Core.Logic.EctdTemplate;
    using VELTATIA.TRS.Common.Win.Logic.Helpers;
    using VELTATIA.TRS.eCTD.Agent.Interface;
    using VELTATIA.TRS.WCF.DB.Objects;
    using log4net;
    using Unity;
    using global::Unity;

    /// <summary>
    /// Holds per-open state: the bound tables, a primary node group view and lazily resolved
    /// services. An instance is reused across calls to InitializeDataSetApplication, and some state
    /// is kept between those calls.
    /// </summary>
    public class Open
    {
        #region Fields

        /// <summary>
        /// A single logger for the class, named after the declaring type.
        /// </summary>
        private static readonly ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        // Lock object
        private object _lockObject = null;

        /// <summary>
        /// The application DataSet last passed to InitializeDataSetApplication. The table fields
        /// below are references into it, not copies.
        /// </summary>
        protected DataSet _appDataSet;

        /// <summary>
        /// BuildNodeGroupTree calls FindRows on this table's DefaultView with two keys, owner
        /// submission and parent. The view's Sort must therefore list matching columns in that
        /// order.
        /// </summary>
        protected DataTable _nodegroupTable;
        /// <summary>
        /// Searched by a single node group key, from Db2NodeGroupObj and again when regional
        /// metadata is refreshed.
        /// </summary>
        protected DataTable _metadataTable;
        /// <summary>
        /// Searched with two keys: node group key, then template node ID. A null or empty ID is
        /// passed for a root folder that has no template node ID.
        /// </summary>
        protected DataTable _folderTable;
        /// <summary>
        /// Searched by folder ID. For a linked folder, the primary folder's leaves are added as
        /// well.
        /// </summary>
        protected DataTable _leafTable;
        /// <summary>
        /// Rendition rows are looked up by rendition key. Only the first match is used.
        /// </summary>
        protected DataTable _renditionTable;
        /// <summary>
        /// Version rows are read by CreateDmsVersions, which locks _documentTable rather than this
        /// table.
        /// </summary>
        protected DataTable _versionTable;
        /// <summary>
        /// Document rows are looked up by the document key that a version row carries.
        /// </summary>
        protected DataTable _documentTable;
        /// <summary>
        /// Searched by leaf ID to set HasComments and HasOpenComments.
        /// </summary>
        protected DataTable _commentTable;
        /// <summary>
        /// Db2FolderObject resets the Sort of this table's DefaultView to submission key and
        /// template key. _primaryNodeGroupView gives a second ordering of the same rows.
        /// </summary>
        protected DataTable _primaryNodeGroupTable;
        /// <summary>
        /// Only the first row's CustomStatusKey is read, through OpenCommentStatusKey.
        /// </summary>
        protected DataTable _openCommentStatusTable;
        /// <summary>
        /// Created once per instance and sorted by submission key and parent key. Later calls with
        /// another DataSet keep the view that was built from the first one.
        /// </summary>
        protected DataView _primaryNodeGroupView;

        /// <summary>
        /// Zero means the key has not been read yet. OpenCommentStatusKey keeps trying until it
        /// reads a non-zero value.
        /// </summary>
        private long _openCommentStatusKey = 0;
        /// <summary>
        /// When true, Db2FolderObject calls InsertDb for a folder that has no matching row. When
        /// false, such a folder is left without instance data.
        /// </summary>
        protected bool _syncApplicationFolderStructure = false;

        /// <summary>
        /// Used to determine whether Folderstructure of subsequences (e.g. m2) were changed after primary sequence was changed.
        /// </summary>
        protected bool _openedFromPrimaryApplication = false;

        /// <summary>
        /// SortUtility to sort folder structure
        /// </summary>
        protected SortUtility SortUtil { get; } = new SortUtility();

        /// <summary>
        /// To cache Study Leaf
        /// </summary>
        protected string StudyLeafString { get; } = Enum.GetName(typeof(LeafType), LeafType.Study);

        /// <summary>
        /// This name selects the cache manager whose instance serves as the lock for writes to
        /// shared node group rows.
        /// </summary>
        private const string StringLockObjectForAccessTable = "lockObjectForAccessTable";

        /// <summary>
        /// Formatted with the user name and the submission ID. For example, user u1 and submission
        /// 42 give "SubmissionEditLock_u1_42".
        /// </summary>
        private const string SubmissionEditLockCacheKey = "SubmissionEditLock_{0}_{1}";

        /// <summary>
        /// Cache for ServiceHelper. It is filled on first access.
        /// </summary>
        private IServiceHelper _serviceHelper;

        /// <summary>
        /// Cache for TemplateMapping. It is filled on first access.
        /// </summary>
        private ITemplateMapping _templateMapping;

        /// <summary>
        /// Injected factory delegate. It is called each time a cache manager is needed, both for
        /// the lock object and for the section lock list.
        /// </summary>
        [Dependency]
        public Func<ICacheFactory> CacheFactoryService { get; set; }

        /// <summary>
        /// Lock object used for Open operations.
        /// </summary>
        public object LockObjectForAccessTable => _lockObject ?? (_lockObject = CacheFactoryService().GetCacheManager(StringLockObjectForAccessTable));

        /// <summary>
        /// Injected delegate. ServiceHelper calls it at most once successfully.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> ServiceHelperInstance { get; set; }

        ///<summary>
        /// Resolved service helper
        ///</summary>
        public IServiceHelper ServiceHelper
        {
            // Resolves the helper on first use and keeps it. If no delegate was injected, the
            // getter returns null and tries again on the next access.
            get
            {
                if (_serviceHelper == null && ServiceHelperInstance != null)
                {
                    _serviceHelper = ServiceHelperInstance();
                }
                return _serviceHelper;
            }
        }

        /// <summary>
        /// Currently locked sections.
        /// </summary>
        private IList<long> _lockSectionList { get; set; }

        /// <summary>
        /// delegate with dependency
        /// </summary>
        [Dependency]
        public Func<ISubmission> SubmissionInstance { get; set; }

        /// <summary>
        /// delegate with dependency
        /// </summary>
        [Dependency]
        public Func<INodeGroup> NodeGroupInstance { get; set; }

        /// <summary>
        /// delegate with dependency
        /// </summary>
        [Dependency]
        public Func<IFolderObject> FolderObjectInstance { get; set; }

        /// <summary>
        /// delegate with dependency
        /// </summary>
        [Dependency]
        public Func<IDmsRendition> DmsRenditionObjectInstance { get; set; }

        /// <summary>
        /// delegate with dependency
        /// </summary>
        [Dependency]
        public Func<IDmsVersion> CreateDmsVersion { get; set; }

        /// <summary>
        /// delegate with dependency
        /// </summary>
        [Dependency]
        public Func<ITemplateMapping> TemplateMappingInstance { get; set; }

        /// <summary>
        /// Resolve instanceTemplateMapping
        /// </summary>
        protected ITemplateMapping TemplateMapping
        {
            // Same lazy pattern as ServiceHelper. Db2FolderObject relies on it to get template
            // mappings.
            get
            {
                if (_templateMapping == null && TemplateMappingInstance != null)
                {
                    _templateMapping = TemplateMappingInstance();
                }

                return _templateMapping;
            }
        }

        /// <summary>
        /// Called by CreateDmsDocument for each document row that is found.
        /// </summary>
        [Dependency]
        public Func<IDmsDocument> CreateIDmsDocument { get; set; }

        [Dependency]
        public Func<IFolderObject> CreateFolderObject { get; set; }

        /// <summary>
        /// Used by CreateMEFLeafObject only when AgentService is null.
        /// </summary>
        [OptionalDependency]
        public Lazy<ITrsApplication> TrsApplication { get; set; }

        /// <summary>
        /// CreateMEFLeafObject checks this first. A non-null Lazy is enough to choose it, even
        /// before its Value is created.
        /// </summary>
        [OptionalDependency]
        public Lazy<IAgentServices> AgentService { get; set; }

        #endregion Fields

        #region Properties

        /// <summary>
        /// The status key that marks a comment as open. GetLeafObjects compares each comment's
        /// CommentStatus text with this key's text.
        /// </summary>
        private long OpenCommentStatusKey
        {
            get
            {
                // While the cached value is 0, the table is checked on every access. Once a
                // non-zero key is read, it stays cached.
                if (_openCommentStatusKey == 0)
                {
                    // With no table or no rows, the key stays 0. Open comments are then matched
                    // against the text "0".
                    if (_openCommentStatusTable != null && _openCommentStatusTable.Rows.Count > 0)
                    {
                        // long.Parse throws if the cell's text is not a whole number.
                        _openCommentStatusKey = long.Parse(_openCommentStatusTable.Rows[0]["CustomStatusKey"].ToString());
                    }
                }

                return _openCommentStatusKey;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Binds each table field by table name. A missing table leaves its field null, and the
        /// later lookup on it fails. The primary node group view is built only if it does not exist
        /// yet.
        /// </summary>
        protected void InitializeDataSetApplication(DataSet ds, bool openedFromPrimaryApplication)
        {
            _appDataSet = ds;
            _nodegroupTable = ds.Tables["ectd_nodegroup"];
            _metadataTable = ds.Tables["ectd_metadata"];
            _folderTable = ds.Tables["ectd_foldernode"];
            _leafTable = ds.Tables["ectd_leafnodeAll"];
            _renditionTable = ds.Tables["velvovo_dmsrendition"];
            _versionTable = ds.Tables["velvovo_dmsversion"];
            _documentTable = ds.Tables["velvovo_dmsdocument"];
            _commentTable = ds.Tables["ectd_comment"];
            _primaryNodeGroupTable = ds.Tables["ectd_primary_nodegroup"];
            // Double-checked creation. The outer test avoids taking the lock on later calls, and
            // the inner test stops a second thread from building the view again.
            if (_primaryNodeGroupView == null)
            {
                lock (LockObjectForAccessTable)
                {
                    if (_primaryNodeGroupView == null)
                    {
                        _primaryNodeGroupView = CreateDataView(ds, _primaryNodeGroupTable);
                    }
                }
            }

            // Read by OpenCommentStatusKey. The cached key is not reset here, so a key read from
            // an earlier DataSet stays in use.
            _openCommentStatusTable = ds.Tables["ectd_opencommentstatus"];
            // Records whether the open came from the primary application. The flag is stored here
            // for later use.
            _openedFromPrimaryApplication = openedFromPrimaryApplication;
        }

        /// <summary>
        /// Recursively attaches child node group objects to parent. It looks up rows whose parent
        /// is parent.ID, converts each one and then descends into it. Recursion stops at a node
        /// group with no child rows.
        /// </summary>
        protected virtual void BuildNodeGroupTree(INodeGroup parent, ISubmission sub, DataSet dsApplication)
        {
            // in case of primary sub
            DataRowView[] drvNodeGroups = null;
            // The key order (owner submission ID, parent ID) must match the Sort of
            // _nodegroupTable's DefaultView.
            drvNodeGroups = _nodegroupTable.DefaultView.FindRows(new object[] { parent.OwnerSubmission.ID, parent.ID });

            // in case of non-primary sub, the non-primary node groups need to be found from primary submission
            if (sub.IsNonPrimarySubmission())
            {
                // For a non-primary submission, this replaces the result above with rows from the
                // primary node group view. Those rows are keyed by the primary submission key and
                // the same parent ID.
                drvNodeGroups = _primaryNodeGroupView.FindRows(new object[] { sub.PrimarySubmissionKey, parent.ID });
            }

            // No child rows means a leaf of the node group tree, so the recursion ends here.
            if (drvNodeGroups.Length == 0)
            {
                return;
            }

            // node group list need to be sorted in lexicographical order
            SortUtil.QuickSort(drvNodeGroups, 0, drvNodeGroups.Length - 1);

            // Children are handled in sorted order. Each child's whole subtree is built before its
            // next sibling.
            foreach (DataRowView drv in drvNodeGroups)
            {
                // convert data rows into node group objects
                INodeGroup ng = Db2NodeGroupObj(parent, drv.Row);
                // Db2NodeGroupObj has already loaded the child's metadata and folders by this
                // point. Here the child is only linked into the tree.
                ng.ParentGroup = parent;
                (parent.NodeGroups as NodeGroupCollection).Add(ng);
                // ng.OwnerSubmission is copied from the parent, so below the first level the
                // non-primary check uses the parent's owner. The sub passed to OpenNodeGroup is
                // only used at the top level.
                BuildNodeGroupTree(ng, ng.OwnerSubmission, dsApplication);
            }
        }

        /// <summary>
        /// Adding the missed node groups from primary submission to non-primary submission except for the region and ICH.
        /// If any node group misses in non-primary sending it would be added and when it is going to read the folders from the New Node group
        /// it would add the missing leafs as well.
        /// </summary>
        /// <param name="parent">the parent of added node groups</param>
        protected virtual void AddNodeGroupsFromPrimaryToNonPrimary(INodeGroup parent)
        {
            // Any failure is logged and then rethrown wrapped in a new exception, so the caller's
            // open fails.
            try
            {
                DataRowView[] drvNodeGroups;
                DataRowView drvNodeGroup = null;

                // Stays -1 for ICH and regional templates, so the lookup below finds primary rows
                // whose ParentKey is -1. Otherwise it becomes the parent's own node group key.
                long primarySubmissionParentKey = -1;

                // Both template checks return false in this class, so only an override can keep
                // the key at -1.
                if (!ICHTemplateForGroupSubmission(parent.Template.Name) && !RegionalTemplateForGroupSubmission(parent.Template.Name)) // This check is to prevent any irrelevant row add of template data.
                {
                    primarySubmissionParentKey = parent.DataModel.NodeGroupKey;
                }

                // Uses the primary node group view, sorted by submission key and parent key, with
                // the parent's primary submission key.
                drvNodeGroups = _primaryNodeGroupView.FindRows(new object[] { parent.PrimarySubmissionKey, primarySubmissionParentKey });

                if (drvNodeGroups == null || drvNodeGroups.Length == 0)
                {
                    return;
                }

                // For other templates the rows are added by the recursive helper, which repeats
                // the same lookup. The loop below then matches nothing, so drvNodeGroup stays null
                // and the method returns at the second empty check.
                if (!ICHTemplateForGroupSubmission(parent.Template.Name) && !RegionalTemplateForGroupSubmission(parent.Template.Name)) // This condition is to make sure that this particular method does not add duplicate entry for Regional Template and ICH Template.
                {
                    AddNodeGroupPrimaryToNonPrimaryExceptRegionAndICH(parent);
                }

                foreach (DataRowView row in drvNodeGroups)
                {
                    // Resolves each row's template by TemplateKey, so that rows can be matched by
                    // template name.
                    IEctdTemplate template = ServiceHelper.TemplateManager.GetEctdTemplateById<EctdTemplate>(Convert.ToInt64(row.Row["TemplateKey"]));

                    // Only a row whose template name equals the parent's is taken, and only for
                    // regional or ICH templates. The first such row wins.
                    if (template.Name == parent.Template.Name && (RegionalTemplateForGroupSubmission(parent.Template.Name) || ICHTemplateForGroupSubmission(parent.Template.Name))) // Synchronise Regional template and ICH template
                    {
                        drvNodeGroup = row;
                        break;
                    }
                }

                // Refresh the metadata only for regional templates
                if (RegionalTemplateForGroupSubmission(parent.Template.Name) && drvNodeGroup != null)
                {
                    // Both caches of metadata are cleared first, so the primary node group's
                    // metadata replaces the parent's instead of being added to it.
                    parent.RecursiveProperties = null;
                    parent.Properties.Clear();

                    // The key is passed to FindRows as a string, not as a long.
                    string drvNodeGroupKey = drvNodeGroup.Row["NodeGroupKey"].ToString();
                    DataRowView[] drMetaData = _metadataTable.DefaultView.FindRows(drvNodeGroupKey);
                    Db2MetaDataObj(parent, drMetaData);

                    // Relations are rebuilt only when at least one metadata row was copied.
                    if (drMetaData.Length != 0)
                    {
                        parent.RefreshRelation();
                    }
                }

                // for System.InvalidOperationException: Collection was modified; enumeration operation may not execute.
                // need to use copied dataRow in primary application.
                DataRowView[] drvChildren = null;

                // Children are searched under the matched primary node group, not under the parent
                // itself.
                if (drvNodeGroup != null)
                {
                    drvChildren = _primaryNodeGroupView.FindRows(new object[] { parent.PrimarySubmissionKey, drvNodeGroup.Row["NodeGroupKey"] });
                }

                if (drvChildren == null || drvChildren.Length == 0)
                {
                    return;
                }

                // node group list need to be sorted in lexicographical order
                SortUtil.QuickSort(drvChildren, 0, drvChildren.Length - 1);
                // Processed in sorted order. A non-ELNEREN child is converted and then recursed
                // into before the next child is handled.
                foreach (DataRowView drvChild in drvChildren)
                {
                    IEctdTemplate childTemplate = ServiceHelper.TemplateManager.GetEctdTemplateById<EctdTemplate>(Convert.ToInt64(drvChild.Row["TemplateKey"]));
                    // Children whose template is named exactly "us-admin" are skipped, together
                    // with their subtrees.
                    if (string.Equals(childTemplate.Name, "us-admin"))
                    {
                        continue;
                    }

                    if (drvChild["TemplateCategory"].ToString() == "ELNEREN")
                    {
                        // ELNEREN rows are not turned into objects at this point. The primary row is
                        // rekeyed to this submission and this parent. A copy of its values is then
                        // added to the node group table, so the normal folder and leaf lookups can
                        // find it later. Note that the original row in the primary table keeps the
                        // new keys.
                        lock (LockObjectForAccessTable)
                        {
                            drvChild.Row["SubmissionKey"] = parent.DataModel.SubmissionKey.ToString();
                            drvChild.Row["ParentKey"] = parent.DataModel.NodeGroupKey;
                            _nodegroupTable.Rows.Add(drvChild.Row.ItemArray);
                        }
                    }
                    else
                    {
                        // A row that already belongs to this submission is used unchanged and not
                        // marked virtual.
                        bool isVirtual = false;
                        // A row from another submission is rekeyed in place, under the shared
                        // lock, to this submission and this parent. It is then flagged virtual.
                        if (Convert.ToInt64(drvChild.Row["SubmissionKey"]) != parent.DataModel.SubmissionKey)
                        {
                            lock (LockObjectForAccessTable)
                            {
                                drvChild.Row["SubmissionKey"] = parent.DataModel.SubmissionKey.ToString();
                                drvChild.Row["ParentKey"] = parent.DataModel.NodeGroupKey;
                            }

                            isVirtual = true;
                        }

                        // The flagged row is converted into a node group object, which loads its
                        // metadata and folders.
                        INodeGroup ng = Db2NodeGroupObj(parent, drvChild.Row, isVirtual);
                        ng.ParentGroup = parent;

                        (parent.NodeGroups as NodeGroupCollection).Add(ng);

                        // The child's subtree is synchronised through this same method, so the
                        // template checks are applied again at each level.
                        AddNodeGroupsFromPrimaryToNonPrimary(ng);
                    }
                }
            }
            catch (Exception ex)
            {
                // The inner exception is kept when the error is wrapped, so the original cause
                // stays available.
                Log.Error("AddNodeGroupsFromPrimaryToNonPrimary Errors: " + ex.Message);
                throw new Exception("Add all Node groups of non-primary to the parent node group of primary errors", ex);
            }
        }

        /// <summary>
        /// Adding the missed node groups from primary submission to non-primary submission except for the region and ICH.
        /// If any node group misses in non-primary sending it would be added and when it is going to read the folders from the New Node group
        /// it would add the missing leafs as well.
        /// </summary>
        /// <param name="parent">the parent of added node groups</param>
        protected virtual void AddNodeGroupPrimaryToNonPrimaryExceptRegionAndICH(INodeGroup parent)
        {
            // Copies the primary rows under parent.DataModel.NodeGroupKey into the parent,
            // recursing through each non-ELNEREN child. It does nothing when the primary view has
            // no rows under that key.
            DataRowView[] drvRegionNodeGroups = null;

            // The lookup key is the parent's own node group key. Every row found therefore already
            // has ParentKey equal to it, so only SubmissionKey is rewritten below.
            drvRegionNodeGroups = _primaryNodeGroupView.FindRows(new object[] { parent.PrimarySubmissionKey, parent.DataModel.NodeGroupKey });

            if (drvRegionNodeGroups == null || drvRegionNodeGroups.Length == 0)
            {
                return;
            }

            // node group list need to be sorted in lexicographical order
            SortUtil.QuickSort(drvRegionNodeGroups, 0, drvRegionNodeGroups.Length - 1);

            foreach (DataRowView drv in drvRegionNodeGroups)
            {
                // An ELNEREN row is rekeyed in place and a copy of its values is added to the node
                // group table. No object is made and no recursion follows.
                if (drv["TemplateCategory"].ToString() == "ELNEREN")
                {
                    lock (LockObjectForAccessTable)
                    {
                        drv.Row["SubmissionKey"] = parent.DataModel.SubmissionKey.ToString();
                        _nodegroupTable.Rows.Add(drv.Row.ItemArray);
                    }
                }
                else
                {
                    bool isVirtual = false;

                    // A row from another submission is moved to this submission and marked
                    // virtual. A row that is already this submission's own is used as it is.
                    if (Convert.ToInt64(drv.Row["SubmissionKey"]) != parent.DataModel.SubmissionKey)
                    {
                        lock (LockObjectForAccessTable)
                        {
                            drv.Row["SubmissionKey"] = parent.DataModel.SubmissionKey.ToString();
                        }

                        isVirtual = true;
                    }

                    // Db2NodeGroupObj loads the child's metadata and folder tree before the child
                    // is linked into the parent.
                    INodeGroup ng = Db2NodeGroupObj(parent, drv.Row, isVirtual);
                    ng.ParentGroup = parent;

                    (parent.NodeGroups as NodeGroupCollection).Add(ng);

                    // Recurses with the child as the new parent, which walks the primary subtree
                    // down to rows that have no children.
                    AddNodeGroupPrimaryToNonPrimaryExceptRegionAndICH(ng);
                }
            }
        }

        /// <summary>
        /// Adds one metadata object per row to nodeGroup.Properties in sorted order. The caller's
        /// array is sorted in place.
        /// </summary>
        protected virtual void Db2MetaDataObj(INodeGroup nodeGroup, DataRowView[] metadatarows)
        {
            // An empty input adds nothing and leaves the existing properties as they are.
            if (metadatarows.Length == 0)
            {
                return;
            }

            // meta data need to be sorted in lexicographical order
            SortUtil.QuickSort(metadatarows, 0, metadatarows.Length - 1);
            foreach (DataRowView drv in metadatarows)
            {
                // Each metadata object is created by the node group itself and then filled from
                // its row.
                IMetaData md = nodeGroup.CreateMetaData();
                md.NodeGroup = nodeGroup;
                md.DataModel = md.Data2Object(drv.Row);

                (nodeGroup.Properties as MetaDataCollection).Add(md);
            }
        }

        /// <summary>
        /// Builds a node group from a row, sharing the parent's owner submission. It then loads the
        /// group's metadata and its folders with their leaves, so the returned group is complete.
        /// </summary>
        protected virtual INodeGroup Db2NodeGroupObj(INodeGroup parentNodeGroup, DataRow row, bool isVirtual = false)
        {
            INodeGroup nodeGroup = NodeGroupInstance();

            nodeGroup.OwnerSubmission = parentNodeGroup.OwnerSubmission;

            nodeGroup.DataModel = nodeGroup.Data2Object(row);

            // Marks the group virtual when PrimarySubmissionKey parses as an int that differs from
            // the parent's SubmissionKey. For example, 12 against 15 gives virtual. A DBNull or
            // out-of-range value fails TryParse and leaves the flag untouched.
            int num = 0;
            if (int.TryParse(row["PrimarySubmissionKey"].ToString(), out num))
            {
                if (int.Parse(row["PrimarySubmissionKey"].ToString()) != parentNodeGroup.DataModel.SubmissionKey)
                    nodeGroup.IsVirtual = true;
            }

            // Metadata rows are found by the new group's own ID, which Data2Object has just set
            // from the row.
            DataRowView[] metaDatas = _metadataTable.DefaultView.FindRows(nodeGroup.ID);
            Db2MetaDataObj(nodeGroup, metaDatas);

            // Get the rootfolder of nodegroup.
            Db2FolderObject(nodeGroup);

            return nodeGroup;
        }

        /// <summary>
        /// Node groups in the METADATA category and deleted node groups get no folder tree at all.
        /// </summary>
        protected virtual void Db2FolderObject(INodeGroup nodeGroup)
        {
            if (nodeGroup.Template.Category != "METADATA" && !Convert.ToBoolean(nodeGroup.DataModel.IsDeleted))
            {
                // BuildFolderTree must run before RootFolder is read. The mapping is fetched once
                // and shared by every folder in the tree.
                nodeGroup.BuildFolderTree();

                Hashtable mappingDic = TemplateMapping.GetTemplateMappings(nodeGroup.Template.Type, nodeGroup.Template.Version);

                AttachFolderObject(nodeGroup.RootFolder, mappingDic);
            }
        }

        /// <summary>
        /// Depth-first, pre-order walk. Each folder is filled from its row before its sub-folders
        /// are visited.
        /// </summary>
        protected virtual void AttachFolderObject(IFolderObject folder, Hashtable mappingDic)
        {
            Db2FolderObject(folder, mappingDic);
            foreach (IFolderObject childFolder in folder.SubFolders)
            {
                AttachFolderObject(childFolder, mappingDic);
            }
        }

        /// <summary>
        /// Finds this folder's instance row and fills it. For a non-primary node group, the
        /// matching folder of the primary node group is also found, so that the primary folder's
        /// leaves can be merged in.
        /// </summary>
        protected virtual void Db2FolderObject(IFolderObject currentFolder, Hashtable mappingDic)
        {
            try
            {
                // A folder with no node group is skipped, because every lookup here is keyed by
                // that node group's key.
                if (currentFolder.NodeGroup == null)
                    return;

                DataRowView[] folderRows = new DataRowView[0];
                DataRowView[] addedFolderRows = new DataRowView[0];
                INodeGroup primaryNodeGroup = null;

                // A folder with no template node ID is matched by a NULL ID first, and then by an
                // empty ID if no row was found.
                if (string.IsNullOrEmpty(currentFolder.TemplateNodeID))
                {
                    folderRows = FindRowsByKeys(_folderTable, new object[] { currentFolder.NodeGroup.DataModel.NodeGroupKey, DBNull.Value });
                    if (folderRows.Length == 0)
                    {
                        folderRows = FindRowsByKeys(_folderTable, new object[] { currentFolder.NodeGroup.DataModel.NodeGroupKey, string.Empty });
                    }
                }
                else
                {
                    // For a non-primary node group, the primary node group with the same template
                    // key is found. Its folder with the same template node ID becomes the source
                    // of extra leaves.
                    if (!currentFolder.NodeGroup.IsPrimaryNodeGroup)
                    {
                        DataRowView[] primaryNodeGroupRows = new DataRowView[0];
                        long primarySubmissionKey = currentFolder.NodeGroup.PrimarySubmissionKey;

                        // A primary submission key of -1 means there is no primary submission to
                        // link to.
                        if (primarySubmissionKey != -1)
                        {
                            // The sort is changed under the table lock, which FindRowsByKeys also
                            // takes. This keeps the sort change apart from the lookup that
                            // follows.
                            lock (_primaryNodeGroupTable)
                            {
                                _primaryNodeGroupTable.DefaultView.Sort = "submissionkey, templatekey";
                            }

                            primaryNodeGroupRows = FindRowsByKeys(
                                _primaryNodeGroupTable,
                                new object[] { primarySubmissionKey, currentFolder.NodeGroup.DataModel.TemplateKey });

                            if (primaryNodeGroupRows.Length != 0)
                            {
                                lock (primaryNodeGroupRows)
                                {
                                    primaryNodeGroup = NodeGroupInstance();
                                    primaryNodeGroup.DataModel = primaryNodeGroup.Data2Object(primaryNodeGroupRows[0].Row);

                                    addedFolderRows = FindRowsByKeys(
                                        _folderTable,
                                        new object[] { primaryNodeGroup.DataModel.NodeGroupKey, currentFolder.TemplateNodeID });
                                }
                            }
                        }
                    }

                    // The folder's own row is always searched by its node group key and template
                    // node ID, whether or not a primary folder was found.
                    folderRows = FindRowsByKeys(_folderTable, new object[] { currentFolder.NodeGroup.DataModel.NodeGroupKey, currentFolder.TemplateNodeID });
                }

                // With no instance row, the folder keeps its template-only state and loads no
                // leaves.
                if (folderRows.Length == 0)
                {
                    // No rows found in instnce database
                    if (_syncApplicationFolderStructure)
                    {
                        currentFolder.InsertDb();
                    }
                }
                else
                {
                    // retrieve instance data from data row into folder object
                    currentFolder.DataModel = currentFolder.Data2Object(folderRows[0].Row);

                    // Sets the folder's Module from the template mapping when its template node ID
                    // has an entry. Otherwise Module keeps its current value.
                    if (mappingDic.Contains(currentFolder.TemplateNodeID))
                    {
                        ITemplateMapping map = mappingDic[currentFolder.TemplateNodeID] as ITemplateMapping;
                        currentFolder.Module = map.Module;
                    }

                    // When a primary folder was found, the two-parameter overload merges its
                    // leaves with this folder's own. Otherwise only the folder's own leaves are
                    // loaded.
                    if (addedFolderRows != null && addedFolderRows.Length != 0)
                    {
                        IFolderObject primaryFolder = FolderObjectInstance();
                        primaryFolder.DataModel = primaryFolder.Data2Object(addedFolderRows[0].Row);
                        GetLeafObjects(currentFolder, primaryFolder);
                    }
                    else
                    {
                        GetLeafObjects(currentFolder);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown wrapped, so a single bad folder stops the
                // whole open.
                Log.Error("Db2FolderObject Core Base " + ex.Message);
                throw new Exception("Converts data row (ectd_foldernode) into folder object errors", ex);
            }
        }

        /// <summary>
        /// Returns the first version row for the key, with its document attached, or null when no
        /// row matches. Both lookups run under the _documentTable lock.
        /// </summary>
        private IDmsVersion CreateDmsVersions(long key)
        {
            lock (_documentTable)
            {
                DataRowView[] dataViewVersions = _versionTable.DefaultView.FindRows(key);
                if (dataViewVersions.Length != 0)
                {
                    IDmsVersion dv = CreateDmsVersion();
                    dv.Data2Object(dataViewVersions[0].Row);
                    // CreateDmsDocument returns null when no document row matches, so Document can
                    // be left null.
                    dv.Document = CreateDmsDocument(dv.DmsDocumentKey.Value);
                    return dv;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns an object built from the first document row for the key, or null when none
        /// matches.
        /// </summary>
        private IDmsDocument CreateDmsDocument(long key)
        {
            DataRowView[] dataViewDocs = _documentTable.DefaultView.FindRows(key);
            if (dataViewDocs.Length != 0)
            {
                IDmsDocument dd = CreateIDmsDocument();
                dd.Data2Object(dataViewDocs[0].Row);
                return dd;
            }

            return null;
        }

        /// <summary>
        /// Replaces the folder's leaves with those of both the folder and its primary folder,
        /// sorted together. Exceptions are only logged, so a failure leaves the leaves that were
        /// inserted before it.
        /// </summary>
        protected virtual void GetLeafObjects(IFolderObject currentFolder, IFolderObject primaryFolder)
        {
            try
            {
                if (currentFolder == null)
                    return;

                List<DataRowView> drvLeafs = new List<DataRowView>();

                // new folder is linked to primary folder
                currentFolder.PrimaryFolderNodeKey = primaryFolder.ID;

                // No children nodes
                currentFolder.ClearLeafNodes();

                DataRowView[] drvs = FindRowsByKey(_leafTable, currentFolder.ID);
                if (drvs != null && drvs.Length != 0)
                {
                    drvLeafs.AddRange(drvs);
                }

                DataRowView[] drv1s = FindRowsByKey(_leafTable, primaryFolder.ID);
                if (drv1s != null && drv1s.Length != 0)
                {
                    drvLeafs.AddRange(drv1s);
                }

                // With no rows in either folder, the folder is left empty after the clear above.
                if (drvLeafs.Count == 0)
                    return;

                // Leaf list need to be sorted in lexicographical order
                DataRowView[] sortedLeafs = drvLeafs.ToArray();
                SortUtil.QuickSort(sortedLeafs, 0, sortedLeafs.Length - 1);

                foreach (DataRowView drv in sortedLeafs)
                {
                    ILeafObject leaf = CreateInstanceLeafObject(drv, currentFolder);
                    leaf.DataModel = leaf.Data2Object(drv.Row);
                    leaf.ParentFolder = currentFolder;

                    // A leaf with no rendition key keeps no rendition. A key with no matching
                    // rendition row also leaves it without one.
                    if (drv["DmsRenditionKey"] != DBNull.Value)
                    {
                        long dmsRenditionKey = Convert.ToInt64(drv["DmsRenditionKey"]);
                        DataRowView[] drRenditions = FindRowsByKey(_renditionTable, dmsRenditionKey);
                        if (drRenditions.Length != 0)
                        {
                            IDmsRendition dr = DmsRenditionObjectInstance();
                            dr.Data2Object(drRenditions[0].Row);
                            leaf.DmsRendition = dr;
                            dr.Version = CreateDmsVersions(dr.DmsVersionKey.Value);
                        }
                    }

                    // Find out whether the leaf has comments and open comments
                    DataRowView[] drComments = FindRowsByKey(_commentTable, leaf.ID);
                    // HasComments becomes true if any comment row has IsDeleted text "0". For
                    // example, rows "1" and "0" give true, while rows that are all "1" give false.
                    if (drComments != null && drComments.Length != 0)
                    {
                        leaf.HasComments = false;
                        int num = 0;
                        foreach (DataRowView drDeleted in drComments)
                        {
                            if (drDeleted["IsDeleted"].ToString() == num.ToString())
                            {
                                leaf.HasComments = true;
                                break;
                            }
                        }

                        // HasOpenComments is set when any comment's status text equals the open
                        // status key. It is never set to false in this branch.
                        foreach (DataRowView drStatus in drComments)
                        {
                            if (drStatus["CommentStatus"].ToString() == this.OpenCommentStatusKey.ToString())
                            {
                                leaf.HasOpenComments = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        leaf.HasComments = false;
                        leaf.HasOpenComments = false;
                    }

                    // A folder that cannot hold leaves still receives every leaf whose Operation
                    // is not Delete.
                    if (currentFolder.CanHaveLeaf)
                    {
                        currentFolder.InsertLeaf(leaf);
                    }
                    else
                    {
                        if (leaf.Operation != VELTATIA.TRS.Common.Data.Interface.Enums.Operation.Delete)
                            currentFolder.InsertLeaf(leaf);
                    }

                    // The application-wide Leafs table is keyed by leaf ID. The first leaf added
                    // for an ID stays, and the SyncRoot lock guards concurrent fills from
                    // different folders.
                    lock (currentFolder.NodeGroup.OwnerSubmission.Application.Leafs.SyncRoot)
                    {
                        if (!currentFolder.NodeGroup.OwnerSubmission.Application.Leafs.Contains(leaf.ID))
                            currentFolder.NodeGroup.OwnerSubmission.Application.Leafs.Add(leaf.ID, leaf);
                    }
                }
            }
            catch (Exception ex)
            {
                // Not rethrown, unlike the one-parameter overload, so the open goes on with the
                // remaining folders.
                Log.Error("GetLeafObjects two params " + ex.Message);
            }
        }

        // only for open pending submission
        protected virtual void GetLeafObjects(IFolderObject folder)
        {
            try
            {
                if (folder == null)
                    return;

                // The folder is cleared before it is refilled, so a second call rebuilds the leaf
                // list instead of adding to it.
                folder.ClearLeafNodes();

                // Only this folder's own leaf rows are read here. No primary folder is merged.
                DataRowView[] drs = FindRowsByKey(_leafTable, folder.ID);
                if (drs.Length == 0)
                    return;

                // Leaf list need to be sorted in lexicographical order
                SortUtil.QuickSort(drs, 0, drs.Length - 1);
                foreach (DataRowView dr1 in drs)
                {
                    ILeafObject leaf = CreateInstanceLeafObject(dr1, folder);
                    leaf.DataModel = leaf.Data2Object(dr1.Row);
                    leaf.ParentFolder = folder;

                    // Renditions and versions are loaded the same way as in the two-parameter
                    // overload.
                    if (dr1["DmsRenditionKey"] != DBNull.Value)
                    {
                        long dmsRenditionKey = Convert.ToInt64(dr1["DmsRenditionKey"]);
                        DataRowView[] drRenditions = FindRowsByKey(_renditionTable, dmsRenditionKey);
                        if (drRenditions.Length != 0)
                        {
                            IDmsRendition dr = DmsRenditionObjectInstance();
                            dr.Data2Object(drRenditions[0].Row);
                            leaf.DmsRendition = dr;
                            dr.Version = CreateDmsVersions(dr.DmsVersionKey.Value);
                        }
                    }

                    // Find out whether the leaf has comments and open comments
                    DataRowView[] drComments = FindRowsByKey(_commentTable, leaf.ID);
                    // The comment flags follow the same rules as the other overload: any IsDeleted
                    // of "0" counts, and any status equal to the open key counts.
                    if (drComments != null && drComments.Length != 0)
                    {
                        leaf.HasComments = false;
                        int num = 0;
                        foreach (DataRowView drDeleted in drComments)
                        {
                            if (drDeleted["IsDeleted"].ToString() == num.ToString())
                            {
                                leaf.HasComments = true;
                                break;
                            }
                        }

                        foreach (DataRowView drStatus in drComments)
                        {
                            if (drStatus["CommentStatus"].ToString() == this.OpenCommentStatusKey.ToString())
                            {
                                leaf.HasOpenComments = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        leaf.HasComments = false;
                        leaf.HasOpenComments = false;
                    }

                    // The insert rules are the same as in the other overload: a folder that cannot
                    // hold leaves still takes every leaf except those marked Delete.
                    if (folder.CanHaveLeaf)
                    {
                        folder.InsertLeaf(leaf);
                    }
                    else
                    {
                        if (leaf.Operation != VELTATIA.TRS.Common.Data.Interface.Enums.Operation.Delete)
                            folder.InsertLeaf(leaf);
                    }

                    // The leaf is registered application-wide by ID, under the same SyncRoot lock
                    // as the other overload.
                    lock (folder.NodeGroup.OwnerSubmission.Application.Leafs.SyncRoot)
                    {
                        if (!folder.NodeGroup.OwnerSubmission.Application.Leafs.Contains(leaf.ID))
                            folder.NodeGroup.OwnerSubmission.Application.Leafs.Add(leaf.ID, leaf);
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the two-parameter overload, this one rethrows wrapped after logging, so
                // the caller sees the failure.
                Log.Error("GetLeafObjects one param" + ex.Message);
                throw new Exception("Retrieves the Leaf Objects of the folder", ex);
            }
        }

        /// <summary>
        /// The entry point for opening one node group. It binds the DataSet, builds the group from
        /// drNodeGroup, adds it under parentNodeGroup and then builds the subtree below it. The
        /// timer logs the whole open under the name "OpenNodeGroup".
        /// </summary>
        public virtual INodeGroup OpenNodeGroup(INodeGroup parentNodeGroup, ISubmission sub, DataSet dsApplication, DataRow drNodeGroup, bool openedFromPrimaryApplication)
        {
            using (LogTimerFactory.DatabaseRunTimer(Log, "OpenNodeGroup"))
            {
                // Must run first, because Db2NodeGroupObj and BuildNodeGroupTree read the table
                // fields that it sets.
                this.InitializeDataSetApplication(dsApplication, openedFromPrimaryApplication);

                INodeGroup nodeGroup = Db2NodeGroupObj(parentNodeGroup, drNodeGroup);
                nodeGroup.ParentGroup = parentNodeGroup;
                (parentNodeGroup.NodeGroups as NodeGroupCollection).Add(nodeGroup);
                BuildNodeGroupTree(nodeGroup, sub, dsApplication);
                return nodeGroup;
            }
        }

        /// <summary>
        /// Always false here. An override that returns true makes
        /// AddNodeGroupsFromPrimaryToNonPrimary synchronise ICH node groups and their children from
        /// the primary submission.
        /// </summary>
        public virtual bool ICHTemplateForGroupSubmission(string templateName)
        {
            return false;
        }

        /// <summary>
        /// Always false here. An override that returns true also makes the regional metadata
        /// refresh happen.
        /// </summary>
        public virtual bool RegionalTemplateForGroupSubmission(string templateName)
        {
            return false;
        }

        /// <summary>
        /// Selects the leaf factory by the row's LeafType text. The folder's own factory is used
        /// for everything except Study leaves.
        /// </summary>
        public virtual ILeafObject CreateInstanceLeafObject(DataRowView dr, IFolderObject folder)
        {
            // The leaf type is compared with the enum name Study. Study leaves come from the ELNEREN
            // package that matches the submission's ELNEREN version.
            if (dr["LeafType"].ToString() == StudyLeafString)
            {
                return CreateMEFLeafObject(folder.Submission.ElnerenVersion);
            }
            else
                return folder.CreateLeafObject();
        }

        /// <summary>
        /// Prefers the agent service when the property is set, and otherwise falls back to the
        /// client application. The as cast gives null when the client package is not an
        /// IClientMefPackage.
        /// </summary>
        public virtual ILeafObject CreateMEFLeafObject(string version)
        {
            if (this.AgentService != null)
            {
                IServerMefPackage mef = this.AgentService.Value.FindElnerenMefPackage(version);
                return mef.LeafObject.CreateLeafObject();
            }
            else
            {
                IClientMefPackage mef = this.TrsApplication.Value.FindElnerenMefPackage(version) as IClientMefPackage;
                return mef.LeafObject.CreateLeafObject();
            }
        }

        /// <summary>
        /// Multi-key lookup that locks the table, the same lock taken when its view's sort is
        /// changed. Any exception is logged and turned into an empty array, so callers see "no
        /// rows" instead of an error.
        /// </summary>
        protected virtual DataRowView[] FindRowsByKeys(DataTable dataTable, object[] keys)
        {
            try
            {
                lock (dataTable)
                {
                    return dataTable.DefaultView.FindRows(keys);
                }
            }
            catch (Exception e)
            {
                Log.Error("FindRowsByKeys " + e.Message);
                return new DataRowView[] { };
            }
        }

        /// <summary>
        /// Single-key version of FindRowsByKeys, with the same locking and the same empty result on
        /// any exception.
        /// </summary>
        protected virtual DataRowView[] FindRowsByKey(DataTable dataTable, long key)
        {
            try
            {
                lock (dataTable)
                {
                    return dataTable.DefaultView.FindRows(key);
                }
            }
            catch (Exception e)
            {
                Log.Error("FindRowsByKey " + e.Message);
                return new DataRowView[] { };
            }
        }

        /// <summary>
        /// Reads the user's edit lock list for a submission from the cache only once per instance.
        /// Later calls return the first result whatever submission ID they pass.
        /// </summary>
        private IList<long> GetLockSectionList(long submissionID)
        {
            if (_lockSectionList == null)
            {
                _lockSectionList = new List<long>();

                // Read the sections, which are currently locked by the user.
                ICacheManager cacheManager = CacheFactoryService().GetCacheManager(ServiceHelper.LoginService.User.Name, typeof(Submission).FullName);
                // Built from the same user name that selects the cache manager.
                string sectionLockObjectKey = string.Format(SubmissionEditLockCacheKey, ServiceHelper.LoginService.User.Name, submissionID);
                // A cached value that is missing or of any other type leaves the list empty.
                if (cacheManager.GetData(sectionLockObjectKey) is IList<long> locks)
                {
                    _lockSectionList = locks;
                }
            }

            return _lockSectionList;
        }

        /// <summary>
        /// To create a data view, which based on the node group table.
        /// It sorts by SubmissionKey and ParentKey.
        /// </summary>
        /// <param name="ds">data set application</param>
        /// <param name="nodeGroupTable">ectd_nodegroup</param>
        /// <returns>a data view</returns>
        public DataView CreateDataView(DataSet ds, DataTable nodeGroupTable)
        {
            // The view comes from the DataSet's DefaultViewManager and sorts the node group rows
            // by submission key and parent key. Lookups on it must therefore pass keys in that
            // order.
            DataView dataView = ds.DefaultViewManager.CreateDataView(nodeGroupTable);
            dataView.Sort = "submissionkey, parentkey";
            return dataView;
        }

        #endregion Methods
    }
}
