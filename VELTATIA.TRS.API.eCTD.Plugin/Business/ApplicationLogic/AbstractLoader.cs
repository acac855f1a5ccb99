/*
 * Builds an in-memory tree of submission node groups, folders, leaves, metadata, renditions and
 * comments from the tables of a DataSet, using sorted DataView lookups instead of queries.
 * PrepareDataTable must run first: it picks up the known tables and sets each view's sort, which
 * fixes the key columns every later FindRows call must pass. BuildNodeGroupTree then walks parent
 * keys recursively, and Db2NodeGroupObj turns each row into a node group, adds metadata, builds
 * and fills its folder tree, and reads leaves with their DMS rendition, version, document and
 * comment data. For grouped submissions, node groups, metadata and folder data of the primary
 * submission are copied under the non-primary one, sometimes by rewriting key columns in place.
 * ResetAfterProcessData or Dispose clears the tables and drops the references.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Logic.Helpers;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using Unity;
using EctdTemplate = VELTATIA.TRS.Common.Core.Logic.EctdTemplate;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.ApplicationLogic
{
    /// <summary>
    /// Building the data tree according to the dataset
    /// </summary>
    public class AbstractLoader : IDisposable
    {
        private IServiceHelper _serviceHelper;
        protected DataTable _nodegroupTable;
        protected DataTable _metadataTable;
        protected DataTable _folderTable;
        protected DataTable _leafTable;
        protected DataTable _renditionTable;
        protected DataTable _versionTable;
        protected DataTable _documentTable;
        protected DataTable _commentTable;
        protected DataTable _numLeafTable;
        protected DataTable _primaryNodeGroupTable;
        protected IApplicationLoader _appController;
        /// <summary>
        /// Checked by BuildNodeGroupTree: while false, a node group with a template and a primary
        /// submission key also pulls in node groups from the primary submission.
        /// </summary>
        protected bool _rootInitialized;
        /// <summary>
        /// When true, PrepareDataTable also hides detached leaves; it is read only there, so
        /// SetFilterDetach must be called before PrepareDataTable.
        /// </summary>
        protected bool _isFilterDetach;

        [Dependency]
        public Func<IDmsRendition> CreateDmsRendition { get; set; }
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        /// <summary>
        /// Resolves the helper once from the injected factory and caches it; it stays null if no
        /// factory was injected, and then template lookups through it fail.
        /// </summary>
        protected IServiceHelper ServiceHelper
        {
            get
            {
#pragma warning disable CA1508 // Avoid dead conditional code
                if (_serviceHelper == null && GetServiceHelper != null)
#pragma warning restore CA1508 // Avoid dead conditional code
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        [Dependency]
        public Func<DmsVersion> CreateDmsVersion { get; set; }
        [Dependency]
        public Func<IDmsDocument> CreateIDmsDocument { get; set; }

        /// <summary>
        /// Maps a leaf ID to its DMS rendition key. GetLeafObjects stores the key here when the
        /// rendition, version or document table is missing, and AttachDmsRendition prefers it over
        /// the leaf's own key on a later pass. Only Dispose clears it.
        /// </summary>
        protected Hashtable _renditionKeyTable = new Hashtable();
        private SortUtility _sortUtility = new SortUtility();

        [Dependency]
        public System.Lazy<VELTATIA.TRS.Common.Package.Interface.ITrsApplication> TrsApplication { get; set; }


        /// <summary>
        /// Initializes a new instance of the AbstractLoader class.
        /// </summary>
        /// <param name="appController">the ApplicationController instance</param>
        public AbstractLoader(IApplicationLoader appController)
        {
            _appController = appController;
        }


        /// <summary>
        /// Reset after process data
        /// </summary>
        public virtual void ResetAfterProcessData()
        {
            // These are the DataSet's own tables, not copies, so Clear empties their rows for
            // anything else that holds the same DataSet.
            foreach (DataTable dataTable in new[] { _nodegroupTable, _metadataTable, _folderTable, _leafTable, _renditionTable,
                _versionTable, _documentTable, _commentTable, _numLeafTable, _primaryNodeGroupTable })
            {
                if (dataTable != null)
                {
                    dataTable.Clear();
                }
            }

            // Nulling the fields makes every attach method return early until PrepareDataTable
            // runs again; _renditionKeyTable is kept.
            _nodegroupTable = _metadataTable = _folderTable = _leafTable = _renditionTable = _versionTable
                = _documentTable = _commentTable = _numLeafTable = _primaryNodeGroupTable = null;
        }

        /// <summary>
        /// Prepare datatable information
        /// </summary>
        /// <param name="ds"></param>
        public virtual void PrepareDataTable(DataSet ds)
        {
            // All fields are reset first, so a table missing from this DataSet leaves its field
            // null instead of keeping the table from an earlier call.
            _nodegroupTable = _metadataTable = _folderTable = _leafTable = _renditionTable = _versionTable
                 = _documentTable = _commentTable = _numLeafTable = _primaryNodeGroupTable = default(DataTable);

            if (ds.Tables.Contains("ectd_nodegroup"))
            {
                _nodegroupTable = ds.Tables["ectd_nodegroup"];
                // The sort columns set here are the index that FindRows uses, so each later lookup
                // passes its key values in this order, for example submission ID then parent node
                // group key.
                _nodegroupTable.DefaultView.Sort = "submissionkey,parentkey";
            }
            if (ds.Tables.Contains("ectd_metadata"))
            {
                _metadataTable = ds.Tables["ectd_metadata"];
                _metadataTable.DefaultView.Sort = "nodegroupkey";
            }
            if (ds.Tables.Contains("ectd_foldernode"))
            {
                _folderTable = ds.Tables["ectd_foldernode"];
                _folderTable.DefaultView.Sort = "nodegroupkey,templatenodeid";
            }
            if (ds.Tables.Contains("ectd_leafnodeAll"))
            {
                _leafTable = ds.Tables["ectd_leafnodeAll"];
                _leafTable.DefaultView.Sort = "foldernodekey";
                // Rows with isdeleted other than 0 are never returned by FindRows on this view, so
                // deleted leaves never become leaf objects.
                string filter = _isFilterDetach ? "isdeleted=0 and (isdetached = 0 or isdetached is null)" : "isdeleted=0";
                _leafTable.DefaultView.RowFilter = filter ?? "";
            }
            if (ds.Tables.Contains("velvovo_dmsrendition"))
            {
                _renditionTable = ds.Tables["velvovo_dmsrendition"];
                _renditionTable.DefaultView.Sort = "dmsrenditionkey";
            }
            if (ds.Tables.Contains("velvovo_dmsversion"))
            {
                _versionTable = ds.Tables["velvovo_dmsversion"];
                _versionTable.DefaultView.Sort = "dmsversionkey";
            }
            if (ds.Tables.Contains("velvovo_dmsdocument"))
            {
                _documentTable = ds.Tables["velvovo_dmsdocument"];
                _documentTable.DefaultView.Sort = "dmsdocumentkey";
            }
            if (ds.Tables.Contains("ectd_comment"))
            {
                _commentTable = ds.Tables["ectd_comment"];
                _commentTable.DefaultView.Sort = "leafnodekey";
            }
            if (ds.Tables.Contains("ectd_num_leaf"))
            {
                _numLeafTable = ds.Tables["ectd_num_leaf"];
                _numLeafTable.DefaultView.Sort = "foldernodekey";
            }
            if (ds.Tables.Contains("ectd_primary_nodegroup"))
            {
                _primaryNodeGroupTable = ds.Tables["ectd_primary_nodegroup"];
                // AddNodeGroupsFromPrimaryToNonPrimary and
                // AddNodeGroupPrimaryToNonPrimaryExceptRegionAndICH change this sort to
                // submissionkey, parentkey before their lookups, because they search by parent
                // key.
                _primaryNodeGroupTable.DefaultView.Sort = "submissionkey, templatekey";
            }
        }

        /// <summary>
        /// Build node group tree by submission id
        /// </summary>
        /// <param name="parent"></param>
        protected virtual void BuildNodeGroupTree(INodeGroup parent)
        {
            // A null parent or a missing node group table ends the recursion without building
            // anything.
            if (parent == null || _nodegroupTable == null) { return; }
            // A PrimarySubmissionKey of -1 marks a submission without a primary. Only regional or
            // ICH group-submission templates start the copy from the primary submission.
            if (!_rootInitialized && parent.Template != null && parent.PrimarySubmissionKey != -1)
            {
                if (CheckRegionalTemplate(parent) || CheckIchTemplate(parent))
                    AddNodeGroupsFromPrimaryToNonPrimary(parent);
            }
            // Finds the child rows of this parent: the key pair matches the view sort, submission
            // ID then the parent's node group key.
            DataRowView[] rows = _nodegroupTable.DefaultView.FindRows(new object[] { parent.OwnerSubmission.ID, parent.DataModel.NodeGroupKey });

            // Stop recursion when no row found
            if (rows.Length == 0)
            {
                return;
            }
            // Rows are ordered by the sort utility before creation, so children are added to the
            // parent's collection in that order.
            _sortUtility.QuickSort(rows, 0, rows.Length - 1);

            foreach (DataRowView row in rows)
            {
                var newParent = Db2NodeGroupObj(parent, row.Row);
                // Depth first: each new node group's own children are built before its next
                // sibling is handled.
                BuildNodeGroupTree(newParent);              
            }
           
        }

        /// <summary>
        /// Copies node groups of the primary submission under a node group of the non-primary one.
        /// For a regional or ICH parent it finds the primary row with the same template name, takes
        /// that row's metadata and folder data, and then creates or queues that row's children. For
        /// any other parent the copy is done by AddNodeGroupPrimaryToNonPrimaryExceptRegionAndICH.
        /// </summary>
        protected virtual void AddNodeGroupsFromPrimaryToNonPrimary(INodeGroup parent)
        {
            DataRowView[] primaryRows = null;
            DataRowView chageRow = null;
            // The key stays -1 for regional and ICH parents, so the lookup below returns the
            // primary submission's rows whose parentkey is -1; any other parent searches by its
            // own node group key.
            long nodegroupKey = -1;
            if (!CheckIchTemplate(parent) && !CheckRegionalTemplate(parent))
            {
                nodegroupKey = parent.DataModel.NodeGroupKey;
            }
            // Needed because PrepareDataTable sorts this view by submissionkey, templatekey, and
            // FindRows must be given values for the current sort columns.
            _primaryNodeGroupTable.DefaultView.Sort = "submissionkey, parentkey";
            primaryRows = _primaryNodeGroupTable.DefaultView.FindRows(new object[] { parent.PrimarySubmissionKey, nodegroupKey });
            if ((primaryRows == null) || (primaryRows.Length == 0)) { return; }
            // For a parent that is neither regional nor ICH, the other method copies the whole
            // primary subtree. The loop below then finds no match, chageRow stays null, and the
            // method returns at the nonPrimaryRows check.
            if (!(CheckIchTemplate(parent) || CheckRegionalTemplate(parent)))
                AddNodeGroupPrimaryToNonPrimaryExceptRegionAndICH(parent);
            foreach (var row in primaryRows)
            {
                // Picks the primary row whose template has the same name as the parent's template;
                // only the first match is used.
                if (parent.CreateEctdTemplate().GetEctdTemplateById(Convert.ToInt64(row.Row["TemplateKey"])).Name == parent.Template.Name)
                {
                    if (CheckRegionalTemplate(parent) || CheckIchTemplate(parent))
                    {
                        chageRow = row;
                        // Send the propertity changes for region and ich data nodegroup to region and ich loader
                        break;
                    }
                }
            }

            // For a regional parent, metadata is taken from the matched primary node group and
            // merged into the parent's properties after they are reset.
            if (CheckRegionalTemplate(parent) && chageRow != null)
            {
                parent.RecursiveProperties = null;
                string importedModuleRegionChildNodeGroup = chageRow.Row["NodeGroupKey"].ToString();
                DataRowView[] importedModuleRegionChildNodeGroupRow = _metadataTable.DefaultView.FindRows(importedModuleRegionChildNodeGroup);
                Db2MetaDataObj(parent, importedModuleRegionChildNodeGroupRow);
                if (importedModuleRegionChildNodeGroupRow.Length > 0)
                    parent.RefreshRelation();
            }
            if (chageRow != null)
            {
                // Fills the parent's folders from the primary node group's folder rows, matched by
                // template node ID.
                AttachFolderObject(parent.RootFolder, Convert.ToInt64(chageRow.Row["NodeGroupKey"]));
            }
            DataRowView[] nonPrimaryRows = null;
            if (chageRow != null)
            {
                // Children of the matched primary node group, searched with the primary submission
                // key and that node group's key as parent.
                nonPrimaryRows = _primaryNodeGroupTable.DefaultView.FindRows(
                            new object[] { parent.PrimarySubmissionKey, chageRow.Row["NodeGroupKey"] });
            }
            if ((nonPrimaryRows == null) || (nonPrimaryRows.Length == 0)) { return; }
            _sortUtility.QuickSort(nonPrimaryRows, 0, nonPrimaryRows.Length - 1);
            foreach (DataRowView row in nonPrimaryRows)
            {
                // Rows whose template is named us-admin are skipped and are not copied to the
                // non-primary submission.
                if (parent.CreateEctdTemplate().GetEctdTemplateById(Convert.ToInt64(row.Row["TemplateKey"])).Name != "us-admin")
                {
                    if (row["TemplateCategory"].ToString() == "ELNEREN")
                    {
                        // ELNEREN rows are only added to the node group table under this submission
                        // and parent. They become objects later, when BuildNodeGroupTree reaches
                        // them through the sorted view.
                        row.Row["SubmissionKey"] = parent.DataModel.SubmissionKey.ToString();
                        row.Row["ParentKey"] = parent.DataModel.NodeGroupKey;
                        _nodegroupTable.Rows.Add(row.Row.ItemArray);
                    }
                   else
                     {
                        // A row from another submission is rewritten in place to this submission
                        // and parent and flagged virtual. The DataView re-indexes the changed row,
                        // so later lookups by the primary keys no longer find it.
                        Boolean isVirtual = false;
                        if (Convert.ToInt64(row.Row["SubmissionKey"]) != parent.DataModel.SubmissionKey)
                        {
                            row.Row["SubmissionKey"] = parent.DataModel.SubmissionKey.ToString();
                            row.Row["ParentKey"] = parent.DataModel.NodeGroupKey;
                            isVirtual = true;
                        }
                        // Each copied node group is handled again by this method, which for
                        // non-regional, non-ICH templates copies its primary subtree through the
                        // other method.
                        var newPrimaryNonParent = Db2NodeGroupObj(parent, row.Row, isVirtual);
                        AddNodeGroupsFromPrimaryToNonPrimary(newPrimaryNonParent);
                    }
                }

            }
        }

        /// <summary>
        /// Recursively copies every descendant row of the primary submission under the given
        /// parent. Rows from another submission get this submission's key and the parent's key
        /// before Db2NodeGroupObj turns them into non-virtual node groups.
        /// </summary>
        protected virtual void AddNodeGroupPrimaryToNonPrimaryExceptRegionAndICH(INodeGroup parent)
        {
            DataRowView[] nonPrimaryRows = null;
            // The sort must match the key pair used below: primary submission key, then the
            // parent's node group key.
            _primaryNodeGroupTable.DefaultView.Sort = "submissionkey, parentkey";

            nonPrimaryRows = _primaryNodeGroupTable.DefaultView.FindRows(
                           new object[] { parent.PrimarySubmissionKey, parent.DataModel.NodeGroupKey });

            if ((nonPrimaryRows == null) || (nonPrimaryRows.Length == 0)) { return; }
            _sortUtility.QuickSort(nonPrimaryRows, 0, nonPrimaryRows.Length - 1);
            foreach (var row in nonPrimaryRows)
            {
                // The key columns are changed on the primary table's own row, so the same row is
                // not found again under the primary keys.
                if (Convert.ToInt64(row.Row["SubmissionKey"]) != parent.DataModel.SubmissionKey)
                {
                    row.Row["SubmissionKey"] = parent.DataModel.SubmissionKey.ToString();
                    row.Row["ParentKey"] = parent.DataModel.NodeGroupKey;
                }
                var newPrimaryNonParent = Db2NodeGroupObj(parent, row.Row);
                AddNodeGroupPrimaryToNonPrimaryExceptRegionAndICH(newPrimaryNonParent);
            }

        }

        /// <summary>
        /// Attach metadata to node group
        /// </summary>
        protected virtual void AttachMetaData(INodeGroup nodeGroup)
        {
            // Recurses through all child node groups; without the metadata table nothing changes.
            if (_metadataTable == null) { return; }

            // The recursive property set is reset before this node group's own metadata rows are
            // merged.
            nodeGroup.RecursiveProperties = null;
            var metadatarows = _metadataTable.DefaultView.FindRows(nodeGroup.DataModel.NodeGroupKey);

            Db2MetaDataObj(nodeGroup, metadatarows);
            foreach (INodeGroup child in nodeGroup.NodeGroups)
            {
                AttachMetaData(child);
            }
        }

        /// <summary>
        /// Attach dms rendition information to leaf
        /// </summary>
        protected virtual void AttachDmsRendition(ILeafObject leaf)
        {
            if (_renditionTable == null) { return; }

            long key = leaf.DmsRenditionKey;
            // A key stored during an earlier GetLeafObjects pass replaces the key on the leaf.
            if (_renditionKeyTable.ContainsKey(leaf.ID))
            {
                key = (long)_renditionKeyTable[leaf.ID];
            }

            // A key of zero or less means the leaf has no rendition and nothing is attached.
            if (key <= 0) { return; }
            var rows = _renditionTable.DefaultView.FindRows(key);
            // Only the first matching row is used. The rendition's version is loaded by
            // CreateDmsVersions, which also loads that version's document, so a leaf gets the
            // whole rendition, version and document chain.
            if (rows.Length > 0)
            {
                var rendition = CreateDmsRendition();
                rendition.Data2Object(rows[0].Row);
                leaf.DmsRendition = rendition;
                rendition.Version = CreateDmsVersions(rendition.DmsVersionKey.Value);
            }
        }

        /// <summary>
        /// Attach comment information to leaf
        /// </summary>
        protected virtual void AttachComment(ILeafObject leaf)
        {
            if (_commentTable == null) { return; }
            var rows = _commentTable.DefaultView.FindRows(leaf.ID);
            if (rows != null && rows.Length > 0)
            {
                int valueDeleted = 0;
                // HasComments is true only if at least one comment row has IsDeleted equal to 0,
                // compared as text.
                bool anyCommentWithRowFilter = rows.Any(r => r["IsDeleted"].ToString() == valueDeleted.ToString());
                leaf.HasComments = anyCommentWithRowFilter;
                foreach (var comment in rows)
                {
                    // Any comment whose status matches the open status key from the application
                    // loader sets HasOpenComments; when rows exist but none match, the leaf keeps
                    // its previous value.
                    if (comment["CommentStatus"].ToString() == _appController.GetOpenCommmentStatusKey().ToString())
                    {
                        leaf.HasOpenComments = true;
                        break;
                    }
                }
            }
            else
            {
                // A leaf without any comment row gets both flags cleared.
                leaf.HasComments = false;
                leaf.HasOpenComments = false;
            }
        }

        /// <summary>
        /// Create DmsVersion by key
        /// </summary>
        protected virtual IDmsVersion CreateDmsVersions(long key)
        {
            // Returns null when the version table is missing or holds no row for the key.
            if (_versionTable == null) { return null; }
            var rows = _versionTable.DefaultView.FindRows(key);

            if (rows.Length > 0)
            {
                var version = CreateDmsVersion();
                version.Data2Object(rows[0].Row);
                // The document is looked up through the version's document key, so a version
                // without a document row gets a null Document.
                version.Document = CreateDmsDocument(version.DmsDocumentKey.Value);
                return version;
            }
            return null;
        }

        /// <summary>
        /// Create DmsDocument by key
        /// </summary>
        protected virtual IDmsDocument CreateDmsDocument(long key)
        {
            if (_documentTable == null) { return null; }
            var rows = _documentTable.DefaultView.FindRows(key);
            if (rows.Length > 0)
            {
                var document = CreateIDmsDocument();
                document.Data2Object(rows[0].Row);
                return document;
            }
            return null;
        }

        /// <summary>
        /// Attach folder information
        /// </summary>
        protected virtual void AttachFolderObject(IFolderObject folder)
        {
            // Fills the given folder and then every descendant from the folder and leaf tables.
            if (folder == null) { return; }
            Db2FolderObject(folder);
            foreach (IFolderObject child in folder.SubFolders)
            {
                AttachFolderObject(child);
            }
        }

        /// <summary>
        /// Build folder node
        /// </summary>
        /// <param name="folder"></param>
        protected virtual void Db2FolderObject(IFolderObject folder)
        {
            if (folder == null) { return; }
            // Folder rows are found through the node group key, so a folder without a node group
            // is left unchanged.
            if (folder.NodeGroup == null) { return; } // to avoid unexpected penalties Required for SOST case.

            if (_folderTable != null)
            {
                var rows = default(DataRowView[]);
                // A folder with an empty template node ID is first searched with a DBNull template
                // node ID, then with an empty string, because the column may hold either value.
                if (folder.TemplateNodeID == string.Empty)
                {
                    rows = _folderTable.DefaultView.FindRows(new object[] { folder.NodeGroup.DataModel.NodeGroupKey, System.DBNull.Value });
                    if (rows.Length == 0)
                    {
                        rows = _folderTable.DefaultView.FindRows(new object[] { folder.NodeGroup.DataModel.NodeGroupKey, string.Empty });
                    }
                }
                else
                {
                    rows = _folderTable.DefaultView.FindRows(new object[] { folder.NodeGroup.DataModel.NodeGroupKey, folder.TemplateNodeID });
                }
                if (rows.Length > 0)
                {
                    // Only the first matching folder row is applied to the folder's data model.
                    folder.DataModel = folder.Data2Object(rows[0].Row);
                }
            }

            // Check have nunleaf or not
            if (_numLeafTable != null)
            {
                // A folder with no row in the num-leaf table has no leaves to load and is marked
                // initialized. When the leaf table exists, GetLeafObjects marks it initialized
                // anyway.
                var rows = _numLeafTable.DefaultView.FindRows(folder.ID);
                if (rows.Length == 0)
                {
                    folder.LeafNodeInitialized = true;
                }
            }

            if (_leafTable != null)
            {
                GetLeafObjects(folder);
            }
        }

        /// <summary>
        /// Attach folder node
        /// </summary>
        protected virtual void AttachFolderObject(IFolderObject folder, long primaryNodeGroupKey)
        {
            if (folder == null) { return; }
            Db2FolderObject(folder, primaryNodeGroupKey);
            foreach (IFolderObject child in folder.SubFolders)
            {
                AttachFolderObject(child, primaryNodeGroupKey);
            }
        }

        /// <summary>
        /// Build masterfile folder node to primary node
        /// </summary>
        /// <param name="folder"></param>
        protected virtual void Db2FolderObject(IFolderObject folder, long primaryNodeGroupKey)
        {
            if (folder == null) { return; }
            // A primary node group key of 0 means there is nothing to copy from.
            if (folder.NodeGroup == null || primaryNodeGroupKey == 0) { return; } // to avoid unexpected penalties Required for SOST case.

            long primaryFolderKey = 0;

            if (_folderTable != null)
            {
                var rows = default(DataRowView[]);
                if (folder.TemplateNodeID == string.Empty)
                {
                    rows = _folderTable.DefaultView.FindRows(new object[] { primaryNodeGroupKey, System.DBNull.Value });
                    if (rows.Length == 0)
                    {
                        rows = _folderTable.DefaultView.FindRows(new object[] { primaryNodeGroupKey, string.Empty });
                    }
                }
                else
                {
                    rows = _folderTable.DefaultView.FindRows(new object[] { primaryNodeGroupKey, folder.TemplateNodeID });
                }
                if (rows.Length > 0)
                {
                    // A folder that already has a positive ID keeps its own data: the primary row
                    // is read into a separate folder object, and only its ID and primary flag are
                    // copied, and only when that object is a primary folder node.
                    if (folder.ID > 0)
                    {
                        var newFolder = folder.CreateFolderObject();
                        newFolder.Data2Object(rows[0].Row);
                        primaryFolderKey = newFolder.ID;
                        if (newFolder.IsPrimaryFolderNode)
                        {
                            folder.PrimaryFolderNodeKey = newFolder.ID;
                            folder.IsPrimaryFolderNode = newFolder.IsPrimaryFolderNode;
                        }
                    }
                    else
                    {
                        // A folder without an ID takes the whole primary row, and its own node
                        // group key is saved and put back so it stays under its own node group.
                        long nodeGroupKey = folder.NodeGroupKey;
                        folder.DataModel = folder.Data2Object(rows[0].Row);
                        folder.NodeGroupKey = nodeGroupKey;

                        primaryFolderKey = folder.ID;
                    }
                }
            }
            // Check have nunleaf or not

            if (_numLeafTable != null)
            {
                // The num-leaf lookup uses the primary folder's key; if no primary folder row was
                // found, the flag is left as it was.
                if (primaryFolderKey > 0)
                {
                    var rows = _numLeafTable.DefaultView.FindRows(primaryFolderKey);
                    if (rows.Length == 0)
                    {
                        folder.LeafNodeInitialized = true;
                    }
                    else
                    {
                        folder.LeafNodeInitialized = false;
                    }
                }
            }

            // GetLeafObjects then marks the folder initialized and reads leaves by the primary
            // folder key or the folder ID.
            if (_leafTable != null)
            {
                GetLeafObjects(folder);
            }
        }

        /// <summary>
        /// Reset the children node initialized value
        /// </summary>
        protected virtual void ResetChildInitialized(IFolderObject folder)
        {
            if (folder == null) { return; }
            // Folders that can hold leaves need their leaves loaded later; other folders count as
            // loaded.
            if (folder.CanHaveLeaf)
            {
                folder.LeafNodeInitialized = false;
            }
            else
            {
                folder.LeafNodeInitialized = true;
            }
            // Subfolders still need loading for untyped folders, folders that allow node
            // extensions and folders with invisible children.
            if (folder.FolderType == FolderType.None ||
                folder.CanHaveNodeExtension ||
                folder.HaveInvisibleChild())
            {
                folder.SubFolderInitialized = false;
            }
            else
            {
                folder.SubFolderInitialized = true;
            }
        }

        /// <summary>
        /// SetChildInitialized
        /// </summary>
        protected virtual void SetChildInitialized(IFolderObject folder)
        {
            if (folder == null) { return; }
            // Marks this folder and all its descendants as having their subfolders loaded.
            folder.SubFolderInitialized = true;
            foreach (IFolderObject child in folder.SubFolders)
            {
                SetChildInitialized(child);
            }
        }

        /// <summary>
        /// Convert the data to nodegroup object
        /// </summary>
        protected virtual INodeGroup Db2NodeGroupObj(INodeGroup parent, DataRow row, bool isVirtual = false)
        {
            var nodeGroup = parent.CreateNodeGroup();
            nodeGroup.OwnerSubmission = parent.OwnerSubmission;
            // Data2Object runs after OwnerSubmission is set; the template lookup below uses the
            // TemplateKey it reads from the row.
            nodeGroup.Data2Object(row);
            nodeGroup.PrimarySubmissionKey = parent.OwnerSubmission.PrimarySubmissionKey;
            // template must add before BuildFolderTree
            nodeGroup.Template = GetEctdTemplateByNodeGroup(nodeGroup);
            nodeGroup.IsVirtual = isVirtual;
            // A node group in a submission that has a primary submission, and whose template is
            // neither the ICH nor the regional group-submission template, is marked as a primary
            // node group.
            if (parent.OwnerSubmission.PrimarySubmissionKey != -1 && !CheckIchTemplate(nodeGroup) && !CheckRegionalTemplate(nodeGroup))

                nodeGroup.IsPrimaryNodeGroup = true;

            // metadata also must add before BuildFolderTree
            var rows = _metadataTable.DefaultView.FindRows(nodeGroup.ID);
            Db2MetaDataObj(nodeGroup, rows);

            // The folder tree is built, given temporary IDs and filled only for node groups whose
            // IsDeleted is 0 and whose template category is not METADATA; other node groups get no
            // folders here.
            if (nodeGroup.DataModel?.IsDeleted != null && nodeGroup.Template.Category != "METADATA"
                && nodeGroup.DataModel?.IsDeleted == 0)
            {
                nodeGroup.BuildFolderTree();
                AttachTempFolderID(nodeGroup.RootFolder);
                AttachFolderObject(nodeGroup.RootFolder);
            }
            // The parent link is set even when the parent's collection is not a
            // NodeGroupCollection, in which case the node group is returned without being added to
            // the parent.
            nodeGroup.ParentGroup = parent;

            var collect = parent.NodeGroups as NodeGroupCollection;
            if (collect != null)
            {
                collect.Add(nodeGroup);
                parent.NodeGroups = collect;
            }

            return nodeGroup;
        }

        /// <summary>
        /// Convert the metadata row to metadata object
        /// </summary>
        /// <param name="nodeGroup">nodegroup object</param>
        /// <param name="metadatarows">metadata rows in metadata table</param>
        protected virtual void Db2MetaDataObj(INodeGroup nodeGroup, DataRowView[] metadatarows)
        {
            // An empty array leaves the node group's properties unchanged.
            if (metadatarows.Length > 0)
            {
                _sortUtility.QuickSort(metadatarows, 0, metadatarows.Length - 1);
                foreach (var row in metadatarows)
                {
                    IMetaData metadata = nodeGroup.CreateMetaData();
                    metadata.NodeGroup = nodeGroup;
                    metadata.DataModel = metadata.Data2Object(row.Row);
                    var metadataCollection = nodeGroup.Properties as MetaDataCollection;
                    if (metadataCollection != null)
                    {
                        // Metadata with an ID already in the collection replaces the old entry, so
                        // repeated merges, such as primary metadata added over a regional parent's
                        // own, keep one entry per ID.
                        var dup = metadataCollection.OfType<IMetaData>().FirstOrDefault(m => m.ID == metadata.ID);
                        if (dup != null)
                        {
                            metadataCollection.Remove(dup);
                        }
                        metadataCollection.Add(metadata);
                        nodeGroup.Properties = metadataCollection;
                    }
                }
            }
        }

        /// <summary>
        /// Attach temp ID to folder node
        /// </summary>
        /// <param name="folder"></param>
        protected virtual void AttachTempFolderID(IFolderObject folder)
        {
            // Only folders whose title is not empty get a temporary ID from the application loader
            // and reset loading flags; folders with an empty title keep their ID.
            if (!StringHelper.IsNullOrEmpty(folder.Title, true))
            {
                folder.ID = _appController.GetNextTemporaryFolderID();
                ResetChildInitialized(folder);
            }
            // Children are visited whether or not the parent folder got an ID.
            foreach (IFolderObject child in folder.SubFolders)
            {
                AttachTempFolderID(child);
            }
        }

        /// <summary>
        /// Attach leaf information
        /// </summary>
        protected virtual void AttachLeafObject(IFolderObject folder)
        {
            if (folder == null) { return; }

            GetLeafObjects(folder);

            foreach (IFolderObject child in folder.SubFolders)
            {
                AttachLeafObject(child);
            }
        }

        /// <summary>
        /// Convert leaf data to leaf object
        /// </summary>
        /// <param name="folder"></param>
        protected virtual void GetLeafObjects(IFolderObject folder)
        {
            if (_leafTable == null) { return; }
            if (folder == null) { return; }
            // Marked initialized before the CanHaveLeaf check, so a folder that cannot hold leaves
            // also counts as loaded.
            folder.LeafNodeInitialized = true;
            if (!folder.CanHaveLeaf) { return; }
            // Existing leaves are removed first, so a repeated call does not duplicate them.
            folder.ClearLeafNodes();

            // A primary folder with a known primary key reads its leaves by that key, otherwise by
            // its own ID. For example, folder 12 with IsPrimaryFolderNode set and
            // PrimaryFolderNodeKey 5 reads the leaves under 5.
            var rows = folder.IsPrimaryFolderNode
                && folder.PrimaryFolderNodeKey.HasValue
                ? _leafTable.DefaultView.FindRows(folder.PrimaryFolderNodeKey.Value)
                : _leafTable.DefaultView.FindRows(folder.ID);

            // A non-primary member of a grouped submission also shows the primary folder's leaves,
            // added after its own before sorting. A folder that is primary and already read them
            // from its primary key does not read them again.
            if (folder.Submission.IsBelongToGroupSubmission && folder.Submission.IsNonPrimarySubmission())
            {
                if (folder.PrimaryFolderNodeKey.HasValue && !folder.IsPrimaryFolderNode)
                {
                    var addRows = _leafTable.DefaultView.FindRows(folder.PrimaryFolderNodeKey.Value);
                    rows = rows.Concat(addRows).ToArray();
                }
            }

            // The rows are sorted after the concat, so own and primary leaves are mixed in sort
            // order before insertion.
            if (rows.Length > 0)
            {
                _sortUtility.QuickSort(rows, 0, rows.Length - 1);
                foreach (var row in rows)
                {
                    ILeafObject leaf = folder.CreateLeafObject();
                    leaf.ParentFolder = folder;
                    leaf.Data2Object(row.Row);
                    // Renditions are attached only when all three DMS tables are present.
                    if (_renditionTable != null && _versionTable != null && _documentTable != null)
                    {
                        AttachDmsRendition(leaf);
                    }
                    else
                    {
                        // Without the DMS tables, the rendition key is stored so a later pass can
                        // still find the rendition after the leaf object is rebuilt.
                        _renditionKeyTable[leaf.ID] = leaf.DmsRenditionKey;
                        leaf.DmsRendition = null;
                    }

                    if (_commentTable != null)
                    {
                        AttachComment(leaf);
                    }
                    else
                    {
                        leaf.HasComments = false;
                        leaf.HasOpenComments = false;
                    }
                    // Each leaf is inserted after its rendition and comment flags are set.
                    folder.InsertLeaf(leaf);
                }
            }
        }

        /// <summary>
        /// Attach Module to folder
        /// </summary>
        protected virtual void AttachFolderModule(ISubmission submission)
        {
            //step create the module folder
            if (submission.RegionalNodeGroup != null)
            {
                // Every folder under the regional root is tagged with the regional module.
                AttachFolderModule(submission.RegionalNodeGroup.RootFolder, Modules.Regional);
            }

            if (submission.IchNodeGroup != null)
            {
                var vFolders = submission.IchNodeGroup.RootFolder.SubFolders;
                var vFoldersCnt = vFolders.Count;
                // Modules are assigned only when the ICH root has exactly four subfolders.
                // Subfolder i gets the Modules value i + 2, so the first gets value 2 and the
                // fourth value 5, and the tag goes down to all their descendants.
                if (vFoldersCnt == 4)
                {
                    for (int i = 0; i < vFoldersCnt; i++)
                    {
                        AttachFolderModule(vFolders[i] as IFolderObject, (Modules)Enum.ToObject(typeof(Modules), i + 2));
                    }
                }
            }
        }

        /// <summary>
        /// Attach Module to folder
        /// </summary>
        protected virtual void AttachFolderModule(IFolderObject folder, Modules module)
        {
            folder.Module = module;
            foreach (IFolderObject child in folder.SubFolders)
            {
                AttachFolderModule(child, module);
            }
        }

        /// <summary>
        /// Get the EctdTemplate through nodegroup object
        /// </summary>
        /// <returns></returns>
        protected IEctdTemplate GetEctdTemplateByNodeGroup(INodeGroup nodeGroup)
        {
            // Looks the template up by the TemplateKey from the node group's data model, so
            // Data2Object must have run first.
            return ServiceHelper.TemplateManager.GetEctdTemplateById<EctdTemplate>(nodeGroup.DataModel.TemplateKey);
        }

        protected VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage FindRegionMefPackage(string region, string version)
        {
            // The cast returns null if the package found is not the region client package type.
            return TrsApplication.Value.FindRegionMefPackage(region, version)
                as VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
        }

        protected VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage FindIchMefPackage(string version)
        {
            return TrsApplication.Value.FindIchMefPackage(version)
                as VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
        }

        protected INodeGroup CreateNodeGroupByTemplate(long ectdTemplateKey, INodeGroup parentNodeGroup)
        {
            IEctdTemplate template = ServiceHelper.TemplateManager.GetEctdTemplateById<EctdTemplate>(ectdTemplateKey);
            // Regional and ICH templates create their own node group type; any other category uses
            // the parent's factory.
            var newNodeGroup = (template.Category == "REGIONAL"
                              || template.Category == "ICH")
                              ? template.CreateNodeGroup()
                              : parentNodeGroup.CreateNodeGroup();
            return newNodeGroup;
        }

        protected bool CheckIchTemplate(INodeGroup nodeGroup)
        {
            IEctdTemplate ichTemplateVersion = null;
            // Without an owner submission the template stays null and the check is false; with
            // one, the ICH package for the submission's ICH version is resolved on each call.
            if (nodeGroup.OwnerSubmission != null)
            {
                ichTemplateVersion = FindIchMefPackage(nodeGroup.OwnerSubmission.IchVersion).EctdTemplate;
            }
            // True only when the package's template names this node group's template as a
            // group-submission template.
            if (ichTemplateVersion != null && ichTemplateVersion.IsTemplateForGroupSubmission(nodeGroup.Template.Name))
            {
                return true;
            }
            return false;
        }

        protected bool CheckRegionalTemplate(INodeGroup nodeGroup)
        {
            IEctdTemplate regionTemplateVersion = null;
            if (nodeGroup.OwnerSubmission != null)
            {
                regionTemplateVersion = FindRegionMefPackage(nodeGroup.OwnerSubmission.RegionType,
                      nodeGroup.OwnerSubmission.RegionVersion).EctdTemplate;
            }
            if (regionTemplateVersion != null && regionTemplateVersion.IsTemplateForGroupSubmission(nodeGroup.Template.Name))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only PrepareDataTable reads this flag, so it takes effect on the next call to
        /// PrepareDataTable.
        /// </summary>
        public void SetFilterDetach(bool isFilterDetach)
        {
            this._isFilterDetach = isFilterDetach;
        }

        /// <summary>
        /// Unlike ResetAfterProcessData, this also releases the application loader and clears the
        /// stored rendition keys.
        /// </summary>
        public virtual void Dispose()
        {           
            _appController = null;
            _renditionKeyTable.Clear();
            foreach (DataTable dataTable in new[] { _nodegroupTable, _metadataTable, _folderTable, _leafTable, _renditionTable,
                _versionTable, _documentTable, _commentTable, _numLeafTable, _primaryNodeGroupTable })
            {
                if (dataTable != null)
                {
                    dataTable.Clear();
                }
            }

            _nodegroupTable = _metadataTable = _folderTable = _leafTable = _renditionTable = _versionTable
                 = _documentTable = _commentTable = _numLeafTable = _primaryNodeGroupTable = null;
        }
    }
}
