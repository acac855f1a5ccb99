/*
 * Represents a cover page placed in a publication's node tree and exposes it through the PubNode
 * contract. The reference key, both renditions, the master page and the page count all come from
 * the attached ICoverPage, and read as -1, null, false or zero when none is attached. New
 * instances come from an injected factory, and Unity must call Initialize before ChildNodes is
 * usable. CreateNode builds and stores a cover before a chosen node, DeleteDocuments removes
 * covers by level across a publication, and Clone copies a node together with a newly stored copy
 * of its cover. Data2Object fills the data model from a database row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Interface.Enums;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Utility.Helper;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// The CoverPageNode is a type of node that represents a cover page, meant
    /// to be a cover to a document or a part of a document.
    /// </summary>
    public class NodeCoverPageNode : PubNode, INodeCoverPageNode
    {
        #region Variables

        /// <summary>
        /// Holds this node's children; stays null until Initialize runs.
        /// </summary>
        private PubNodeCollection    _childNodes;

        #endregion

        #region Constructors

        public NodeCoverPageNode() : base(NodeType.NodeCoverPage) { }

        #endregion

        #region Dependencies

        /// <summary>
        /// Factory behind CreateNodeCoverPageNode, which Clone and CreateNode use for new nodes; if
        /// Unity leaves it unset, the ?. call there yields null.
        /// </summary>
        [Dependency]
        public Func<INodeCoverPageNode> GetNodeCoverPageNode { get; set; }

        #endregion

        #region Properties

        public BookmarkOptions BookmarkOptions { get; set; } = BookmarkOptions.SectionTitle;

        #endregion

        #region Initialization

        [global::Unity.InjectionMethod]
        public void Initialize()
        {
            // Builds the child collection with this node passed in, once injection has set the
            // factory property.
            _childNodes = GetPubNodeCollection1Param.Invoke(this);
        }

        #endregion

        #region INodeCoverPageNode Interface

        public INodeCoverPageNode CreateNodeCoverPageNode()
        {
            return GetNodeCoverPageNode?.Invoke();
        }

        #region Implementation of PubNode (abstract properties)

        public override long ReferenceObjectKey
        {
            get { 
                if(CoverPage != null) {
                    return CoverPage.ID;
                } else {
                    return -1;
                }
            }
        }

        public override SortedList ChildNodes
        {
            get { return _childNodes; }
        }

        /// <summary>
        /// The PDF rendition and the plain rendition are the same object, the cover page's
        /// Document; no separate PDF lookup is made.
        /// </summary>
        public override IDmsRendition PDFDmsRendition
        {
            get {
                if (CoverPage != null) {
                    return CoverPage.Document;
                } else {
                    return null;
                }
            }
        }

        public override IDmsRendition DmsRendition
        {
            get {
                if (CoverPage != null) {
                    return CoverPage.Document;
                } else {
                    return null;
                }
            }
        }

        public override NodeType NodeType { get { return NodeType.NodeCoverPage; } }

        #endregion

        public ICoverPage CoverPage { get; set; }

        public IMasterPage MasterPage
        {
            get {
                if (CoverPage != null) {
                    return CoverPage.MasterPage;
                } else {
                    return null;
                }
            }
        }

        /// <summary>
        /// A cover counts as one page or none, following the cover page's CountAsPage flag; with no
        /// cover page attached it counts as zero.
        /// </summary>
        public override int PageCount
        {
            get
            {
                if (!CountAsPage) return 0;

                return 1;
            }
        }

        public bool CountAsPage
        {
            get
            {
                if (CoverPage != null) {
                    return CoverPage.CountAsPage;
                }
                else return false;
            }
        }

        /// <summary>
        /// Returns a copy that is not yet attached to any collection. The copy takes a copy of
        /// this node's cover page, and that copy is written to the database here, so cloning has
        /// a storage side effect. A null CoverPage throws at the Clone call.
        /// </summary>
        public override IPubNode Clone()
        {
            // create the new node            
            var coverPageNode = CreateNodeCoverPageNode();
            // set properties on CoverPageNode
            coverPageNode.Name = Name;
            coverPageNode.SortOrder = SortOrder;
            coverPageNode.NodeNumber = NodeNumber;
            coverPageNode.ShortTitle = ShortTitle;
            coverPageNode.OutputMapping = OutputMapping;
            coverPageNode.IsStartOfVolume = IsStartOfVolume;
            coverPageNode.IsScaleDown = IsScaleDown;

            // The cover is copied rather than reused, so storing it leaves this node's cover and
            // its ID as they are.
            var cover = CoverPage.Clone() as ICoverPage;
            cover.InsertDb();
            coverPageNode.CoverPage = cover;

            return coverPageNode;
        }

        /// <summary>
        /// Walks the publication's nodes from the root's first child along NextNode and deletes
        /// cover page nodes whose Level, as a string, appears in levels. A levels list holding only
        /// "0" deletes cover pages at every level. Nodes in locked or grouped volumes are left
        /// alone.
        /// </summary>
        public void DeleteDocuments(IPublication publication, ArrayList levels)
        {
            if (publication.RootNode.ChildNodes is PubNodeCollection pnc) {
                var node = pnc[0];
                while (node != null) {
                    // The next node is read before any removal, so deleting the current node does
                    // not cut the walk short.
                    var next = node.NextNode;
                    if (node.Volume.IsLockedOrGrouped) {
                        node = next;
                        continue;
                    }

                    if (node.NodeType == NodeType.NodeCoverPage) {
                        if (levels.Contains(node.Level.ToString()) || (levels.Count == 1 && levels.Contains("0"))) {
                            node.DeleteDb();
                            (node.Siblings as PubNodeCollection).Remove(node);
                        }
                    }
                    node = next;
                }
            }
            // Volume compression runs whether or not any node was deleted.
            if(publication.Volumes is VolumeCollection vc) {
                vc.Compress();
            }
        }

        /// <summary>
        /// Returns null without creating anything when the cover or the target is missing, or when
        /// the target is itself a cover page, table, table of contents or index node.
        /// </summary>
        public INodeCoverPageNode CreateNode(IPubNode insertBeforeNode, ICoverPage cover, string label)
        {
            if (cover == null || insertBeforeNode == null ||
                insertBeforeNode.NodeType == NodeType.NodeCoverPage ||
                insertBeforeNode.NodeType == NodeType.Table ||
                insertBeforeNode.NodeType == NodeType.TableOfContents ||
                insertBeforeNode.NodeType == NodeType.Index)
                return null;

            var node = CreateNodeCoverPageNode();

            // Only an empty label falls back to the target's name; a null label is not equal to
            // string.Empty and is assigned as is.
            if (label == string.Empty) {
                node.Name = insertBeforeNode.Name;
            }
            else {
                node.Name = label;
            }

            node.NodeNumber = insertBeforeNode.NodeNumber;
            node.ShortTitle = insertBeforeNode.Name;
            node.Volume = insertBeforeNode.Volume;
            node.CoverPage = cover;
            var prevNode = insertBeforeNode;
            if (prevNode != null) {
                // The new sort order is halfway between the target and its previous sibling, so
                // the cover sorts just before the target. With sort orders 10 and 20 the cover
                // gets 15, and a target with no previous sibling and sort order 20 gives 10.
                var sortOrder = prevNode.PreviousSibling == null ? prevNode.SortOrder / 2 : (prevNode.PreviousSibling.SortOrder + prevNode.SortOrder) / 2;
                node.SortOrder = sortOrder;
                if (prevNode.Siblings is PubNodeCollection pnc) {
                    pnc.Add(node);
                }
            }

            // The node is stored only after it has been added to the sibling collection.
            node.InsertDb();

            return node;
        }

        /// <summary>
        /// When the publication does not let covers adopt the next document's pagination, the cover
        /// answers with itself. Otherwise it returns the first following outline or document node
        /// along NextNode, or null when none follows.
        /// </summary>
        public override IPubNode NextNodeForNodeCover
        {
            get {
                if (!this.Publication.PubOptions.NodeCoversAdoptNextDocPagination) {
                    return this;
                }

                for (IPubNode node = this.NextNode; node != null; node = node.NextNode)
                {
                    if (node.NodeType == NodeType.OutlineNode || node.NodeType == NodeType.Document) return node;
                }

                return null;
            }
        }
        #endregion

        #region Data2Object overrides

        public override IpubNode Data2Object(DataRow row)
        {
            IpubNode node = base.Data2Object(row);

            // OmitFromToc is read through its string form, so a non-null value must parse as a
            // long.
            node.OmitFromToc = (row["OmitFromToc"] != DBNull.Value) ? (long?)long.Parse(row["OmitFromToc"].ToString()) : null;

            // A missing BookmarkOptions column, a value that is not a string, or text that is not
            // a number falls back to SectionTitle. Text the helper treats as empty keeps whatever
            // the base conversion set.
            try
            {
                var bookmarkOption = row.Field<string>("BookmarkOptions");
                if (!StringHelper.IsNullOrEmpty(bookmarkOption, true)) node.BookMarkOptions = Convert.ToInt64(bookmarkOption);
            }
            catch
            {
                node.BookMarkOptions = Convert.ToInt64(BookmarkOptions.SectionTitle);
            }

            // The row-filled model becomes this node's data model as well as the return value.
            DataModel = node;  //Set data model

            return node;
        }

        #endregion
    }
}
