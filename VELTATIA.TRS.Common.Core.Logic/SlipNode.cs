using System;
using System.Collections;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// A coloured slip sheet placed before a node of the publication; the printer inserts the
    /// sheet, so it adds no pages to the PDF.
    /// </summary>
    public class SlipNode : PubNode, ISlipNode
    {
        public SlipNode()
            : base(NodeType.Slip)
        {
        }

        /// <summary>
        /// Create a new SlipNode object
        /// </summary>
        [Dependency]
        public Func<ISlipNode> GetSlipNodeService { get; set; }

        #region Public Properties

        /// <summary>
        /// A slip sheet has no children.
        /// </summary>
        public override SortedList ChildNodes => null;

        public override NodeType NodeType => NodeType.Slip;

        public override int PageCount => 0;

        /// <summary>
        /// A slip sheet refers to no template or document.
        /// </summary>
        public override long ReferenceObjectKey => -1;

        /// <summary>
        /// The sheet colour, kept in the data model (white when none is stored).
        /// </summary>
        public SheetColor SlipSheetColor
        {
            get => DataModel.SheetColor.HasValue ? (SheetColor)DataModel.SheetColor.Value : SheetColor.White;
            set => DataModel.SheetColor = (long)value;
        }

        #endregion

        #region Public API

        /// <summary>
        /// Copies display, layout and colour onto a new slip node. The source ID goes into Tag.
        /// </summary>
        public override IPubNode Clone()
        {
            ISlipNode slipNode = GetSlipNodeService();
            slipNode.Tag = ID;
            slipNode.Name = Name;
            slipNode.SortOrder = SortOrder;
            slipNode.NodeNumber = NodeNumber;
            slipNode.ShortTitle = ShortTitle;
            slipNode.OutputMapping = OutputMapping;
            slipNode.IsStartOfVolume = IsStartOfVolume;
            slipNode.SlipSheetColor = SlipSheetColor;
            return slipNode;
        }

        /// <summary>
        /// A slip sheet of the named colour (any case; unknown names give white, null keeps the
        /// default) just before the selected node, at the midpoint of its sort order and its previous
        /// sibling's; with no selected node, first under the root in a new default volume.
        /// </summary>
        public virtual ISlipNode CreateSlipNode(IPubNode selectedNode, string label, string color)
        {
            ISlipNode slipNode = GetSlipNodeService();
            slipNode.Name = label;
            if (color != null)
            {
                slipNode.SlipSheetColor = Enum.TryParse(color, true, out SheetColor sheetColor) ? sheetColor : SheetColor.White;
            }

            if (selectedNode == null)
            {
                slipNode.SortOrder = 1;
                slipNode.Volume = GetVolumeService().CreateDefaultVolume(Publication);
                (Publication.RootNode.ChildNodes as PubNodeCollection)?.Add(slipNode);
                slipNode.InsertDb();
                slipNode.Volume.CreateVolumeTable();
            }
            else
            {
                slipNode.SortOrder = selectedNode.PreviousSibling == null
                    ? selectedNode.SortOrder / 2
                    : (selectedNode.PreviousSibling.SortOrder + selectedNode.SortOrder) / 2;
                slipNode.Volume = selectedNode.Volume;
                (selectedNode.Siblings as PubNodeCollection)?.Add(slipNode);
                slipNode.InsertDb();
            }
            return slipNode;
        }

        /// <summary>
        /// Places a slip sheet before each node of the level (outline order), skipping nodes of locked
        /// or grouped volumes and nodes already preceded by one; a blank label takes the node's name.
        /// With an empty outline, level 1 gets one sheet first under the root. True when a sheet was
        /// created.
        /// </summary>
        public bool CreateSlipNodes(IPublication publication, int level, string label, string color)
        {
            PubNodeCollection pubNodes = publication.RootNode.ChildNodes as PubNodeCollection;
            IPubNode currentNode = pubNodes != null && pubNodes.Count > 0 ? pubNodes[0] : null;
            bool created = false;

            if (currentNode == null)
            {
                if (level != 1)
                    return false;
                CreateSlipNode(null, label.Trim() == "" ? "Slip Sheet" : label, color);
                return true;
            }

            for (; currentNode != null; currentNode = currentNode.NextNode)
            {
                if (currentNode.Volume.IsLocked || currentNode.Volume.IsGrouped)
                    continue;
                if (currentNode.Level != level || currentNode.NodeType == NodeType.Slip)
                    continue;
                if (currentNode.PreviousSibling != null && currentNode.PreviousSibling.NodeType == NodeType.Slip)
                    continue;

                CreateSlipNode(currentNode, label.Trim() == "" ? currentNode.Name : label, color);
                created = true;
            }
            return created;
        }

        /// <summary>
        /// Removes the slip sheets of the level (all levels for 0) outside locked or grouped volumes,
        /// then compacts the volumes.
        /// </summary>
        public void DeleteSlipNodes(IPublication publication, int level)
        {
            PubNodeCollection pubNodes = publication.RootNode.ChildNodes as PubNodeCollection;
            IPubNode currentNode = pubNodes != null && pubNodes.Count > 0 ? pubNodes[0] : null;
            while (currentNode != null)
            {
                // The next node is read before the current one is removed from its siblings.
                IPubNode nextNode = currentNode.NextNode;
                if (!currentNode.Volume.IsLockedOrGrouped && currentNode.NodeType == NodeType.Slip
                    && (level == 0 || currentNode.Level == level))
                {
                    currentNode.DeleteDb();
                    (currentNode.Siblings as PubNodeCollection)?.Remove(currentNode);
                }
                currentNode = nextNode;
            }
            (publication.Volumes as VolumeCollection)?.Compress();
        }

        #endregion
    }
}
