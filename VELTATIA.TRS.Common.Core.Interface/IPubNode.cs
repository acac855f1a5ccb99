using System.Collections;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Node of the publication tree; children are held in a SortedList keyed for order.
    /// </summary>
    public interface IPubNode : INode, INamedObject, IWCFObject<IpubNode>
    {
        #region properties
        /// <summary>
        /// Children ordered by their sort order; Count gives how many there are.
        /// </summary>
        SortedList ChildNodes { get; }
        int Count { get; }

        IDocument Document { get; set; }
        /// <summary>
        /// Module nodes start a module; ModuleNode is the module that holds this node.
        /// </summary>
        bool IsModule { get; }
       
        bool IsRootNode { get; }
        /// <summary>
        /// Scaling applied to pages; the name reads as a flag but the type is ScalingType.
        /// </summary>
        ScalingType IsScaleDown { get; set; }

        IPublication Publication { get; set; }

        /// <summary>
        /// When true, this node begins a new volume; see StartNewVolume.
        /// </summary>
        bool IsStartOfVolume { get; set; }

        IPubNode LastChildNode { get; }
        int Level { get; }

        IPubNode ModuleNode { get; }
        /// <summary>
        /// Next and previous nodes in document order, which can cross parents; NextSibling and
        /// PreviousSibling stay under the same parent.
        /// </summary>
        IPubNode NextNode { get; }
        int ModuleNum { get; }
        /// <summary>
        /// Next node as used when placing a node cover.
        /// </summary>
        IPubNode NextNodeForNodeCover { get; }

        IPubNode NextSibling { get; }
        NodeAction NodeAction { get; set; }
        IPubNodeHistory NodeHistory { get; }
        string NodeNumber { get; set; }
        NodeType NodeType { get; }
        /// <summary>
        /// When true, the node is left out of tables of contents.
        /// </summary>
        bool OmitFromTable { get; set; }
        string OutputMapping { get; set; }
        /// <summary>
        /// Pages this node adds to the count.
        /// </summary>
        int PageCount { get; }

        IPubNode ParentNode { get; set; }
        IPubNode PreviousNode { get; }
        IPubNode PreviousSibling { get; }
        /// <summary>
        /// Key of the object this node refers to.
        /// </summary>
        long ReferenceObjectKey { get; }
        string ShortTitle { get; set; }
        SortedList Siblings { get; }
        /// <summary>
        /// Double, so a new node can be given a value between two siblings.
        /// </summary>
        double SortOrder { get; set; }

        /// <summary>
        /// Gets the output PDF rendition for this node.
        /// </summary>
        /// <returns>IDmsRendition or null</returns>
        IDmsRendition PDFDmsRendition { get; }
        /// <summary>
        /// Gets the TableNodes attached to this node.
        /// </summary>
        ArrayList TableBookmarks { get; }

        /// <summary>
        /// An object holder for the node.
        /// </summary>
        object Tag { get; set; }

        /// <summary>
        /// When true, updates are not written to the audit trail.
        /// </summary>
        bool IgnoreUpdateAuditTrail { get; set; }

        #endregion properties

        #region methods

        /// <summary>
        /// returns a string representation of this object.
        /// </summary>
        /// <returns>string returns the return value of the ToString method of the contained node.</returns>
        string ToString();

        /// <summary>
        /// Starts a new volume with the current node.
        /// </summary>
        /// <param name="isUserCreated">whether the volume is user created</param>
        void StartNewVolume(bool isUserCreated);

        /// <summary>
        /// Deletes the node and it's daughters from the database.
        /// </summary>
        void DeleteDb(bool compressVolumes);

        /// <summary>
        /// Updates the pubnode table in the database with this nodes information. If new, it will insert.
        /// </summary>
        /// <param name="compressVolumes">indicates whether to update related volumes.  This is usually false</param>
        void UpdateDb(bool compressVolumes, string user = "");

        /// <summary>
        /// updates the database based on the attached file.
        /// </summary>
        /// <param name="isAttachment">whether document have been attached</param>
        /// <param name="file">attached dms filename with extension</param>
        /// <param name="compressVolumes">compress volumes option</param>
        void UpdateDb(bool isAttachment, string file, bool compressVolumes);
        /// <summary>
        /// updates the pubnode entry according to parameters provided
        /// </summary>
        /// <param name="isAttachMetadata">metadata attached flag</param>
        /// <param name="metadataName">metadata name</param>
        /// <param name="oldNodeTitle">old node title</param>
        /// <param name="compressVolumes">whether to compress volumns</param>
        void UpdateDb(bool isAttachMetadata, string metadataName, string oldNodeTitle, bool compressVolumes);

        /// <summary>
        /// Audit trail writers, one for each kind of change; they are kept apart from NodeHistory.
        /// </summary>
        void LogInsertAuditTrail();

        void LogLogicalMergeAuditTrail();

        /// <summary>
        /// Merge target name goes into the audit entry; user defaults to empty.
        /// </summary>
        void LogPhysicalMergeAuditTrail(string mergetTargetNodeName, string user = "");
        void LogUpdateAuditTrail(string user = "");

        void LogUpdateAuditTrail(bool isAttachment, string file);

        void LogUpdateAuditTrail(bool isAttachMetadata, string metadataName, string oldNodeTitle);

        /// <summary>
        /// Copy of this node.
        /// </summary>
        IPubNode Clone();

        /// <summary>
        /// Returns the Bookmark options associated with the parent node.
        /// </summary>
        BookmarkOptions GetBookmarkOptionsForTable();

        /// <summary>
        /// Last child of this node; see LastChildNode.
        /// </summary>
        IPubNode GetLastChild();

        /// <summary>
        /// Number of volumes in this node's module, and which of them this node is in.
        /// </summary>
        int GetModuleVolumeCount();

        int GetModuleVolumeNumber();

        /// <summary>
        /// Next node whose type is in the list, or that matches the given type.
        /// </summary>
        IPubNode GetNextNodeWithType(ArrayList types);

        IPubNode GetNextNodeWithType(NodeType type);

        /// <summary>
        /// Finds a node in the tree by its id.
        /// </summary>
        IPubNode GetNodeByID(long nodeId);

        /// <summary>
        /// Gets a string of the hierarchical heading breadcrumb from the root up to the current node.
        /// </summary>
        string GetNodePath(bool includeNodeNumber);

        /// <summary>
        /// Table type used for this node, as an int.
        /// </summary>
        int GetNodesTableType();

        /// <summary>
        /// Gets the table node with the conkey. Node must be a modified attachment node.
        /// </summary>
        /// <param name="conType">constent type used when loading, node will be cached with conkey</param>
        ITableNode GetTableNode(TableContentType conType);

        /// <summary>
        /// Explicitly loads and returns a list of TableNodes attached to this node.
        /// </summary>
        ArrayList GetTableNodes();

        /// <summary>
        /// Checks for a direct or ancestor relation with another node.
        /// </summary>
        bool HasChild(IPubNode testNode);

        bool HasParent(IPubNode testNode);

        /// <summary>
        /// Type checks that tell document, merged and outline nodes apart.
        /// </summary>
        bool IsDocument();

        bool IsMergedSection();

        bool IsMergedSubDocument();

        bool IsOutlineWithAttachment();

        /// <summary>
        /// Output renditions; refreshFromDb reloads them instead of using the cached value.
        /// </summary>
        IDmsRendition GetHybridOutputFile(bool refreshFromDb);

        IDmsRendition GetOutputFile(bool refreshFromDb);

        /// <summary>
        /// Stores the hybrid output rendition for this node.
        /// </summary>
        void SetHybridOutputFile(IDmsRendition hybridOutputFile);

        #endregion methods

        #region  Bookmark associated methods

        /// <summary>
        /// get all the bookmarks for this node if does not exist check the bookmark table if doesn't exist
        /// query the cached pdf document for list of bookmarks.
        /// </summary>
        /// <param name="refreshFromDBorDoc">Whether to force refresh from the database or cached pdf Document.</param>
        /// <param name="pdfDoc">The pdf doc object model to use to retrieve bookmarks.</param>
        /// <param name="logger">the log writter</param>
        CollectionBase GetBookmarks(bool refreshFromDBorDoc, VELTATIA.TRS.Common.PDF.Interface.IDocument pdfDoc, ILogWriter logger);

        /// <summary>
        /// get all the bookmarks for this node if does not exist pull from the database into the bookmark collection
        /// </summary>
        /// <param name="refreshFromDBorDoc">Whether to force refresh from the database</param>
        /// <param name="pdfDoc">The pdf doc object model to use to retrieve bookmarks.</param>
        CollectionBase GetBookmarksFromPubClient(bool refreshFromDBorDoc, VELTATIA.TRS.Common.PDF.Interface.IDocument pdfDoc, IPubNode rootNode = null);

        /// <summary>
        /// Get all the bookmarks for this node if the base bookmarks collection is null then query the bookmark table for
        /// the bookmarks or the pdf document stream. This is for the Publishing Client.
        /// </summary>
        /// <param name="refreshFromDBorDoc">Whether to force refresh from the database</param>
        CollectionBase GetBookmarksFromPubClient(bool refreshFromDBorDoc);

        /// <summary>
        /// Agent form of bookmark loading, which logs through the logger.
        /// </summary>
        CollectionBase GetBookmarksFromPubAgent(bool refreshFromDBorDoc, VELTATIA.TRS.Common.PDF.Interface.IDocument pdfDoc, ILogWriter logger);

        /// <summary>
        /// Document attached to this node.
        /// </summary>
        IDocument GetDocument();

        /// <summary>
        /// Gives the volume to every node below this one.
        /// </summary>
        void SetDescendantVolume(IVolume volume);

        /// <summary>
        /// Bookmark options worked out from the given bookmarks.
        /// </summary>
        BookmarkOptions GetBookmarkOptions(CollectionBase bookmarks);

        /// <summary>
        /// get all the bookmarks for this node if does not exist check the bookmark table if doesn't exist
        /// query the cached pdf document for list of bookmarks.
        /// </summary>
        /// <param name="refreshFromDBorDoc">Whether to force refresh from the database or cached pdf Document.</param>
        /// <param name="job">the job associated</param>
        /// <param name="logger">the log writter</param>
        CollectionBase GetBookmarks(bool refreshFromDBorDoc, IJob job, ILogWriter logger);
        /// <summary>
        /// Agent form that uses the job rather than a PDF document.
        /// </summary>
        CollectionBase GetBookmarksFromPubAgent(bool refreshFromDBorDoc, IJob job, ILogWriter logger);


        /// <summary>
        /// Writes this object to the database, or to a Hashtable.
        /// </summary>
        void Object2Db();

        Hashtable Object2HasTable();


        /// <summary>
        /// Sets up the data model behind this node.
        /// </summary>
        void SetDataModel();

        /// <summary>
        /// get the volume this node has.
        /// </summary>
        IVolume Volume { get; set;}
        #endregion
    } //end IPubNode
} //end namespace VELTATIA.TRS.Common.Core.Interface
