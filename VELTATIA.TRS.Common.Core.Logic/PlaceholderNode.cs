/*
 * A publication node that stands in for a document: it has no children and no pages of its own,
 * and it exposes the rendition and ID of its optional Document. Clone copies its settings into a
 * new placeholder, and CloneAsDocument copies them into a new document node. Reattach and
 * TransformToDocument swap this placeholder in the parent's child collection for a document node
 * that carries the same ID and volume, then save that node.
 */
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
    public class PlaceholderNode : PubNode, IPlaceholderNode
    {
        public PlaceholderNode()
            : base(NodeType.PlaceholderNode)
        {
        }

        public override SortedList ChildNodes => null;

        /// <summary>
        /// Any nonzero OmitFromToc value in the data model means the node is left out of the table.
        /// </summary>
        public override bool OmitFromTable => Convert.ToBoolean(DataModel.OmitFromToc);

        public override IDocument Document { get; set; }

        public bool HasReattachDocument => Document != null;

        public override NodeType NodeType => NodeType.PlaceholderNode;

        public override IDmsRendition DmsRendition => Document != null ? Document.DmsRendition : null;

        public override int PageCount => 0;

        /// <summary>
        /// Returns -1 when no document is attached.
        /// </summary>
        public override long ReferenceObjectKey => Document != null ? Document.ID : -1;

        public override IpubNode Data2Object(DataRow row)
        {
            var data = base.Data2Object(row);

            // long.Parse throws if the column holds text that is not a number; the parsed model is
            // stored as DataModel so that OmitFromTable reads it.
            data.OmitFromToc = long.Parse(row["OmitFromToc"].ToString());

            DataModel = data;

            return data;
        }

        public override IPubNode Clone()
        {
            var node = GetPlaceholderNodeService();

            // The copy does not take this node's ID; Tag holds the source ID instead.
            node.Tag = ID;
            node.Name = Name;
            node.SortOrder = SortOrder;
            node.NodeNumber = NodeNumber;
            node.ShortTitle = ShortTitle;
            node.OutputMapping = OutputMapping;
            node.IsStartOfVolume = IsStartOfVolume;
            node.IsScaleDown = IsScaleDown;

            if (Document != null)
            {
                node.Document = Document.Clone();
            }

            node.OmitFromTable = OmitFromTable;
            return node;
        }

        public IDocumentNode CloneAsDocument()
        {
            var node = GetDocumentNodeService();

            node.Name = Name;
            node.NodeNumber = NodeNumber;
            node.Document = Document;
            node.ShortTitle = ShortTitle;
            node.OutputMapping = OutputMapping;
            node.SortOrder = SortOrder;
            node.IsScaleDown = IsScaleDown;
            node.IsStartOfVolume = IsStartOfVolume;

            if (Document != null)
            {
                // When a document exists, a clone replaces the shared reference set above, so the
                // new node never shares this node's document.
                node.Document = Document.Clone();
            }

            node.OmitFromTable = OmitFromTable;

            return node;
        }

        public IDocumentNode Reattach()
        {
            return TransformToDocument(Document);
        }

        public IDocumentNode TransformToDocument(IDocument document)
        {
            // The given document replaces the cloned one, and the new node takes over this node's
            // ID and volume.
            var documentNode = CloneAsDocument();

            documentNode.ID = ID;
            documentNode.Volume = Volume;
            documentNode.Document = document;

            var parentNode = ParentNode;
            var parentNodeDb = parentNode.ChildNodes as PubNodeCollection;
            // The parent's children are swapped only when they are a PubNodeCollection; otherwise
            // the placeholder stays in place, but the document node is still saved.
            if (parentNodeDb != null)
            {
                parentNodeDb.Remove(this);
                parentNodeDb.Add(documentNode);
            }

            documentNode.UpdateDb(true, document.DmsDocument.ReferencePath, false);

            return documentNode;
        }
    }
}
