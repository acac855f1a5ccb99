/*
 * Loads the database rows behind an eCTD folder tree into one shared DataSet and hands each folder
 * to a FolderLoader, which builds from those rows. Unity injects factory delegates, and Initialize
 * then creates the FolderLoader. Open or OnThreadStart read region flags from the node's folder
 * and start a depth-first walk in LoadFolder. For each new template node ID, the walk merges node
 * groups, metadata, folder nodes, leaves, documents, versions, renditions and comments, pulled
 * through lazily resolved repositories. It then loads the folder and recurses into its subfolders,
 * and Dispose later clears the cached rows and releases the loader.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.ApplicationLogic
{
  public class FolderObjectLoader : AbstractApplicationLoader
  {
    /// <summary>
    /// The tree node whose Tag must hold an ILifeCycleFolder for Open and OnThreadStart to load
    /// anything.
    /// </summary>
    private EctdTreeNode _node;

    /// <summary>
    /// Set of template node IDs already fetched during the current load, with true as each value.
    /// Open and OnThreadStart replace it, so each load starts with an empty set.
    /// </summary>
    private SortedList _templateNodeID;

    private FolderLoader _loader;

    /// <summary>
    /// One DataSet collects rows from every folder in the walk and is passed to the loader for each
    /// folder, so later folders also see rows merged for earlier ones.
    /// </summary>
    private DataSet _ds = new DataSet();

    /// <summary>
    /// Set from the region configuration at the start of each load. LoadFolder combines it with
    /// each folder's own CanHaveNodeExtension flag.
    /// </summary>
    internal bool _nodeExtensionRequired;

    internal bool _elnerenRequired;

    /// <summary>
    /// Copied into the loader on every LoadFolder call, so SetFilterDetach must run before Open to
    /// affect a load.
    /// </summary>
    private bool _isFilterDetach;

    private EctdFrameworkCommon _ectdFrameworkCommon;

    /// <summary>
    /// Unity fills in these delegates by property injection after construction. Dispose sets the
    /// first three back to null.
    /// </summary>
    [Dependency]
    public Func<FolderObjectLoader> GetFolderObjectLoaderLogic { get; set; }

    [Dependency]
    public Func<FolderObjectLoader, FolderLoader> GetFolderLoader { get; set; }

    [Dependency]
    public Func<EctdFrameworkCommon> GetEctdFrameworkCommon { get; set; }

    /// <summary>
    /// Resolves the common helper on first read and caches it. It stays null while no factory is
    /// injected, so Open and OnThreadStart need that factory set.
    /// </summary>
    protected EctdFrameworkCommon EctdFrameworkCommonLogic
    {
      get
      {
        if (this._ectdFrameworkCommon == null && this.GetEctdFrameworkCommon != null)
        {
          this._ectdFrameworkCommon = this.GetEctdFrameworkCommon();
        }
        return this._ectdFrameworkCommon;
      }
    }

    private IDBNodeGroupRepository _dbNodeGroupRepository;

    [Dependency]
    public Func<IDBNodeGroupRepository> GetDBNodeGroupRepository { get; set; }

    /// <summary>
    /// Follows the same lazy pattern as above: the repository is created once on first use and
    /// reused for every later query.
    /// </summary>
    protected IDBNodeGroupRepository DBNodeGroupRepository
    {
      get
      {
        if (this._dbNodeGroupRepository == null && this.GetDBNodeGroupRepository != null)
        {
          this._dbNodeGroupRepository = this.GetDBNodeGroupRepository();
        }
        return this._dbNodeGroupRepository;
      }
    }

    private IDBEctdMetaDataRepository _dbEctdMetaDataRepository;

    [Dependency]
    public Func<IDBEctdMetaDataRepository> GetDBEctdMetaDataRepository { get; set; }

    protected IDBEctdMetaDataRepository DBEctdMetaDataRepository
    {
      get
      {
        if (this._dbEctdMetaDataRepository == null && this.GetDBEctdMetaDataRepository != null)
        {
          this._dbEctdMetaDataRepository = this.GetDBEctdMetaDataRepository();
        }
        return this._dbEctdMetaDataRepository;
      }
    }

    private IDBFolderNodeRepository _dbFolderNodeRepository;

    [Dependency]
    public Func<IDBFolderNodeRepository> GetDBFolderNodeRepository { get; set; }

    protected IDBFolderNodeRepository DBFolderNodeRepository
    {
      get
      {
        if (this._dbFolderNodeRepository == null && this.GetDBFolderNodeRepository != null)
        {
          this._dbFolderNodeRepository = this.GetDBFolderNodeRepository();
        }
        return this._dbFolderNodeRepository;
      }
    }

    private IDBLeafNodeRepository _dbLeafNodeRepository;

    [Dependency]
    public Func<IDBLeafNodeRepository> GetDBLeafNodeRepository { get; set; }

    protected IDBLeafNodeRepository DBLeafNodeRepository
    {
      get
      {
        if (this._dbLeafNodeRepository == null && this.GetDBLeafNodeRepository != null)
        {
          this._dbLeafNodeRepository = this.GetDBLeafNodeRepository();
        }
        return this._dbLeafNodeRepository;
      }
    }

    private IDBDmsDocumentRepository _dbDmsDocumentRepository;

    [Dependency]
    public Func<IDBDmsDocumentRepository> GetDBDmsDocumentRepository { get; set; }

    protected IDBDmsDocumentRepository DBDmsDocumentRepository
    {
      get
      {
        if (this._dbDmsDocumentRepository == null && this.GetDBDmsDocumentRepository != null)
        {
          this._dbDmsDocumentRepository = this.GetDBDmsDocumentRepository();
        }
        return this._dbDmsDocumentRepository;
      }
    }

    private IDBDmsVersionRepository _dbDmsVersionRepository;

    [Dependency]
    public Func<IDBDmsVersionRepository> GetDBDmsVersionRepository { get; set; }

    protected IDBDmsVersionRepository DBDmsVersionRepository
    {
      get
      {
        if (this._dbDmsVersionRepository == null && this.GetDBDmsVersionRepository != null)
        {
          this._dbDmsVersionRepository = this.GetDBDmsVersionRepository();
        }
        return this._dbDmsVersionRepository;
      }
    }

    private IDBDmsRenditionRepository _dbDmsRenditionRepository;

    [Dependency]
    public Func<IDBDmsRenditionRepository> GetDBDmsRenditionRepository { get; set; }

    protected IDBDmsRenditionRepository DBDmsRenditionRepository
    {
      get
      {
        if (this._dbDmsRenditionRepository == null && this.GetDBDmsRenditionRepository != null)
        {
          this._dbDmsRenditionRepository = this.GetDBDmsRenditionRepository();
        }
        return this._dbDmsRenditionRepository;
      }
    }

    private IDBCommentRepository _dbCommentRepository;

    [Dependency]
    public Func<IDBCommentRepository> GetDBCommentRepository { get; set; }

    protected IDBCommentRepository DBCommentRepository
    {
      get
      {
        if (this._dbCommentRepository == null && this.GetDBCommentRepository != null)
        {
          this._dbCommentRepository = this.GetDBCommentRepository();
        }
        return this._dbCommentRepository;
      }
    }

    /// <summary>
    /// Only stores the node; nothing is read until Open or OnThreadStart runs.
    /// </summary>
    public FolderObjectLoader(EctdTreeNode node)
    {
      this._node = node;
    }

    /// <summary>
    /// Unity calls this after property injection, so GetFolderLoader is already set here. The
    /// loader is created with this instance as its argument.
    /// </summary>
    [InjectionMethod]
    public void Initialize()
    {
      this._loader = this.GetFolderLoader(this);
    }

    /// <summary>
    /// Calls the base Dispose first, then clears the collected rows and visited IDs, drops the
    /// factory delegates and disposes the loader.
    /// </summary>
    public override void Dispose()
    {
      base.Dispose();
      this._ds.Clear();
      if (this._templateNodeID != null)
      {
        this._templateNodeID.Clear();
      }
      this.GetFolderObjectLoaderLogic = null;
      this.GetFolderLoader = null;
      this.GetEctdFrameworkCommon = null;
      // _loader is created only in Initialize, so Dispose depends on Initialize having run.
      this._loader.Dispose();
    }

    /// <summary>
    /// Reads the region flags before loading because LoadFolder uses them to decide which queries
    /// to run. Any exception is passed on to the caller, leaving whatever was merged up to that
    /// point.
    /// </summary>
    public override void Open()
    {
      try
      {
        ILifeCycleFolder folder = this._node.Tag as ILifeCycleFolder;
        // When the Tag is not a lifecycle folder, nothing happens: no flags change and nothing is
        // loaded.
        if (folder == null)
        {
          return;
        }
        Configuration regionConfiguration = folder.GetCurrentFolder(null).Submission.RegionConfiguration;
        // The two region checks run once per load and apply to every folder in the tree walked
        // below.
        this._nodeExtensionRequired = this.EctdFrameworkCommonLogic.IsNodeExtensionRequired(regionConfiguration);
        this._elnerenRequired = this.EctdFrameworkCommonLogic.IsELNERENRequired(regionConfiguration);
        // A fresh visited set on each call means a second Open fetches every template again. Rows
        // already in _ds stay there and are merged with the new ones.
        this._templateNodeID = new SortedList();
        this.LoadFolder(folder);
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Same as Open but also records the application ID first; any exception is passed on to the
    /// caller, as in Open.
    /// </summary>
    public override void OnThreadStart()
    {
      try
      {
        ILifeCycleFolder folder = this._node.Tag as ILifeCycleFolder;
        if (folder == null)
        {
          return;
        }
        // Unlike Open, this records the application ID before loading. LoadFolder itself only
        // fills _app when it is still null.
        this._appid = folder.GetCurrentFolder(null).Submission.Application.ID;
        Configuration regionConfiguration = folder.GetCurrentFolder(null).Submission.RegionConfiguration;
        this._nodeExtensionRequired = this.EctdFrameworkCommonLogic.IsNodeExtensionRequired(regionConfiguration);
        this._elnerenRequired = this.EctdFrameworkCommonLogic.IsELNERENRequired(regionConfiguration);
        this._templateNodeID = new SortedList();
        this.LoadFolder(folder);
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Loads one folder, then each subfolder in order, depth first, stopping at the first false.
    /// Every fetch helper shown returns true, so in practice a failure shows up as an exception
    /// from a repository rather than as false.
    /// </summary>
    private bool LoadFolder(ILifeCycleFolder folder)
    {
      if (folder == null)
      {
        return true;
      }
      if (this._app == null)
      {
        // _app comes from the first folder loaded and supplies the application ID for every query
        // below.
        this._app = folder.GetCurrentFolder(null).Submission.Application;
      }
      // Node extension and ELNEREN handling apply only when the region needs them and the folder also
      // allows them.
      bool flag = this._nodeExtensionRequired && folder.CanHaveNodeExtension;
      bool flag2 = this._elnerenRequired && folder.CanHaveElneren;
      // TemplateNodeID is the SortedList key, so it must not be null here. Example: if two folders
      // share template T1, the first fetches all T1 rows, and the second skips straight to child
      // groups and the loader.
      if (!this._templateNodeID.ContainsKey(folder.TemplateNodeID))
      {
        bool folderObjectInitialized = folder.SubFolderInitialized;
        // Builtin folders and folders that need extension or ELNEREN handling always reload groups and
        // folder nodes, even if their subfolders are already initialized.
        if ((flag || flag2) || folder.FolderType == FolderType.Builtin_Folder)
        {
          // For example, a Builtin_Folder whose SubFolderInitialized is true still has its node
          // groups and folder nodes fetched again.
          folderObjectInitialized = false;
        }
        if (!folderObjectInitialized)
        {
          if (!this.GetNodeGroup(folder.TemplateNodeID))
          {
            return false;
          }
          if (!this.GetFolderObjects(folder.TemplateNodeID))
          {
            return false;
          }
        }
        // Leaf queries run on every first visit to a template, even when the group and folder-node
        // queries were skipped because subfolders were already initialized.
        if (!this.GetLeafObjects(folder, folder.TemplateNodeID))
        {
          return false;
        }
        if (!this.GetLeafDetail(folder, folder.TemplateNodeID))
        {
          return false;
        }

        // The template is recorded only after all four fetches have finished. If one of them
        // throws, the template stays unmarked.
        this._templateNodeID[folder.TemplateNodeID] = true;
      }
      // Child groups are fetched on every visit, including repeated templates, because the visited
      // check above does not cover this step.
      if (flag || flag2)
      {
        this.GetChildGroup(folder, flag2);
      }
      // The loader receives the current filter flag and the shared DataSet for each folder.
      // Refresh runs before the loop below enumerates SubFolders.
      this._loader.SetFilterDetach(this._isFilterDetach);
      this._loader.Load(this._ds, folder);

      folder.Refresh();
      foreach (ILifeCycleFolder folder2 in folder.SubFolders)
      {
        if (!this.LoadFolder(folder2))
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Merges groups, primary groups and metadata for the folder's children. Primary groups are
    /// skipped when the template ID is blank or whitespace. Full child detail is added only when
    /// ELNEREN applies.
    /// </summary>
    private bool GetChildGroup(ILifeCycleFolder folder, bool hasELNEREN)
    {
      DataSet nodeGroupsbyParentTemplate = this.GetNodeGroupsbyParentTemplate(this._app.ID, folder.TemplateNodeID);
      // Rows merged here go into the same ectd_nodegroup table as the rows from GetNodeGroup,
      // keyed by nodegroupkey.
      FolderObjectLoader.MergeDataSet(this._ds, nodeGroupsbyParentTemplate, "ectd_nodegroup", "nodegroupkey");
      if (!string.IsNullOrWhiteSpace(folder.TemplateNodeID))
      {
        DataSet primaryNodeGroupsbyParentTemplate = this.GetPrimaryNodeGroupsbyParentTemplate(this._app.ID, folder.TemplateNodeID);
        FolderObjectLoader.MergeDataSet(this._ds, primaryNodeGroupsbyParentTemplate, "ectd_primary_nodegroup", "nodegroupkey");
      }
      DataSet metadatasbyParentTemplate = this.GetMetadatasbyParentTemplate(this._app.ID, folder.TemplateNodeID);
      FolderObjectLoader.MergeDataSet(this._ds, metadatasbyParentTemplate, "ectd_metadata", "MetaDataKey");
      // hasELNEREN comes from LoadFolder's ELNEREN flag. A folder that needs only node extension
      // therefore gets groups and metadata but no child leaves or documents.
      if (hasELNEREN)
      {
        this.GetChildGroupDetail(folder.TemplateNodeID);
      }
      // Always returns true, and LoadFolder ignores the result.
      return true;
    }

    /// <summary>
    /// Fetches folder nodes, leaves, documents, versions, renditions and comments under the parent
    /// template. Each set is merged into the same table the per-template fetches use, so child rows
    /// and a folder's own rows share one table per kind.
    /// </summary>
    private bool GetChildGroupDetail(string parentTemplateNodeId)
    {
      DataSet folderNodesbyParentTemplate = this.GetFolderNodesbyParentTemplate(this._app.ID, parentTemplateNodeId);
      FolderObjectLoader.MergeDataSet(this._ds, folderNodesbyParentTemplate, "ectd_foldernode", "foldernodekey");
      DataSet leafNodesbyParentTemplate = this.GetLeafNodesbyParentTemplate(this._app.ID, parentTemplateNodeId);
      // ectd_leafnodeAll receives both these child leaves and each template's own leaves from
      // GetLeafObjects.
      FolderObjectLoader.MergeDataSet(this._ds, leafNodesbyParentTemplate, "ectd_leafnodeAll", "leafnodekey");
      DataSet allDocumentsbyParentTemplate = this.GetAllDocumentsbyParentTemplate(this._app.ID, parentTemplateNodeId);
      FolderObjectLoader.MergeDataSet(this._ds, allDocumentsbyParentTemplate, "velvovo_dmsdocument", "dmsdocumentkey");
      DataSet versionsbyParentTemplate = this.GetVersionsbyParentTemplate(this._app.ID, parentTemplateNodeId);
      FolderObjectLoader.MergeDataSet(this._ds, versionsbyParentTemplate, "velvovo_dmsversion", "dmsversionkey");
      DataSet allRenditionsbyParentTemplate = this.GetAllRenditionsbyParentTemplate(this._app.ID, parentTemplateNodeId);
      FolderObjectLoader.MergeDataSet(this._ds, allRenditionsbyParentTemplate, "velvovo_dmsrendition", "dmsrenditionkey");
      DataSet commentsbyParentTemplate = this.GetCommentsbyParentTemplate(this._app.ID, parentTemplateNodeId);
      FolderObjectLoader.MergeDataSet(this._ds, commentsbyParentTemplate, "ectd_comment", "commentkey");
      return true;
    }

    /// <summary>
    /// Fetches a template's node groups, primary node groups and metadata. Unlike GetChildGroup, it
    /// queries primary groups whatever the template ID contains.
    /// </summary>
    private bool GetNodeGroup(string templateNodeId)
    {
      DataSet nodeGroups = this.GetNodeGroups(this._app.ID, templateNodeId);
      FolderObjectLoader.MergeDataSet(this._ds, nodeGroups, "ectd_nodegroup", "nodegroupkey");
      DataSet primaryNodeGroupsByTemplate = this.GetPrimaryNodeGroupsByTemplate(this._app.ID, templateNodeId);
      FolderObjectLoader.MergeDataSet(this._ds, primaryNodeGroupsByTemplate, "ectd_primary_nodegroup", "nodegroupkey");
      DataSet metadatas = this.GetMetadatas(this._app.ID, templateNodeId);
      FolderObjectLoader.MergeDataSet(this._ds, metadatas, "ectd_metadata", "MetaDataKey");
      return true;
    }

    /// <summary>
    /// Fetches folder nodes for the template. LoadFolder skips this, together with GetNodeGroup,
    /// when subfolders are already initialized and neither node extension nor ELNEREN handling
    /// applies.
    /// </summary>
    private bool GetFolderObjects(string templateNodeId)
    {
      DataSet folderNodesbyTemplate = this.GetFolderNodesbyTemplate(this._app.ID, templateNodeId);
      FolderObjectLoader.MergeDataSet(this._ds, folderNodesbyTemplate, "ectd_foldernode", "foldernodekey");
      return true;
    }

    /// <summary>
    /// Leaf rows are fetched only for builtin and builtin L12 folders, or for folders that can hold
    /// leaves or an ELNEREN; for any other folder nothing is queried and the result is still true.
    /// </summary>
    private bool GetLeafObjects(ILifeCycleFolder folder, string templateNodeId)
    {
      if (folder.FolderType != FolderType.Builtin_Folder && folder.FolderType != FolderType.Builtin_L12_Folder && !folder.CanHaveLeaf && !folder.CanHaveElneren)
      {
        return true;
      }
      DataSet leafNodesbyTemplate = this.GetLeafNodesbyTemplate(this._app.ID, templateNodeId);
      FolderObjectLoader.MergeDataSet(this._ds, leafNodesbyTemplate, "ectd_leafnodeAll", "leafnodekey");
      return true;
    }

    /// <summary>
    /// Uses the same folder-type test as GetLeafObjects, so documents, versions, renditions and
    /// comments are fetched exactly when leaf rows are. Example: a plain folder with CanHaveLeaf
    /// and CanHaveElneren both false fetches neither, while setting either flag to true fetches
    /// both.
    /// </summary>
    private bool GetLeafDetail(ILifeCycleFolder folder, string templateNodeId)
    {
      if (folder.FolderType != FolderType.Builtin_Folder && folder.FolderType != FolderType.Builtin_L12_Folder && !folder.CanHaveLeaf && !folder.CanHaveElneren)
      {
        return true;
      }
      DataSet allDocumentsbyTemplate = this.GetAllDocumentsbyTemplate(this._app.ID, templateNodeId);
      FolderObjectLoader.MergeDataSet(this._ds, allDocumentsbyTemplate, "velvovo_dmsdocument", "dmsdocumentkey");
      DataSet versionsbyTemplate = this.GetVersionsbyTemplate(this._app.ID, templateNodeId);
      FolderObjectLoader.MergeDataSet(this._ds, versionsbyTemplate, "velvovo_dmsversion", "dmsversionkey");
      DataSet allRenditionsbyTemplate = this.GetAllRenditionsbyTemplate(this._app.ID, templateNodeId);
      FolderObjectLoader.MergeDataSet(this._ds, allRenditionsbyTemplate, "velvovo_dmsrendition", "dmsrenditionkey");
      DataSet commentsbyParentTemplate = this.GetCommentsbyParentTemplate(this._app.ID, templateNodeId);
      FolderObjectLoader.MergeDataSet(this._ds, commentsbyParentTemplate, "ectd_comment", "commentkey");
      return true;
    }

    // load node group
    public DataSet GetNodeGroupsbyParentTemplate(long applicationId, string parentTemplateNodeId)
    {
      // Each public query wrapper passes its arguments straight to a lazily resolved repository
      // and returns that repository's DataSet unchanged. The matching factory must be injected, or
      // the property yields null.
      return this.DBNodeGroupRepository.GetNodeGroupsbyParentTemplate(
        applicationId, parentTemplateNodeId);
    }

    public DataSet GetPrimaryNodeGroupsbyParentTemplate(long applicationId, string parentTemplateNodeId)
    {
      return this.DBNodeGroupRepository.GetPrimaryNodeGroupsbyParentTemplate(
        applicationId, parentTemplateNodeId);
    }

    // load metadata
    public DataSet GetMetadatasbyParentTemplate(long applicationId, string parentTemplateNodeId)
    {
      return this.DBEctdMetaDataRepository.GetMetadatasbyParentTemplate(
       applicationId, parentTemplateNodeId);
    }

    public DataSet GetFolderNodesbyParentTemplate(long applicationId, string parentTemplateNodeId)
    {
      return this.DBFolderNodeRepository.GetFolderNodesbyParentTemplate(
       applicationId, parentTemplateNodeId);
    }

    public DataSet GetLeafNodesbyParentTemplate(long applicationId, string parentTemplateNodeId)
    {
      return this.DBLeafNodeRepository.GetLeafNodesbyParentTemplate(
       applicationId, parentTemplateNodeId);
    }

    public DataSet GetAllDocumentsbyParentTemplate(long applicationId, string parentTemplateNodeId)
    {
      return this.DBDmsDocumentRepository.GetAllDocumentsbyParentTemplate(
       applicationId, parentTemplateNodeId);
    }

    public DataSet GetVersionsbyParentTemplate(long applicationId, string parentTemplateNodeId)
    {
      return this.DBDmsVersionRepository.GetVersionsbyParentTemplate(
       applicationId, parentTemplateNodeId);
    }

    public DataSet GetAllRenditionsbyParentTemplate(long applicationId, string parentTemplateNodeId)
    {
      return this.DBDmsRenditionRepository.GetAllRenditionsbyParentTemplate(
       applicationId, parentTemplateNodeId);
    }

    public DataSet GetCommentsbyParentTemplate(long applicationId, string parentTemplateNodeId)
    {
      return this.DBCommentRepository.GetCommentsbyParentTemplate(
        applicationId, parentTemplateNodeId);
    }

    /// <summary>
    /// The by-template wrappers from here on serve the per-folder fetches. The by-parent-template
    /// ones above serve the child-group fetches.
    /// </summary>
    public DataSet GetNodeGroups(long applicationId, string templateNodeId)
    {
      return this.DBNodeGroupRepository.GetNodeGroups(
        applicationId, templateNodeId);
    }

    public DataSet GetPrimaryNodeGroupsByTemplate(long applicationId, string templateNodeId)
    {
      return this.DBNodeGroupRepository.GetPrimaryNodeGroupsByTemplate(
        applicationId, templateNodeId);
    }

    // load metadata
    public DataSet GetMetadatas(long applicationId, string templateNodeId)
    {
      return this.DBEctdMetaDataRepository.GetMetadatas(
        applicationId, templateNodeId);
    }

    public DataSet GetFolderNodesbyTemplate(long applicationId, string templateNodeId)
    {
      return this.DBFolderNodeRepository.GetFolderNodesbyTemplate(
        applicationId, templateNodeId);
    }

    public DataSet GetLeafNodesbyTemplate(long applicationId, string templateNodeId)
    {
      return this.DBLeafNodeRepository.GetLeafNodesbyTemplate(
        applicationId, templateNodeId);
    }

    public DataSet GetAllDocumentsbyTemplate(long applicationId, string templateNodeId)
    {
      return this.DBDmsDocumentRepository.GetAllDocumentsbyTemplate(
        applicationId, templateNodeId);
    }

    public DataSet GetVersionsbyTemplate(long applicationId, string templateNodeId)
    {
      return this.DBDmsVersionRepository.GetVersionsbyTemplate(
        applicationId, templateNodeId);
    }

    public DataSet GetAllRenditionsbyTemplate(long applicationId, string templateNodeId)
    {
      return this.DBDmsRenditionRepository.GetAllRenditionsbyTemplate(
        applicationId, templateNodeId);
    }

    /// <summary>
    /// The flag is stored for LoadFolder, which hands it to the loader for every folder it loads.
    /// </summary>
    public void SetFilterDetach(bool isFilterDetach)
    {
      this._isFilterDetach = isFilterDetach;
    }
  }
}
