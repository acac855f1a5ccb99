/*
 * Models one node in a publication's tree (documents, outlines, tables, placeholders and the like)
 * and keeps its state in an IpubNode data model, which most properties read and write directly.
 * Navigation rests on ParentNode and the subclass-supplied ChildNodes list, treated as a
 * PubNodeCollection. NextNode gives a depth-first, pre-order walk that the search, counting,
 * module and volume-splitting methods all reuse. Collaborators such as the repository, service
 * helper, volume and bookmark-collection factories are injected by Unity as delegates and called
 * when needed. Data2Object loads the model from a DataRow, SetDataModel or Object2Db sync keys and
 * fields into it, and InsertDb, UpdateDb and DeleteDb persist it before writing audit-trail
 * entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Unity;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Enums;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using IPDFDocument = VELTATIA.TRS.Common.PDF.Interface.IDocument;

namespace VELTATIA.TRS.Common.Core.Logic
{
  public abstract class PubNode : NameObject, IPubNode
  {
    private IPubNodeHistory _history = null;

    /// <summary>
    /// Created on first read by passing this node to the injected GetPubNodeHistoryService factory,
    /// then cached; the audit methods below stamp Created and LastModified on it.
    /// </summary>
    public IPubNodeHistory NodeHistory
    {
      get
      {
        if (_history == null)
        {
          _history = GetPubNodeHistoryService(this);
        }

        return _history;
      }
    }

    /// <summary>
    /// _parenNode backs ParentNode. _publication is only read when the node has no parent, because
    /// nodes with a parent take their publication from the parent chain. _volume backs Volume.
    /// </summary>
    private IPubNode _parenNode;
    private IPublication _publication;
    private IVolume _volume;

    private IServiceHelper _serviceHelper;

    /// <summary>
    /// Calls the injected factory once and reuses the result. It stays null while GetServiceHelper
    /// has not been injected, and every audit call below goes through it.
    /// </summary>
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

    private IDBNodeRepository _dbNodeRepository;

    /// <summary>
    /// Resolved lazily in the same way as ServiceHelper. All insert, update, delete and
    /// hybrid-refresh calls use this one repository instance.
    /// </summary>
    protected IDBNodeRepository DBNodeRepository
    {
      get
      {
        if (_dbNodeRepository == null && GetDBNodeRepository != null)
        {
          _dbNodeRepository = GetDBNodeRepository();
        }

        return _dbNodeRepository;
      }
    }

    /// <summary>
    /// Starts at -1 and is replaced only by a positive key from the database or by
    /// SetHybridOutputFile. _hybridOutputFile caches the rendition looked up for that key.
    /// </summary>
    private long _hybridOutputFileKey = -1;
    private IDmsRendition _hybridOutputFile = null;

    protected PubNode(NodeType nodeType)
    {
      // Seeds the model with non-null defaults so that getters and Object2HasTable do not meet
      // nulls in these columns. Type stores the numeric value of nodeType, and ParentNodeKey stays
      // -1 until ParentNode is assigned.
      DataModel = new IpubNode
        {
          ParentNodeKey = -1,
          IsStartOfVolume = 0,
          HybridOutputFileKey = _hybridOutputFileKey,
          OutputMapping = "",
          NodeNumber="",
          IsScaleDown = 0,
          ShortTitle = "",
          Type = (long)nodeType,
          BookMarkOptions = 0,
          OmitFromToc = Convert.ToInt64(false),
          SheetColor=0,
          SortOrder = 0.0
        };
    }

    /// <summary>
    /// Supplied by each subclass. The navigation code below casts it to PubNodeCollection, so other
    /// SortedList types give no children for traversal.
    /// </summary>
    public abstract SortedList ChildNodes { get; }
    public abstract NodeType NodeType { get; }
    public abstract int PageCount { get; }
    public abstract long ReferenceObjectKey { get; }
    /// <summary>
    /// A null ChildNodes yields a fresh empty collection, so callers can test Count. A non-null
    /// list that is not a PubNodeCollection yields null from the cast, which is why NextNode and
    /// LastChildNode also test for null.
    /// </summary>
    private PubNodeCollection ChildNodeCollection
    {
      get
      {
        if (ChildNodes != null) return ChildNodes as PubNodeCollection; else return new PubNodeCollection();
      }
    }
    public abstract IPubNode Clone();
    protected bool IsTableNode(IPubNode node)
    {
      return node is ITableNode;
    }

    /// <summary>
    /// The list reference is fixed when the object is created; callers add to and remove from this
    /// same list.
    /// </summary>
    public ArrayList TableBookmarks { get; } = new ArrayList();

    /// <summary>
    /// Each of these factory delegates is set by Unity property injection. Until injection happens
    /// they are null, and the lazy getters above then return null.
    /// </summary>
    [Dependency]
    public Func<IServiceHelper> GetServiceHelper { get; set; }

    [Dependency]
    public Func<IDBNodeRepository> GetDBNodeRepository { get; set; }

    [Dependency]
    public Func<IDmsRendition> GetDmsRenditionService { get; set; }

    [Dependency]
    public Func<IPubNode, IPubNodeHistory> GetPubNodeHistoryService { get; set; }

    [Dependency]
    public Func<IVolume> GetVolumeService { get; set; }

    [Dependency]
    public Func<IDocumentNode> GetDocumentNodeService { get; set; }

    [Dependency]
    public Func<IPlaceholderNode> GetPlaceholderNodeService { get; set; }

    [Dependency]
    public Func<IOutlineNode> GetOutlineNodeService { get; set; }

    [Dependency]
    public Func<ISlipNode> GetSlipNodeService { get; set; }

    [Dependency]
    public Func<IPubNode, PubNodeCollection> GetPubNodeCollection1Param { get; set; }

    [Dependency]
    public Func<PubNodeCollection> GetPubNodeCollection { get; set; }

    /// <summary>
    /// Falls back to a new, empty collection from the injected factory when the parent has no child
    /// list. Siblings dereferences ParentNode, so this is only reached after the parent null checks
    /// in NextSibling and PreviousSibling.
    /// </summary>
    private PubNodeCollection SiblingCollection
    {
      get
      {
        if (Siblings != null) return Siblings as PubNodeCollection; else return GetPubNodeCollection();
      }
    }

    [Dependency]
    public Func<PubBookmarkCollection> CreatePubBookmarkCollection { get; set; }

    /// <summary>
    /// Defaults to a log4net logger named after PubNode. It is virtual so subclasses can supply
    /// their own.
    /// </summary>
    protected virtual log4net.ILog Logger { get; set; } = log4net.LogManager.GetLogger(typeof(PubNode));

    /// <summary>
    /// ID and Name read and write NodeKey and NodeTitle in the data model directly, so the model
    /// and the object never disagree on them.
    /// </summary>
    public override long ID
    {
      get => DataModel.NodeKey;
      set => DataModel.NodeKey = value;
    }

    public override string Name
    {
      get => DataModel.NodeTitle;
      set => DataModel.NodeTitle = value;
    }

    /// <summary>
    /// Read by LogUpdateAuditTrail: Added or Deleted suppresses one "modified" entry and is then
    /// reset to None.
    /// </summary>
    public NodeAction NodeAction { get; set; } = NodeAction.None;

    public int Count
    {
      get
      {
        // Example: for a level-1 node followed in order by nodes at levels 2, 3, 2 and then 1, the
        // count is 3.
        var number = 0;

        // Counts the nodes that follow this one in document order until one is reached at this
        // node's own level or shallower. Only deeper descendants are counted along the way.
        for (var node = this.NextNode; node != null; node = node.NextNode)
        {
          if (node.Level <= this.Level)
          {
            break;
          }

          number++;
        }

        return number;
      }
    }


    /// <summary>
    /// The base node has no document; the getter returns null and the setter discards the value.
    /// Document-bearing subclasses override both.
    /// </summary>
    public virtual IDocument Document
    {
      get => null;
      set { }
    }

    /// <summary>
    /// The root is recognised only by its ID of -1, not by having no parent.
    /// </summary>
    public bool IsRootNode => ID == -1;

    /// <summary>
    /// Stored as 0 or 1 in the model through Convert.
    /// </summary>
    public bool IsStartOfVolume
    {
      get => Convert.ToBoolean(DataModel.IsStartOfVolume);
      set => DataModel.IsStartOfVolume = Convert.ToInt64(value);
    }

    /// <summary>
    /// Reading this property writes DontScale into the model when the column is null. After that
    /// first read, the model never holds null here again.
    /// </summary>
    public ScalingType IsScaleDown
    {
      get
      {
        if (DataModel.IsScaleDown == null) DataModel.IsScaleDown = Convert.ToInt64(ScalingType.DontScale);
        return (ScalingType)DataModel.IsScaleDown.Value;
      }
      set => DataModel.IsScaleDown = Convert.ToInt64(value);
    }

    /// <summary>
    /// Computed recursively on every call, so the cost grows with depth. A node with no parent is
    /// level 0, its children are level 1, and so on.
    /// </summary>
    public int Level
    {
      get
      {
        if (ParentNode == null) return 0; else return ParentNode.Level + 1;
      }
    }

    /// <summary>
    /// Returns 1 when there is no module node. Otherwise it takes the first dot-separated part of
    /// the module's NodeNumber and caps it at 5. Examples: "3.2.1" gives 3 and "7.1" gives 5. A
    /// non-numeric, zero or negative first part, or an empty number, falls back to the module
    /// node's own ModuleNum.
    /// </summary>
    public virtual int ModuleNum
    {
      get
      {
        var moduleNode = ModuleNode;

        if (moduleNode == null)
        {
          return 1;
        }
        else
        {
          if (!string.IsNullOrEmpty(moduleNode.NodeNumber))
          {
            var splitstring = moduleNode.NodeNumber.Split('.');
            int moduleNum = 0;
            if (!int.TryParse(splitstring[0], out moduleNum)) moduleNum = 0;
            if (moduleNum > 5) moduleNum = 5;
            if (moduleNum > 0) return moduleNum;
          }

          return moduleNode.ModuleNum;
        }
      }
    }

    /// <summary>
    /// Nodes deeper than level 1 defer to their ancestor at level 1. A node at level 1 or 0 defers
    /// to its next sibling, so the request moves forward through later siblings until one answers,
    /// possibly through an override. When no later sibling remains, the answer comes from
    /// Publication.GetLastModuleNode(). Any exception on that path is logged at Debug level and
    /// gives null.
    /// </summary>
    public virtual IPubNode ModuleNode
    {
      get
      {
        if (this.Level > 1)
        {
          return ParentNode.ModuleNode;
        }
        else
        {
          try
          {
            if (this.NextSibling != null)
             return this.NextSibling.ModuleNode;

            var tmp = Publication.GetLastModuleNode();
            if (tmp != null)
             return tmp;

            return null;
          }
          catch (Exception ex)
          {
            Logger.Debug("Error getting PubNode ModuleNode", ex);
            return null;
          }
        }
      }
    }

    /// <summary>
    /// Subclasses that represent modules override this; plain nodes report false.
    /// </summary>
    public virtual bool IsModule => false;

    /// <summary>
    /// Gives pre-order succession: the first child if there is one. Otherwise it returns the node's
    /// own next sibling, or it climbs to the nearest ancestor that has a next sibling. Example: A
    /// has children A1 and A2, and A2 has no children or siblings, so after A2 comes A's next
    /// sibling B.
    /// </summary>
    public IPubNode NextNode
    {
      get
      {
        if (ChildNodeCollection != null && ChildNodeCollection.Count != 0) return ChildNodeCollection[0];
        else
        {
          IPubNode curNode = this;
          do
          {
            if (curNode.NextSibling != null) return curNode.NextSibling;
            // This check follows the sibling test, so the last node under the root ends the walk
            // with null instead of climbing into the root itself.
            if (curNode.ParentNode == null || curNode.ParentNode.IsRootNode) return null;
            curNode = curNode.ParentNode;
          } while(true);
        }
      }
    }

    public IPubNode NextSibling
    {
      get
      {
        if (ParentNode == null) return null;
        else return SiblingCollection.GetNext(this);
      }
    }

    /// <summary>
    /// An empty or null number is stored back as "", so the getter never returns null.
    /// </summary>
    public string NodeNumber
    {
      get
      {
        if (string.IsNullOrEmpty(DataModel.NodeNumber)) DataModel.NodeNumber = "";
        return DataModel.NodeNumber;
      }
      set => DataModel.NodeNumber = value;
    }

    public string ShortTitle
    {
      get
      {
        if (string.IsNullOrEmpty(DataModel.ShortTitle)) DataModel.ShortTitle = "";
        return DataModel.ShortTitle;
      }
      set => DataModel.ShortTitle = value;
    }

    public string OutputMapping
    {
      get
      {
        if (string.IsNullOrEmpty(DataModel.OutputMapping)) DataModel.OutputMapping = "";
        return DataModel.OutputMapping;
      }
      set => DataModel.OutputMapping = value;
    }

    /// <summary>
    /// The setter reads value.ID to keep ParentNodeKey in step, so it expects a non-null node.
    /// </summary>
    public IPubNode ParentNode
    {
      get => _parenNode;
      set
      {
        _parenNode = value;
        this.DataModel.ParentNodeKey = value.ID;
      }
    }

    /// <summary>
    /// The reverse of NextNode: the deepest last descendant of the previous sibling. Failing that,
    /// the parent, except when the parent is missing or is the root, which gives null.
    /// </summary>
    public IPubNode PreviousNode
    {
      get
      {
        if (PreviousSibling != null) return PreviousSibling.LastChildNode;
        else if (ParentNode == null || ParentNode.IsRootNode) return null;
        else return ParentNode;
      }
    }

    public IPubNode PreviousSibling
    {
      get
      {
        if (ParentNode == null) return null;
        else return SiblingCollection.GetPrevious(this);
      }
    }

    /// <summary>
    /// Only the topmost node in a chain stores its publication, and every descendant reads it
    /// through its parent. The setter has no effect on a node that has a parent.
    /// </summary>
    public IPublication Publication
    {
      get
      {
        if (ParentNode == null) return _publication;
        else return ParentNode.Publication;
      }
      set
      {
        if (ParentNode == null)
        {
          _publication = value;
          if (value != null)
          {
            this.DataModel.PublicationKey = value.ID;
          }
        }
      }
    }

    /// <summary>
    /// Dereferences ParentNode, so it is only valid for nodes that have a parent.
    /// </summary>
    public SortedList Siblings => ParentNode.ChildNodes;

    public double SortOrder
    {
      // A null SortOrder in the model converts to 0.
      get => Convert.ToDouble(this.DataModel.SortOrder);
      set => this.DataModel.SortOrder = value;
    }

    public object Tag { get; set; }

    public bool IgnoreUpdateAuditTrail { get; set; }

    /// <summary>
    /// The setter reads value.ID to keep VolumeKey in step, so it expects a non-null volume.
    /// </summary>
    public IVolume Volume
    {
      get => _volume;
      set
      {
        _volume = value;
        this.DataModel.VolumeKey = value.ID;
      }
    }

    /// <summary>
    /// Recursively follows the last child down to the deepest last descendant. It returns this node
    /// when there are no children. Example: under A the last child is A2, and A2's last child is
    /// A2b, so A's result is A2b.
    /// </summary>
    public IPubNode LastChildNode
    {
      get
      {
        if (ChildNodeCollection == null || ChildNodeCollection.Count == 0) return this;
        else
        {
          var childNode = ChildNodeCollection[ChildNodeCollection.Count - 1];
          return childNode.LastChildNode;
        }
      }
    }

    public INodeContainer NodeContainer => Publication;

    public virtual IDmsRendition DmsRendition
    {
      get => null;
      set { }
    }

    /// <summary>
    /// Maps to the OmitFromToc column. A null value is written back as 0 (false) on first read.
    /// </summary>
    public virtual bool OmitFromTable
    {
      get
      {
        if (DataModel.OmitFromToc == null) DataModel.OmitFromToc = Convert.ToInt64(false);
        return Convert.ToBoolean(DataModel.OmitFromToc);
      }
      set => DataModel.OmitFromToc = Convert.ToInt64(value);
    }

    public virtual IPubNode NextNodeForNodeCover => null;

    /// <summary>
    /// Hybrid publications keep a rendition per node. Others use the node's volume output, re-read
    /// from the database first when refreshFromDb is set. This requires a non-null Publication.
    /// </summary>
    public virtual IDmsRendition GetOutputFile(bool refreshFromDb)
    {
      if (Publication.IsHybrid) return GetHybridOutputFile(refreshFromDb);
      else if (Volume != null)
      {
        if (refreshFromDb) Volume.RefreshOutputObject();
        return Volume.OutputDmsRendition;
      }
      else return null;
    }

    public virtual IDmsRendition GetHybridOutputFile(bool refreshFromDb)
    {
      // Only a publication known to be non-hybrid returns null early. A null Publication still
      // proceeds to the lookup.
      if (Publication != null && !Publication.IsHybrid) return null;

      // A refresh only replaces the key when the stored key is positive. Once a rendition is
      // cached, it is returned even if the refresh found a different key.
      if (refreshFromDb)
      {
        var tempNode = DBNodeRepository.Find(ID);
        if (tempNode.HybridOutputFileKey != null && Convert.ToInt64(tempNode.HybridOutputFileKey) > 0)
        {
          _hybridOutputFileKey = Convert.ToInt64(tempNode.HybridOutputFileKey);
        }
      }

      if (_hybridOutputFile == null)
      {
        _hybridOutputFile = GetDmsRenditionService().GetByRenditionKey(_hybridOutputFileKey);
      }

      return _hybridOutputFile;
    }

    /// <summary>
    /// Updates the key, the cached rendition and the model key together, so a later UpdateDb or
    /// Object2Db persists the same key that GetHybridOutputFile returns.
    /// </summary>
    public virtual void SetHybridOutputFile(IDmsRendition hybridOutputFile)
    {
      _hybridOutputFileKey = hybridOutputFile.ID;
      _hybridOutputFile = hybridOutputFile;
      DataModel.HybridOutputFileKey = _hybridOutputFileKey;
    }

    /// <summary>
    /// Searches forward in pre-order, starting after this node, and returns the first match. This
    /// node itself is never tested, and the search ends where NextNode ends, at the last node under
    /// the root.
    /// </summary>
    public virtual IPubNode GetNextNodeWithType(NodeType type)
    {
      for (var curNode = NextNode; curNode != null; curNode = curNode.NextNode)
      {
        if (curNode.NodeType == type) return curNode;
      }

      return null;
    }

    /// <summary>
    /// Builds the path top-down by recursion. Example: a root named R with a child C numbered "1.2"
    /// gives "Publication Root/R/1.2 - C" when includeNodeNumber is true, and "Publication
    /// Root/R/C" otherwise. The number part is skipped when StringHelper reports it empty.
    /// </summary>
    public virtual string GetNodePath(bool includeNodeNumber)
    {
      string tmp = string.Empty;

      if (ParentNode == null)
        tmp = "Publication Root";
      else
        tmp = ParentNode.GetNodePath(includeNodeNumber);

      tmp += "/";
      if (includeNodeNumber && !VELTATIA.TRS.Common.Utility.Helper.StringHelper.IsNullOrEmpty(NodeNumber, true))
        tmp += NodeNumber + " - ";

      tmp += Name;

      return tmp;
    }

    /// <summary>
    /// Same walk as the single-type overload, but it returns the first node matching any entry.
    /// Every entry in types must unbox to NodeType, or the foreach cast throws.
    /// </summary>
    public virtual IPubNode GetNextNodeWithType(ArrayList types)
    {
      for (var curNode = NextNode; curNode != null; curNode = curNode.NextNode)
      {
        foreach (NodeType type in types)
        {
          if (curNode.NodeType == type) return curNode;
        }
      }

      return null;
    }

    /// <summary>
    /// Returns the last direct child. When that child is an outline, it returns the outline's own
    /// GetLastChild result if there is one, which repeats through nested outlines. It gives null
    /// with no children, or when ChildNodes is not a PubNodeCollection.
    /// </summary>
    public virtual IPubNode GetLastChild()
    {
      if (ChildNodes == null || ChildNodes.Count == 0)
        return null;

      IPubNode lastChild = null;

      var tmp = ChildNodes as PubNodeCollection;
      if (tmp != null)
        lastChild = tmp.GetLast();

      if (lastChild is IOutlineNode)
      {
        var grandChild = ((IOutlineNode)lastChild as IOutlineNode).GetLastChild();
        if (grandChild == null) return lastChild; else return grandChild;
      }
      else
      {
        return lastChild;
      }
    }

    /// <summary>
    /// A linear pre-order scan of the whole publication from the root's first child, so it costs up
    /// to one step per node. The root itself is never matched, and null is returned when nothing
    /// matches.
    /// </summary>
    public virtual IPubNode GetNodeByID(long nodeId)
    {
      if (Publication.RootNode == null || Publication.RootNode.ChildNodes == null || Publication.RootNode.ChildNodes.Count == 0)
        return null;

      IPubNode curNode = null;

      var tmp = Publication.RootNode.ChildNodes as PubNodeCollection;
      if (tmp != null)
          curNode = tmp[0];

      while (true)
      {
        if (curNode == null) return null;
        if (curNode.ID == nodeId) return curNode;

        curNode = curNode.NextNode;
      }
    }

    /// <summary>
    /// Finds a table node whose content refers to this node (ReferenceObjectKey equal to this ID)
    /// with the requested content type, scanning the whole publication from the start. Publication,
    /// volume and table nodes never own tables and return null.
    /// </summary>
    public virtual ITableNode GetTableNode(TableContentType conType)
    {
      if (this.NodeType == NodeType.Publication || this.NodeType == NodeType.Volume || this.NodeType == NodeType.Table)
        return null;

      for (var curNode = Publication.RootNode.NextNode; curNode != null; curNode = curNode.NextNode)
      {
        if (curNode.NodeType == NodeType.Table)
        {
          var tmp = curNode as ITableNode;
          if (tmp != null && tmp.TableContent.ReferenceObjectKey == ID && tmp.ContentType == conType)
            return tmp;
        }
      }

      return null;
    }

    /// <summary>
    /// Returns every table referring to this node, possibly an empty list. For excluded node types
    /// it returns null rather than an empty list.
    /// </summary>
    public virtual ArrayList GetTableNodes()
    {
      if (this.NodeType == NodeType.Publication || this.NodeType == NodeType.Volume || this.NodeType == NodeType.Table)
        return null;

      var list = new ArrayList();

      for (var curNode = Publication.RootNode.NextNode; curNode != null; curNode = curNode.NextNode)
      {
        if (curNode.NodeType == NodeType.Table)
        {
          var tmp = curNode as ITableNode;
          if (tmp != null && tmp.TableContent.ReferenceObjectKey == ID)
            list.Add(tmp);
        }
      }

      return list;
    }

    /// <summary>
    /// Builds a column-name map of the node for database writes. It requires a non-null Publication
    /// and Volume, and narrows SortOrder to float. Nullable columns that are empty in the model are
    /// stored as DBNull.Value so they are written as database NULL.
    /// </summary>
    public Hashtable Object2HasTable()
    {
      var hash = new Hashtable();

      hash["NodeKey"] = ID;
      hash["Type"] = (long) this.NodeType;
      hash["NodeNumber"] = NodeNumber;
      hash["NodeTitle"] = Name;
      hash["ParentNodeKey"] = ParentNode != null ? ParentNode.ID : -1;
      hash["IsStartOfVolume"] = Convert.ToInt64(IsStartOfVolume);
      hash["SortOrder"] = (float) SortOrder;
      hash["PublicationKey"] = Publication.ID;
      hash["VolumeKey"] = Volume.ID;
      hash["ReferenceObjectKey"] = ReferenceObjectKey;
      hash["IsScaleDown"] = Convert.ToInt64(IsScaleDown);
      hash["ShortTitle"] = ShortTitle;
      hash["OutputMapping"] = OutputMapping;
      hash["HybridOutputFileKey"] = _hybridOutputFileKey != -1 ? _hybridOutputFileKey : -1;

      #region filter data for assigning table elements' value to dataModels' properties
      if (DataModel.BookMarkOptions != null)
      {
        hash["BookmarkOptions"] = DataModel.BookMarkOptions;
      }
      else
      {
        hash["BookmarkOptions"] = DBNull.Value;
      }

      if (DataModel.IsSplitDocument != null)
      {
        hash["IsSplitDocument"] = DataModel.IsSplitDocument;
      }
      else
      {
        hash["IsSplitDocument"] = DBNull.Value;
      }

      hash["OmitFromToc"] = Convert.ToInt64(OmitFromTable);

      if (DataModel.SheetColor != null)
      {
        hash["SheetColor"] = DataModel.SheetColor;
      }
      else
      {
        hash["SheetColor"] = DBNull.Value;
      }

      // A null deleted flag is written as 0, so the column always has a value.
      hash["Isdeleted"] = (DataModel.Isdeleted == null) ? Convert.ToInt32(false) : DataModel.Isdeleted;

      if (DataModel.Metadataentrykey != null)
      {
        hash["MetadataEntryKey"] = DataModel.Metadataentrykey;
      }
      else
      {
        hash["MetadataEntryKey"] = DBNull.Value;
      }

      #endregion

      return hash;
    }

    /// <summary>
    /// Copies the full current state into the model: number, title, type, sort order and all keys.
    /// Like Object2HasTable, it requires a non-null Publication and Volume. SetDataModel, by
    /// contrast, only refreshes keys.
    /// </summary>
    public virtual void Object2Db()
    {
      DataModel.NodeKey = ID;
      DataModel.Type = (long) NodeType;
      DataModel.NodeNumber = NodeNumber;
      DataModel.NodeTitle = Name;
      DataModel.ParentNodeKey = ParentNode != null ? ParentNode.ID : -1;
      DataModel.IsStartOfVolume = Convert.ToInt32(IsStartOfVolume);
      DataModel.SortOrder = SortOrder;
      DataModel.PublicationKey = Publication.ID;
      DataModel.VolumeKey = Volume.ID;
      DataModel.ReferenceObjectKey = ReferenceObjectKey;
      DataModel.IsScaleDown = Convert.ToInt32(IsScaleDown);
      DataModel.ShortTitle = ShortTitle;
      DataModel.OutputMapping = OutputMapping;
      DataModel.HybridOutputFileKey = _hybridOutputFileKey != -1 ? _hybridOutputFileKey : -1;
    }

    public IpubNode DataModel { get; set; }

    /// <summary>
    /// Builds a new model from a query row. NodeKey must be present and numeric, text columns read
    /// as null on DBNull, and the other numeric columns become null on DBNull. It also replaces
    /// DataModel, may set Volume, and may update the hybrid key, so this node's state changes too.
    /// Publication must be reachable because it is dereferenced below.
    /// </summary>
    public virtual VELTATIA.TRS.Common.Data.Domain.IpubNode Data2Object(DataRow row)
    {
      var node = new IpubNode
        {

          NodeKey = Int64.Parse(row["NodeKey"].ToString()),
          NodeTitle = row.Field<string>("NodeTitle"),
          NodeNumber = row.Field<string>("NodeNumber"),

          SortOrder = row["SortOrder"] != DBNull.Value ? (double?)double.Parse(row["SortOrder"].ToString()) : null,
          ShortTitle = row.Field<string>("ShortTitle"),
          OutputMapping = row.Field<string>("OutputMapping"),
          IsStartOfVolume = row["IsStartOfVolume"] != DBNull.Value ? (long?)long.Parse(row["IsStartOfVolume"].ToString()) : null,

          Metadataentrykey = row["MetadataEntryKey"] != DBNull.Value ? (long?)long.Parse(row["MetadataEntryKey"].ToString()) : null,
          BookMarkOptions = row["BookmarkOptions"] != DBNull.Value ? (long?)long.Parse(row["BookmarkOptions"].ToString()) : null,
          IsSplitDocument = row["IsSplitDocument"] != DBNull.Value ? (long?)long.Parse(row["IsSplitDocument"].ToString()) : null,

          OmitFromToc = row["OmitFromToc"] != DBNull.Value ? (long?)long.Parse(row["OmitFromToc"].ToString()) : null,
          PublicationKey = row["PublicationKey"] != DBNull.Value ? (long?)long.Parse(row["PublicationKey"].ToString()) : null,
          Type = row["Type"] != DBNull.Value ? (long?)long.Parse(row["Type"].ToString()) : null,
          SheetColor = row["SheetColor"] != DBNull.Value ? (long?)long.Parse(row["SheetColor"].ToString()) : null,
          ReferenceObjectKey = row["ReferenceObjectKey"] != DBNull.Value ? (long?)long.Parse(row["ReferenceObjectKey"].ToString()) : null,
          VolumeKey = row["VolumeKey"] != DBNull.Value ? (long?)long.Parse(row["VolumeKey"].ToString()) : null
      };

      // Maps the stored values 0, 1 and 2 to the three scaling types. Any other value, or NULL,
      // becomes DontScale; for example, 5 reads as DontScale.
      if (row["IsScaleDown"] != DBNull.Value)
      {
        var localValue = Convert.ToInt32(row["IsScaleDown"]);
        switch(localValue)
        {
          case 0:
            node.IsScaleDown = Convert.ToInt64(ScalingType.DontScale);
            break;
          case 1:
            node.IsScaleDown = Convert.ToInt64(ScalingType.ScaleDown);
            break;
          case 2:
            node.IsScaleDown = Convert.ToInt64(ScalingType.ScaleDownToLegalSize);
            break;
          default:
            node.IsScaleDown = Convert.ToInt64(ScalingType.DontScale);
            break;
        }
      }
      else
      {
        node.IsScaleDown = Convert.ToInt64(ScalingType.DontScale);
      }

      // Volume is resolved only when the publication already has volumes loaded. A NULL VolumeKey
      // is looked up as 0.
      if (Publication.Volumes != null && Publication.Volumes.Count != 0)
      {
        var tmp = Publication.Volumes as VolumeCollection;
        if (tmp != null) Volume = tmp.GetVolume(row["VolumeKey"] != DBNull.Value ? Convert.ToInt64(row["VolumeKey"]) : 0);
      }

      // Only a positive stored key replaces the current one. Otherwise the previous key, initially
      // -1, is kept and copied into the new model.
      if (row["HybridOutputFileKey"] != DBNull.Value && Convert.ToInt64(row["HybridOutputFileKey"]) > 0)
      {
        _hybridOutputFileKey = Convert.ToInt64(row["HybridOutputFileKey"]);
      }

      node.HybridOutputFileKey = _hybridOutputFileKey;
      DataModel = node;

      return node;
    }

    /// <summary>
    /// Refreshes only the foreign keys and the reference key from the live objects. A missing
    /// publication or volume writes null, and a missing parent writes -1.
    /// </summary>
    public void SetDataModel()
    {
      DataModel.PublicationKey = this.Publication == null ? default(long?) : this.Publication.ID;
      DataModel.ParentNodeKey = ParentNode != null ? ParentNode.ID : -1;
      DataModel.VolumeKey = this.Volume == null ? default(long?) : this.Volume.ID;
      DataModel.ReferenceObjectKey = ReferenceObjectKey;
    }

    /// <summary>
    /// The keys are synced before the insert, and the key returned by the repository becomes this
    /// node's ID before auditing, so the audit entry carries the new ID.
    /// </summary>
    public void InsertDb()
    {
      this.SetDataModel();
      DataModel.NodeKey = Convert.ToInt64(DBNodeRepository.AddNew(this.DataModel));
      this.LogInsertAuditTrail();
    }

    public void DeleteDb()
    {
      this.DeleteDb(false);
    }

    /// <summary>
    /// Removes the row by NodeKey and then writes the audit entry synchronously. The node is not
    /// removed from its parent's ChildNodes here.
    /// </summary>
    public void DeleteDb(bool compressVolumes)
    {
      DBNodeRepository.Delete(DataModel.NodeKey);

      ServiceHelper.AuditTrailService.Audit(new TrsHistory(this.ID, (long) HistoryType.Project, "AuditTrail.Node.Removed.4", new[] { NodeType.ToString(), this.Publication.Name, this.Name, ServiceHelper.LoginService.User.Name }));

      if (compressVolumes)
      {
        var tmp = this.Publication.Volumes as VolumeCollection;
        if (tmp != null) tmp.Compress();
      }
    }

    public void UpdateDb()
    {
      this.UpdateDb(false, "");
    }

    /// <summary>
    /// Syncs keys, writes the row, optionally compresses the publication's volumes, then audits. An
    /// empty user is replaced by the logged-in user's name inside LogUpdateAuditTrail.
    /// </summary>
    public void UpdateDb(bool compressVolumes,string user="")
    {
      this.SetDataModel();
      DBNodeRepository.Update(this.DataModel);

      if (compressVolumes)
      {
        var tmp = this.Publication.Volumes as VolumeCollection;
        if (tmp != null) tmp.Compress();
      }

      this.LogUpdateAuditTrail(user);
    }

    /// <summary>
    /// Uses Object2Db, so every field is rewritten, and then records an attach or detach of the
    /// given file.
    /// </summary>
    public void UpdateDb(bool isAttachment, string file, bool compressVolumes)
    {
      this.Object2Db();
      DBNodeRepository.Update(this.DataModel);
      if (compressVolumes)
      {
        var tmp = this.Publication.Volumes as VolumeCollection;
        if (tmp != null) tmp.Compress();
      }
      this.LogUpdateAuditTrail(isAttachment, file);
    }


    /// <summary>
    /// Writes the model as it stands, without syncing keys first, then records a metadata attach or
    /// detach.
    /// </summary>
    public void UpdateDb(bool isAttachMetadata, string metadataName, string oldNodeTitle, bool compressVolumes)
    {
      DBNodeRepository.Update(this.DataModel);
      if (compressVolumes)
      {
        var tmp = this.Publication.Volumes as VolumeCollection;
        if (tmp != null) tmp.Compress();
      }
      this.LogUpdateAuditTrail(isAttachMetadata, metadataName, oldNodeTitle);
    }

    /// <summary>
    /// Depth-first search of all descendants, comparing IDs rather than references. Returns false
    /// when there are no children.
    /// </summary>
    public bool HasChild(IPubNode testNode)
    {
      if (ChildNodes == null || ChildNodes.Count == 0) return false;
      else
      {
        var temp = false;

        foreach (IPubNode node in ChildNodes)
        {
          if (node.ID == testNode.ID) return true;
          temp = node.HasChild(testNode);
          if (temp) return temp;
        }

        return false;
      }
    }

    /// <summary>
    /// Walks up the ancestor chain, comparing IDs, until a match is found or the top is reached.
    /// </summary>
    public bool HasParent(IPubNode testNode)
    {
      if (ParentNode == null) return false;
      else if (ParentNode.ID == testNode.ID) return true;
      else return ParentNode.HasParent(testNode);
    }

    /// <summary>
    /// Assigns and persists the volume for this node and then each descendant in pre-order. Each
    /// node triggers its own UpdateDb, and so its own audit entry unless suppressed.
    /// </summary>
    public void SetDescendantVolume(IVolume volume)
    {
      Volume = volume;
      UpdateDb();

      if (ChildNodes == null || ChildNodes.Count == 0) return;
      foreach (IPubNode node in ChildNodes)
      {
        node.SetDescendantVolume(volume);
      }
    }

    /// <summary>
    /// Splits the current volume at this node. Later volumes shift up one place, a new volume is
    /// inserted after the current one, and this node and the following nodes of the old volume move
    /// into it. Finally the volume list is rebuilt in order and persisted, and the new volume is
    /// named and given its table.
    /// </summary>
    public void StartNewVolume(bool isUserCreated)
    {
      //reorder the volumes and nodes
      var newSortOrderedVolumes = new Dictionary<double, IVolume>();
      var currentVolume = Volume;

      //Create a dictionary with new key = sortOrder + 1 up to the end where value = Volume
      var temp = Publication.Volumes?.Values.Cast<IVolume>().ToDictionary(x => x.SortOrder);
      var newSortOrder = currentVolume.SortOrder + 1;
      // Example: volumes with sort orders 1, 2 and 3, with this node in volume 2. newSortOrder is
      // 3, the old volume 3 is re-keyed to 4, and the new volume takes 3. Existing sort orders
      // must be distinct, since ToDictionary rejects duplicate keys.
      newSortOrderedVolumes = temp == null ? new Dictionary<double, IVolume>() : temp.ToDictionary(x => x.Key < newSortOrder ? x.Key : x.Key + 1, x => x.Value);

      //Create the new volume entry
      var newVolume = GetVolumeService();
      newVolume.Publication = Publication;
      newVolume.MasterPage = Publication.MasterPage;
      newVolume.SortOrder = newSortOrder;
      newVolume.IsUserCreated = isUserCreated;
      // The VolumeKey set here is refreshed by the UpdateDb below, because SetDataModel re-reads
      // the volume's ID after InsertDb has run.
      Volume = newVolume;
      newVolume.InsertDb();

      newSortOrderedVolumes.Add(newVolume.SortOrder, newVolume);

      //Start the next node at the new volume
      var newSortOrdered = new SortedDictionary<double, IVolume>(newSortOrderedVolumes);

      IsStartOfVolume = true;
      UpdateDb();

      // Moves nodes in pre-order until the first one found in a different volume; each moved node
      // is saved individually. Every node on the way must have a Volume.
      for (var node = this.NextNode; node != null; node = node.NextNode)
      {
        if (node.Volume.ID != currentVolume.ID)
          break;

        node.Volume = newVolume;
        node.UpdateDb();
      }

      //Redo the sortorder of volumes based on the dictionary
      var volumes = Publication.Volumes as VolumeCollection;
      // The collection is emptied and refilled from the sorted dictionary. Each volume's SortOrder
      // is set to its new key and saved, so the database matches the new order.
      volumes.Clear();

      foreach (var dicVolume in newSortOrdered)
      {
        dicVolume.Value.SortOrder = dicVolume.Key;
        volumes.Add(dicVolume.Key, dicVolume.Value);
        dicVolume.Value.UpdateDb();
      }

      newVolume.SetNameUsingFormatString(Publication.PubOptions.VolumeFormat);

      newVolume.CreateVolumeTable();

      if (Publication.IsTemplate)
      {
        ServiceHelper.AuditTrailService.Audit(new TrsHistory(this.Publication.ID, (long)HistoryType.Publication, "AuditTrail.Volume.Created.5", new[] { newVolume.Name, Publication.Name}));
      }
      else
      {
        ServiceHelper.AuditTrailService.Audit(new TrsHistory(this.Publication.ID, (long)HistoryType.Publication, "AuditTrail.Volume.Created.5", new[] { newVolume.Name, Publication.Name, Publication.PublicationType.Name, Publication.PublicationType.Product.Name, Publication.PublicationType.Product.Category.Name }));
      }
    }

    /// <summary>
    /// Non-document nodes get None. A node's PublicationDefault becomes the publication's table
    /// bookmark setting. The direct casts require a node reporting a given NodeType to implement
    /// the matching interface.
    /// </summary>
    public BookmarkOptions GetBookmarkOptionsForTable()
    {
      if (!IsDocument()) return BookmarkOptions.None;
      var bookmarkOpt = BookmarkOptions.PublicationDefault;
      if (NodeType == NodeType.Document)
        bookmarkOpt = ((IDocumentNode) this).BookmarkOptions;
      else if (NodeType == NodeType.Outline)
        bookmarkOpt = ((IOutlineNode) this).BookmarkOptions;
      else if (NodeType == NodeType.Nodecover)
        bookmarkOpt = ((INodeCoverPageNode) this).BookmarkOptions;
      if (bookmarkOpt == BookmarkOptions.PublicationDefault) return Publication.PubOptions.TableBookmarkOptions;
      return bookmarkOpt;
    }

    /// <summary>
    /// Also accepts table nodes. PublicationDefault resolves to the publication's table or general
    /// setting, depending on the node type. Inherit then becomes Destination when bookmarks has
    /// entries, and NodeTitle otherwise; for example, an Inherit node with 3 bookmarks yields
    /// Destination.
    /// </summary>
    public BookmarkOptions GetBookmarkOptions(CollectionBase bookmarks)
    {
      if (!IsDocument() && NodeType!=NodeType.Table) return BookmarkOptions.None;
      var bookmarkOpt = BookmarkOptions.PublicationDefault;
      if (NodeType == NodeType.Document)
      {
        var documentNode = this as IDocumentNode;
        if (documentNode != null)
          bookmarkOpt = documentNode.BookmarkOptions;
      }
      else if (NodeType == NodeType.Outline)
      {
        var outlineNode = this as IOutlineNode;
        if (outlineNode != null)
          bookmarkOpt = outlineNode.BookmarkOptions;
      }
      else if (NodeType == NodeType.Nodecover)
      {
        var nodecoverNode = this as INodeCoverPageNode;
        if (nodecoverNode != null)
          bookmarkOpt = nodecoverNode.BookmarkOptions;
      }
      else if (NodeType == NodeType.Table)
      {
        var tableNode = this as ITableNode;
        if (tableNode != null)
          bookmarkOpt = tableNode.BookmarkOptions;
      }
      if (bookmarkOpt == BookmarkOptions.PublicationDefault)
      bookmarkOpt = (NodeType == NodeType.Table) ? Publication.PubOptions.TableBookmarkOptions : Publication.PubOptions.BookmarkOptions;
      if (bookmarkOpt == BookmarkOptions.Inherit)
      {
        if (bookmarks != null && bookmarks.Count > 0)
          bookmarkOpt = BookmarkOptions.Destination;
        else
          bookmarkOpt = BookmarkOptions.NodeTitle;
      }
      return bookmarkOpt;
    }

    /// <summary>
    /// Only document and outline nodes expose a document; every other type returns null.
    /// </summary>
    public IDocument GetDocument()
    {
      if (this is IDocumentNode)
      {
        return (this as IDocumentNode).Document;
      }
      else if (this is IOutlineNode)
      {
        return (this as IOutlineNode).Document;
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// True for document nodes, and for outline nodes that carry an attachment.
    /// </summary>
    public bool IsDocument()
    {

      return (this is IDocumentNode || IsOutlineWithAttachment());
    }

    public bool IsOutlineWithAttachment()
    {
      return (this is IOutlineNode && (this as IOutlineNode).HasAttachment);
    }

    /// <summary>
    /// A positive MergeTarget marks a document merged into another node; IsMergedSection applies
    /// the same test without requiring a document node.
    /// </summary>
    public bool IsMergedSubDocument()
    {
      return (this is IDocumentNode && this.Document != null && this.Document.MergeTarget > 0);
    }

    public bool IsMergedSection()
    {
      return (Document != null && Document.MergeTarget > 0);
    }

    public virtual IDmsRendition PDFDmsRendition => null;

    // returns 1 Module, 2 Frontmatter, 3 Section, 4 Backmatter, -1 error
    public int GetNodesTableType()
    {
      if (this is IOutlineNode)
      {
        if ((this as IOutlineNode).IsModule) return 1;
        else return 4;
      }
      else if (this is IDocumentNode || this is IPlaceholderNode)
      {
        return 3;
      }
      else return -1;
    }

    public override string ToString()
    {
      return Name;
    }

    /// <summary>
    /// Finds the volume of the first top-level node with this node's module number, and returns
    /// this node's 1-based volume offset from it. Example: the module starts at volume index 2 and
    /// this node is at index 4, giving 3. Returns -1 when the module, either volume or either index
    /// is not found.
    /// </summary>
    public int GetModuleVolumeNumber()
    {
      var moduleNode = ModuleNode;
      if (moduleNode == null) return -1;
      IVolume volume = null;

      foreach (IPubNode child in Publication.RootNode.ChildNodes)
      {
        if (child.ModuleNum == moduleNode.ModuleNum)
        {
          volume = child.Volume;
          break;
        }
      }

      if (volume == null) return -1;

      var currentVolume = Volume;
      var volumeIndex = -1;
      var currentVolumeIndex = -1;
      var volumes = Publication.Volumes as VolumeCollection;
      if (volumes != null)

      {
        volumeIndex = volumes.IndexOf(volume);
        currentVolumeIndex = volumes.IndexOf(currentVolume);
      }

      if (currentVolumeIndex == -1 || volumeIndex == -1) return -1;
      return (currentVolumeIndex - volumeIndex) + 1;
    }

    /// <summary>
    /// Walks forward in pre-order from the module node while the module number stays the same,
    /// counting changes of volume ID. Example: volumes A, A, B, B, C give 3. Returning to an
    /// earlier volume counts as another change. Hybrid publications, or a missing module or volume,
    /// give -1.
    /// </summary>
    public int GetModuleVolumeCount()
    {
      var count = 1;

      if (ModuleNode == null || ModuleNode.Volume == null || Publication.IsHybrid) return -1;
      var tmp = ModuleNode;
      if (tmp == null || tmp.Volume == null) return -1;

      var volumeID = tmp.Volume.ID;
      do
      {
        if (tmp.Volume.ID != volumeID)
        {
          count = count + 1;
          volumeID = tmp.Volume.ID;
        }

        if (tmp.NextNode != null && tmp.ModuleNum == tmp.NextNode.ModuleNum)
          tmp = tmp.NextNode;
        else
          break;
      } while (true);

      return count;
    }

    /// <summary>
    /// A single cache shared by every GetBookmarks variant, so whichever variant fills it first
    /// supplies the result until a caller passes refresh.
    /// </summary>
    protected virtual CollectionBase Bookmarks { get; set; } = null;

    public virtual CollectionBase GetBookmarks(bool refreshFromDBorDoc, IPDFDocument pdfDoc, ILogWriter logger)
    {
      // With a logger, the agent path is used and the result is logged through it; without one,
      // the client path uses this class's Logger.
      if (logger == null)
        return GetBookmarksFromPubClient(refreshFromDBorDoc, pdfDoc);
      else
        return GetBookmarksFromPubAgent(refreshFromDBorDoc, pdfDoc, logger);
    }


    /// <summary>
    /// Pubnode - Bookmark retrieval for the agent
    /// </summary>
    public virtual CollectionBase GetBookmarksFromPubAgent(bool refreshFromDBorDoc, IPDFDocument pdfDoc, ILogWriter logger)
    {
      // in case we don't have a pdf we should return first
      var document = GetDocument();
      string msg;
      if (document != null)
      {
        if (document.BindDmsVersion.PdfDmsRendition == null || pdfDoc==null)
        {
          msg = @"Unable to retrieve node ""{0}""'s bookmarks. This node does not have a valid pdf rendition.";
          msg = string.Format(msg, Name);
          Logger.Warn(msg);
          return null;
        }
      }
      else
      {
        if (!IsTableNode(this))
        {
          msg = @"This node type contains no bookmarks. Skipping bookmark retrieval for node ""{0}""";
          msg = string.Format(msg, Name);
          logger.Write(msg, MessageSeverity.Warning, string.Empty);
          return null;
        }
      }

      if (Bookmarks == null || refreshFromDBorDoc)
      {
        var bookmarks = CreatePubBookmarkCollection();
        bookmarks.Init3ParamsWithPdf(this, pdfDoc, logger);
        Bookmarks = bookmarks;
      }

      return Bookmarks;
    }

    /// <summary>
    /// Pubnode - Default method for pubclient
    /// </summary>
    public virtual CollectionBase GetBookmarksFromPubClient(bool refreshFromDBorDoc)
    {
      // in case we don't have a pdf we should return first
      var document = GetDocument();
      string msg;
      if (document != null)
      {
        if (document.BindDmsVersion.PdfDmsRendition == null)
        {
          msg = @"Unable to retrieve node ""{0}""'s bookmarks. This node does not have a valid pdf rendition.";
          msg = string.Format(msg, Name);
          Logger.Warn(msg);
          return null;
        }
      }
      else
      {
        msg = @"This node type contains no bookmarks. Skipping bookmark retrieval for node ""{0}""";
        msg = string.Format(msg, Name);
        Logger.Info(msg);
        return null;
      }

      if (Bookmarks == null || refreshFromDBorDoc)
      {
        var bookmarks = CreatePubBookmarkCollection();
        bookmarks.Init1Param(this);
        Bookmarks = bookmarks;
      }

      return Bookmarks;
    }

    /// <summary>
    /// Pubnode - Bookmark retrieval for the pubclient
    /// </summary>
    public virtual CollectionBase GetBookmarksFromPubClient(bool refreshFromDBorDoc, IPDFDocument pdfDoc, IPubNode rootNode=null)
    {
      // in case we don't have a pdf we should return first
      var document = GetDocument();
      string msg;
      if (document != null)
      {
        if (document.BindDmsVersion.PdfDmsRendition == null || pdfDoc==null)
        {
          msg = @"Unable to retrieve node ""{0}""'s bookmarks. This node does not have a valid pdf rendition.";
          msg = string.Format(msg, Name);
          Logger.Warn(msg);
          return null;
        }
      }
      else
      {
        if (!(this is ITableNode))
        {
          msg = @"This node type contains no bookmarks. Skipping bookmark retrieval for node ""{0}""";
          msg = string.Format(msg, Name);
          Logger.Info(msg);
          return null;
        }
      }

      if (Bookmarks == null || refreshFromDBorDoc)
      {
        var bookmarks = CreatePubBookmarkCollection();
        if (rootNode != null)
        {
            bookmarks = (rootNode as PubNode).CreatePubBookmarkCollection();
        }
        
        bookmarks.Init2ParamsWithPdf(this, pdfDoc);
        Bookmarks = bookmarks;
      }

      return Bookmarks;
    }

    public virtual CollectionBase GetBookmarks(bool refreshFromDBorDoc, IJob job, ILogWriter logger)
    {
      // A null job selects the client path, which ignores the logger.
      if (job == null)
      {
        return GetBookmarksFromPubClient(refreshFromDBorDoc);
      }
      else
      {
        return GetBookmarksFromPubAgent(refreshFromDBorDoc, job, logger);
      }
    }

    /// <summary>
    /// Pubnode - Bookmark retrieval for the agent
    /// </summary>
    public virtual CollectionBase GetBookmarksFromPubAgent(bool refreshFromDBorDoc, IJob job, ILogWriter logger)
    {
      // in case we don't have a pdf we should return first
      var document = GetDocument();

      string msg;
      if (document != null)
      {
        if (document.BindDmsVersion.PdfDmsRendition == null)
        {
          msg = @"Unable to retrieve node ""{0}""'s bookmarks. This node does not have a valid pdf rendition.";
          msg = string.Format(msg, Name);
          logger.Write(msg, MessageSeverity.Error, string.Empty);
          return null;
        }
      }
      else
      {
        msg = @"This node type contains no bookmarks. Skipping bookmark retrieval for node ""{0}""";
        msg = string.Format(msg, Name);
        logger.Write(msg, MessageSeverity.Warning, string.Empty);
        return null;
      }

      if (Bookmarks == null || refreshFromDBorDoc)
      {
        var bookmarks = CreatePubBookmarkCollection();
        bookmarks.Init3ParamsWithJob(this, job, logger);
        Bookmarks = bookmarks;
      }

      return Bookmarks;
    }

    /// <summary>
    /// Document nodes add the bound document's reference path as a fifth audit argument; other
    /// nodes send four. Any exception is caught and logged, so the insert itself is not undone. In
    /// that case NodeHistory.Created is not stamped.
    /// </summary>
    public virtual void LogInsertAuditTrail()
    {
      try
      {
        if (NodeType == NodeType.Document)
        {
          var document = this as IDocumentNode;
          ServiceHelper.AuditTrailService.AuditAsync(
            new TrsHistory(
              ID,
              (long)HistoryType.Project,
              "AuditTrail.Node.Created.5",
              new[]
              {
                NodeType.ToString(), Publication.Name, Name, ServiceHelper.LoginService.User.Name,
                document.Document.BindDmsVersion.Document.ReferencePath
              }));
        }
        else
        {
          ServiceHelper.AuditTrailService.AuditAsync(
            new TrsHistory(
              ID,
              (long)HistoryType.Project,
              "AuditTrail.Node.Created.4",
              new[] { NodeType.ToString(), Publication.Name, Name, ServiceHelper.LoginService.User.Name }));
        }

        NodeHistory.Created = DateTime.Now;
      }
      catch (Exception ex)
      {
        Logger.Error(ex.Message);
      }
    }

    public virtual void LogUpdateAuditTrail(string user="")
    {
      // When IgnoreUpdateAuditTrail is set, nothing is logged and LastModified is not stamped
      // either.
      if (IgnoreUpdateAuditTrail)
      {
        //Do nothing, will log it master node and the merged nodes
      }
      else
      {
        // An Added or Deleted action suppresses this one modified entry and is reset, so the next
        // update is audited normally; LastModified is still stamped.
        if (NodeAction == NodeAction.Deleted || NodeAction == NodeAction.Added)
  {
          NodeAction = NodeAction.None;
        }
        else
        {
          if (user == "")
  {
            user = ServiceHelper.LoginService.User.Name;
          }

          ServiceHelper.AuditTrailService.AuditAsync(
            new TrsHistory(ID, (long) HistoryType.Project, "AuditTrail.Node.Modified.4",
              new[] {NodeType.ToString(), Publication.Name, Name, user}));
        }

        NodeHistory.LastModified = DateTime.Now;
      }
    }

    public virtual void LogLogicalMergeAuditTrail()
    {
      // Written synchronously, unlike the insert and update entries.
      var audit = new TrsHistory(ID, (long)HistoryType.Project, "AuditTrail.SectionMerge.Logical.3",
        new[] { Name, Publication.Name, ServiceHelper.LoginService.User.Name });
      ServiceHelper.AuditTrailService.Audit(audit);

      NodeHistory.LastModified = DateTime.Now;
    }

    public virtual void LogPhysicalMergeAuditTrail(string mergetTargetNodeName, string username="")
    {
      // The username is passed to TrsHistory as given, including the default empty string, instead
      // of being looked up from the login service.
      var audit = new TrsHistory(username, ID, (long)HistoryType.Project, "AuditTrail.SectionMerge.Physical.3",
        new[] { Name, mergetTargetNodeName, Publication.Name});
      ServiceHelper.AuditTrailService.Audit(audit);

      NodeHistory.LastModified = DateTime.Now;
    }

    public virtual void LogUpdateAuditTrail(bool isAttachment, string file)
    {
      // The same argument order serves both entries: node name, publication, file, and then the
      // current user.
      if (isAttachment)
        ServiceHelper.AuditTrailService.Audit(new TrsHistory(ID, (long)HistoryType.Project,
          "AuditTrail.Node.Attached.4", new[] { Name, Publication.Name, file, ServiceHelper.LoginService.User.Name }));
      else
        ServiceHelper.AuditTrailService.Audit(new TrsHistory(ID, (long)HistoryType.Project,
          "AuditTrail.Node.Detached.4", new[] { Name, Publication.Name, file, ServiceHelper.LoginService.User.Name }));

      NodeHistory.LastModified = DateTime.Now;
    }

    public virtual void LogUpdateAuditTrail(bool isAttachMetadata, string metadataName, string oldNodeTitle)
    {
      // The attach entry starts with the old title and ends with the current Name. The detach
      // entry uses only the current Name.
      if (isAttachMetadata)
        ServiceHelper.AuditTrailService.Audit(new TrsHistory(ID, (long)HistoryType.Project,
          "AuditTrail.Node.Attached.5", new[] { oldNodeTitle, Publication.Name, metadataName, ServiceHelper.LoginService.User.Name, Name }));
      else
        ServiceHelper.AuditTrailService.Audit(new TrsHistory(ID, (long)HistoryType.Project,
          "AuditTrail.Node.Detached.5", new[] { Name, Publication.Name, metadataName, ServiceHelper.LoginService.User.Name }));

      NodeHistory.LastModified = DateTime.Now;
    }
  }
}
