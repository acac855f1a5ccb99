/*
 * Models an outline entry in a publication tree, which can carry an attached document, a metadata
 * entry, or neither, and holds child nodes in a collection built by Initialize. Page count,
 * renditions and the reference key come from the attached document. Module numbering is derived
 * from position among top-level siblings and inherited below them. Attach and detach methods
 * change the document or metadata and then push the change through UpdateDb. Flattening helpers
 * list descendants depth-first for searches such as GetFirstDocumentChildNodeInVol, and
 * Data2Object rebuilds the node, including its metadata entry, from a database row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using Unity;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// The OutlineNode class is the type that represents an outline node in a
    /// publication, which may carry an attached document or metadata.
    /// </summary>
    public class OutlineNode : PubNode, IOutlineNode
    {
        #region Variables

        private IDocument           _document;
        private IMetaDataEntry      _metaDataEntry;
        private PubNodeCollection   _childNodes;

        #endregion

        #region Constructors

        public OutlineNode() : base(NodeType.OutlineNode) { }

        #endregion

        #region Dependencies

        /// <summary>
        /// In this class the factory's result is used only to look up a metadata entry by key while
        /// loading from a row.
        /// </summary>
        [Dependency]
        public Func<IMetaDataEntry> CreateMetaDataEntry { get; set; }

        #endregion

        #region Properties

        public BookmarkOptions BookmarkOptions { get; set; } = BookmarkOptions.SectionTitle;

        #endregion

        #region Initialization

        [global::Unity.InjectionMethod]
        public void Initialize()
        {
            // Builds the child collection with this node passed in; ChildNodes is null until this
            // runs.
            _childNodes = GetPubNodeCollection1Param.Invoke(this);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// A rendition whose content type contains "pdf" in any letter case is used directly, and
        /// any other goes through its version's PDF rendition. No document or no rendition gives
        /// null.
        /// </summary>
        public override IDmsRendition PDFDmsRendition
        {
            get {
                var doc = GetDocument();
                if (doc == null || doc.DmsRendition == null)
                    return null;

                return doc.DmsRendition.ContentType.ToLower().IndexOf("pdf", StringComparison.Ordinal) > -1 ? doc.DmsRendition : doc.DmsRendition.Version.PdfDmsRendition;
            }
        }

        public bool IsMergeSection {
            get
            {
                // A node is a merge section only when its document has a MergeTarget above zero.
                if (Document == null)
                {
                    return false;
                }

                return Document.MergeTarget > 0;
          }
        }

        public override IDocument Document
        {
            get { return _document; }
            set { _document = value; }
        }

        public IMetaDataEntry MetadataEntry
        {
            get { return _metaDataEntry; }
            set
            {
                _metaDataEntry = value;
                // The key is mirrored onto the data model so it is saved with the node; assigning
                // null clears it.
                DataModel.Metadataentrykey = value?.DataModel?.Metadataentrykey;
            }
        }

        public bool IsMetadataNode { get { return MetadataEntry != null; } }

        public bool HasAttachment { get { return Document != null; } }

        public override bool IsModule {get {return Level == 1;}}

        /// <summary>
        /// Nodes below level 1 take their parent's number, so a whole module shares one value. At
        /// the top level only outline siblings are counted, up to and including this node, so among
        /// cover, outline, document, outline the second outline gets 2. The result is clamped to 1
        /// through 5, so the seventh outline also gets 5.
        /// </summary>
        public override int ModuleNum
        {
            get
            {
                if (Level > 1)
                    return ParentNode.ModuleNum;

                int moduleNum = 0;

                foreach (IPubNode pubNode in Siblings)
                {
                    if (pubNode.NodeType == NodeType.OutlineNode)
                    {
                        moduleNum++;
                        if (pubNode == this)
                        {
                            break;
                        }
                    }
                }

                if (moduleNum < 1)
                {
                    moduleNum = 1;
                }
                else if (moduleNum > 5)
                {
                    moduleNum = 5;
                }

                return moduleNum;
            }
        }

        public override IPubNode ModuleNode
        {
            get
            {
                if (Level > 1)
                    return ParentNode.ModuleNode;

                return this;
            }
        }

        /// <summary>
        /// Returns the first following node along NextNode that is a document node or an outline
        /// node with a document. Because &amp;&amp; binds tighter than ||, the document check
        /// applies to outline nodes only.
        /// </summary>
        public override IPubNode NextNodeForNodeCover {
            get {
                for (IPubNode node = NextNode; node != null; node = node.NextNode)
                {
                    if (node.NodeType == NodeType.OutlineNode && node.GetDocument() != null || node.NodeType == NodeType.Document) return node;
                }

                return null;
            }
        }

        public override IDmsRendition DmsRendition
        {
            get
            {
                // A node with ID 0 takes its volume's output rendition instead of any attached
                // document's rendition.
                if (ID == 0)
                {
                    return this.Volume.OutputDmsRendition;
                }
                else if (_document != null)
                {
                    return _document.DmsRendition;
                }

                return null;
            }
        }

        public override SortedList ChildNodes
        {
            get { return _childNodes; }
        }

        public override NodeType NodeType { get { return NodeType.OutlineNode; } }

        public override int PageCount
        {
            get
            {
                if (!HasAttachment)
                    return 0;

                // A split document counts its page range inclusively, so pages 3 to 7 give 5.
                if (Document.IsSplit)
                    return (Document.EndPage - Document.StartPage) + 1;

                return Document.PdfPageCount;
            }
        }

        public override long ReferenceObjectKey {
            get {
                if (!HasAttachment)
                    return -1;
                return Document.ID;            
            }
        }


        
        /// <summary>
        /// Collects direct children only, and only document nodes whose document shares this node's
        /// MergeTarget. A node that is not a merge section gives an empty list.
        /// </summary>
        public IList<IDocumentNode> GetMergedDocumentNodes()
        {
            IList<IDocumentNode> mergedDocs = new List<IDocumentNode>();
            if (IsMergeSection)
            {
                foreach (IPubNode n in this.ChildNodes)
                {
                    if (n.NodeType == NodeType.Document)
                    {
                        IDocumentNode dn = n as IDocumentNode;
                        if (dn != null && dn.Document.MergeTarget == this.Document.MergeTarget)
                        { 
                            mergedDocs.Add(dn);
                        }
                    }
                }
            }

            return mergedDocs;
        }
    
        //How many pages including any merged documents (for rotation and pagination)
        public int GetMergedDocumentPageCount()
        {
            // Starts from this node's own pages and adds each merged child, so 4 own pages plus
            // merged children of 2 and 3 pages give 9.
            int pages = this.PageCount;
            foreach (IDocumentNode docNode in GetMergedDocumentNodes())
            {
                IDocumentNode dnLocal = docNode;
                pages += dnLocal.PageCount;
            }
            return pages;
        }    

        /// <summary>
        /// Copies the node's fields and its attached document, and clones every child through that
        /// child's own Clone, so the whole subtree is copied. Tag holds the source node's ID on the
        /// copy.
        /// </summary>
        public override IPubNode Clone()
        {
            IOutlineNode outlineNode = GetOutlineNodeService();
            outlineNode.Tag = ID;
            outlineNode.Name = Name;
            outlineNode.NodeNumber = NodeNumber;
            outlineNode.ShortTitle = ShortTitle;
            outlineNode.OutputMapping = OutputMapping;
            outlineNode.IsScaleDown = IsScaleDown;
            outlineNode.IsStartOfVolume = IsStartOfVolume;
            outlineNode.SortOrder = SortOrder;
            if (Document != null)
            {
                outlineNode.Document = Document.Clone();
            }

            foreach (IPubNode pubNode in ChildNodes)
            {
                // Children go into the copy's collection only when it is a PubNodeCollection;
                // otherwise they are not added.
                if (outlineNode.ChildNodes is PubNodeCollection pnc) {
                    pnc.Add(pubNode.Clone());
                }
            }

            outlineNode.OmitFromTable = OmitFromTable;
            outlineNode.BookmarkOptions = BookmarkOptions;

            return outlineNode;
        }

        #endregion

        #region IOutlineNode Interface
        
        /// <summary>
        /// Renames the node from the entry's records as space-separated "Name: Value" pairs, so
        /// records Code=A1 and Lang=EN give "Code: A1 Lang: EN". Name and entry are set before
        /// UpdateDb, which also receives the entry name and the previous node name.
        /// </summary>
        public void AttachMetadata(IMetaDataEntry mdEntry)
        {   
            string oldName = Name;
            string mdNodeName = string.Empty;
            string mdEntryName = mdEntry.Name;

            foreach (IPublicationMetaData mdRecord in mdEntry.MetaDataCollection)
            {
                mdNodeName += mdRecord.Name + ": " + mdRecord.Value + " ";
            }
            mdNodeName = mdNodeName.Trim();

            Name = mdNodeName;
            MetadataEntry = mdEntry;
            UpdateDb(true, mdEntryName, oldName, false);
        }

        /// <summary>
        /// Searches descendants in depth-first order and skips those outside vol when vol is given.
        /// A node with a document is returned at once if includeTableOmitted is set, and otherwise
        /// only when it is a document or outline node not marked OmitFromTable. A node without a
        /// document qualifies only as a table node, and only when includeTables is set. Returns
        /// null when nothing matches.
        /// </summary>
        public IPubNode GetFirstDocumentChildNodeInVol(bool includeTableOmitted, bool includeTables, IVolume vol)
        {
            var flatNodes = GetFlatNodes();

            foreach (var node in flatNodes)
            {
                if (vol != null && (node as IPubNode).Volume != vol)
                {
                    continue;
                }
                if ((node as IPubNode).GetDocument() != null)
                {
                    if (includeTableOmitted)
                        return node as IPubNode;
                    if (node is IDocumentNode && !(node as IDocumentNode).OmitFromTable)
                        return node as IPubNode;
                    if (node is IOutlineNode && !(node as IOutlineNode).OmitFromTable)
                        return node as IPubNode;
                }
                else if(includeTables)
                {
                    if (node is ITableNode)
                    {
                        return node as IPubNode;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Shared by GetFlatNodes and its recursive helper; each GetFlatNodes call replaces it with
        /// a new list.
        /// </summary>
        private ArrayList _alFlatNodes;

        public ArrayList GetFlatNodes()
        {
            _alFlatNodes = new ArrayList();
            RecGetFlatNodes(this);
            return _alFlatNodes;
        }

        /// <summary>
        /// Produces the same pre-order list as GetFlatNodes but fills a local list, leaving the
        /// field untouched.
        /// </summary>
        public ArrayList GetFlatNodesUsingLocalVar()
        {
            ArrayList alFlatNodes = new ArrayList();
            RecGetFlatNodes(this, alFlatNodes);
            return alFlatNodes;
        }

        /// <summary>
        /// Adds each child before that child's own descendants, so for children B (with child C)
        /// and D the order is B, C, D. The starting node itself is not included.
        /// </summary>
        private void RecGetFlatNodes(IPubNode pubNode, ArrayList alFlatNodes)
        {
            if (pubNode.ChildNodes == null)
            {
                return;
            }

            foreach (IPubNode pn in pubNode.ChildNodes)
            {
                alFlatNodes.Add(pn);
                RecGetFlatNodes(pn, alFlatNodes);
            }
        }

        private void RecGetFlatNodes(IPubNode pubNode)
        {
            if (pubNode.ChildNodes == null)
            {
                return;
            }

            foreach (IPubNode pn in pubNode.ChildNodes)
            {
                _alFlatNodes.Add(pn);
                RecGetFlatNodes(pn);
            }
        }

        /// <summary>
        /// Returns the first outline sibling whose ModuleNum matches. Among top-level siblings,
        /// where numbers clamp at 5, asking for 5 gives the fifth outline sibling even when more
        /// follow.
        /// </summary>
        public IOutlineNode GetModule(int moduleNumber)
        {
            foreach (IPubNode node in Siblings)
            {
                if (node.NodeType == NodeType.OutlineNode && (node as IOutlineNode).ModuleNum == moduleNumber)
                    return node as IOutlineNode;
            }

            return null;
        }

        public void AttachDocument(IDocument doc)
        {            
            _document = doc;
            // The document is set before UpdateDb, which receives the document's reference path.
            UpdateDb(true, doc.DmsDocument.ReferencePath, false);
        }

        public void DetachDocument()
        {
            // The reference path is read before the field is cleared, since it comes from the
            // document being detached.
            string originalRefPath = _document.DmsDocument.ReferencePath;

            _document = null;

            UpdateDb(false, originalRefPath, false);
        }

        /// <summary>
        /// Renames the node to each record's name followed by "[NULL]" and captures the entry name
        /// before clearing it. Clearing MetadataEntry also clears the key on the data model before
        /// UpdateDb runs.
        /// </summary>
        public void DetachMetadata()
        {
            string originalRefPath = MetadataEntry.Name;
            string mdNodeName = string.Empty;

            foreach (IPublicationMetaData mdRecord in MetadataEntry.MetaDataCollection)
            {
                mdNodeName += mdRecord.Name + ": [NULL] ";
            }
            mdNodeName = mdNodeName.Trim();

            Name = mdNodeName;
            MetadataEntry = null;

            UpdateDb(false, originalRefPath, Name, false);
        }

        #endregion

        #region Data2Object Overrides

        public override IpubNode Data2Object(DataRow row)
        {
            IpubNode node = base.Data2Object(row);

            // OmitFromToc and BookmarkOptions are read as in the cover page node, with
            // SectionTitle as the fallback when reading fails.
            node.OmitFromToc = (row["OmitFromToc"] != DBNull.Value) ? (long?)long.Parse(row["OmitFromToc"].ToString()) : null;

            try
            {
                var bookmarkOption = row.Field<string>("BookmarkOptions");
                if (!StringHelper.IsNullOrEmpty(bookmarkOption, true)) node.BookMarkOptions = Convert.ToInt64(bookmarkOption);
            }
            catch
            {
                node.BookMarkOptions = Convert.ToInt64(BookmarkOptions.SectionTitle);
            }

            // Any failure while parsing the key or loading the entry is swallowed, leaving
            // MetadataEntry unchanged.
            if (row["MetadataEntryKey"] != DBNull.Value)
            {
                try
                {
                    node.Metadataentrykey= row["MetadataEntryKey"] != DBNull.Value ? (long?)long.Parse(row["MetadataEntryKey"].ToString()) : null;
                    // The key is also set directly on node, because the MetadataEntry setter
                    // writes it to the current data model, which the assignment below replaces.
                    MetadataEntry = CreateMetaDataEntry().GetMetaDataEntry(node.Metadataentrykey.Value);
                }
                catch (Exception) { }
            }
            
            DataModel = node;   //Set data model

            return node;
        }
        #endregion
    }
}
