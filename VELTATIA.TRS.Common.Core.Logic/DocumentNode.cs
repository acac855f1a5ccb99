#region

using System;
using System.Collections;
using System.Data;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Interface;
using Unity;

#endregion

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// A node of the publication tree that stands for a document; its child document nodes are merged
    /// into it. The counterpart of <see cref="PlaceholderNode"/>.
    /// </summary>
    public class DocumentNode : PubNode, IDocumentNode
    {
        private PubNodeCollection _childNodes;

        public DocumentNode()
            : base(NodeType.DocumentNode)
        {
        }

        [global::Unity.InjectionMethod]
        public void Initialize()
        {
            _childNodes = GetPubNodeCollection1Param?.Invoke(this);
        }

        public override SortedList ChildNodes => _childNodes;

        public override IDocument Document { get; set; }

        public override NodeType NodeType => NodeType.DocumentNode;

        public override IDmsRendition DmsRendition => Document != null ? Document.DmsRendition : null;

        public override int PageCount => Document != null ? Document.PdfPageCount : 0;

        public override long ReferenceObjectKey => Document != null ? Document.ID : -1;

        public BookmarkOptions BookmarkOptions
        {
            get => (BookmarkOptions)(DataModel.BookMarkOptions ?? 0);
            set => DataModel.BookMarkOptions = (long)value;
        }

        public IMasterPage MasterPage => Document?.MasterPage;

        public ITable Table { get; set; }

        /// <summary>
        /// The document node this one is merged into: the topmost of the document nodes above it;
        /// null when its parent is no document node.
        /// </summary>
        public IPubNode GetMergeParent()
        {
            IPubNode mergeParent = null;
            for (IPubNode parent = ParentNode; parent is IDocumentNode; parent = parent.ParentNode)
                mergeParent = parent;
            return mergeParent;
        }

        public override IPubNode Clone()
        {
            var node = GetDocumentNodeService();

            // Tag holds the source node's ID, so the copy can be traced back to the document node it
            // came from.
            node.Tag = ID;
            node.Name = Name;
            node.SortOrder = SortOrder;
            node.NodeNumber = NodeNumber;
            node.ShortTitle = ShortTitle;
            node.OutputMapping = OutputMapping;
            node.IsStartOfVolume = IsStartOfVolume;
            node.IsScaleDown = IsScaleDown;
            node.BookmarkOptions = BookmarkOptions;
            node.Table = Table;

            if (Document != null)
            {
                node.Document = Document.Clone();
            }

            node.OmitFromTable = OmitFromTable;
            return node;
        }

        public IPlaceholderNode CloneAsPlaceholder()
        {
            var node = GetPlaceholderNodeService();

            node.Name = Name;
            node.NodeNumber = NodeNumber;
            node.ShortTitle = ShortTitle;
            node.OutputMapping = OutputMapping;
            node.SortOrder = SortOrder;
            node.IsScaleDown = IsScaleDown;
            node.IsStartOfVolume = IsStartOfVolume;

            // The placeholder keeps the document, so it can be reattached later.
            if (Document != null)
            {
                node.Document = Document.Clone();
            }

            node.OmitFromTable = OmitFromTable;

            return node;
        }

        /// <summary>
        /// Becomes the same tree node under the same ID, but as a placeholder that keeps the document.
        /// </summary>
        public IPlaceholderNode TransformToPlaceholder()
        {
            var placeholderNode = CloneAsPlaceholder();

            placeholderNode.ID = ID;
            placeholderNode.Volume = Volume;

            var parentNodeDb = ParentNode?.ChildNodes as PubNodeCollection;
            if (parentNodeDb != null)
            {
                parentNodeDb.Remove(this);
                parentNodeDb.Add(placeholderNode);
            }

            placeholderNode.UpdateDb(false);

            return placeholderNode;
        }
    }
}
