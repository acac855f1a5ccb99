/*
 * Creates a slip-sheet node with a label and colour and inserts it into a publication. With no
 * selected node, it becomes a node under the root in a new default volume; otherwise it goes just
 * before the selected node, in that node's volume. The colour name is matched case-insensitively
 * against a fixed set and unknown names give white. A null name leaves the colour as the new node
 * already had it.
 */
using System;

using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;

using Unity;
using Unity;

using VELTATIA.TRS.Pub.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Nodes
{
    public class SlipNode : VELTATIA.TRS.Common.Core.Logic.SlipNode
    {
        private IPublicationController _publicationController;

        [Dependency]
        public Func<IPublicationController> GetPublicationController { get; set; }

        /// <summary>
        /// Calls the factory once and caches the result; stays null while no factory is injected.
        /// </summary>
        protected IPublicationController PublicationController
        {
            get { if (_publicationController == null && GetPublicationController != null) _publicationController = GetPublicationController(); return _publicationController; }
        }

        /// <summary>
        /// Returns the new slip node; both branches add it to a node collection before storing it
        /// with InsertDb.
        /// </summary>
        public override ISlipNode CreateSlipNode(IPubNode selectedNode, string label, string color)
        {
            ISlipNode slipNode = GetSlipNodeService();
            slipNode.Name = label;
            if (color != null)
            {
                // Lower-casing makes the match case-insensitive, so "Pink" and "PINK" both give
                // Pink; "white" shares the default branch.
                switch (color.ToLower())
                {
                    case "pink":
                        slipNode.SlipSheetColor = SheetColor.Pink;
                        break;
                    case "yellow":
                        slipNode.SlipSheetColor = SheetColor.Yellow;
                        break;
                    case "blue":
                        slipNode.SlipSheetColor = SheetColor.Blue;
                        break;
                    case "green":
                        slipNode.SlipSheetColor = SheetColor.Green;
                        break;
                    case "buff":
                        slipNode.SlipSheetColor = SheetColor.Buff;
                        break;
                    case "goldenrod":
                        slipNode.SlipSheetColor = SheetColor.Goldenrod;
                        break;
                    case "red":
                        slipNode.SlipSheetColor = SheetColor.Red;
                        break;
                    case "clear":
                        slipNode.SlipSheetColor = SheetColor.Clear;
                        break;
                    case "gray":
                        slipNode.SlipSheetColor = SheetColor.Gray;
                        break;
                    case "ivory":
                        slipNode.SlipSheetColor = SheetColor.Ivory;
                        break;
                    case "orange":
                        slipNode.SlipSheetColor = SheetColor.Orange;
                        break;
                    case "cyan":
                        slipNode.SlipSheetColor = SheetColor.Cyan;
                        break;
                    case "magenta":
                        slipNode.SlipSheetColor = SheetColor.Magenta;
                        break;
                    case "black":
                        slipNode.SlipSheetColor = SheetColor.Black;
                        break;
                    case "turquoise":
                        slipNode.SlipSheetColor = SheetColor.Turquoise;
                        break;
                    case "violet":
                        slipNode.SlipSheetColor = SheetColor.Violet;
                        break;
                    case "brown":
                        slipNode.SlipSheetColor = SheetColor.Brown;
                        break;
                    case "gold":
                        slipNode.SlipSheetColor = SheetColor.Gold;
                        break;
                    case "silver":
                        slipNode.SlipSheetColor = SheetColor.Silver;
                        break;
                    case "white":
                    default:
                        slipNode.SlipSheetColor = SheetColor.White;
                        break;
                }
            }
            // With nothing selected, the slip gets sort order 1 in a new default volume for the
            // controller's open publication, so this branch needs that publication set. The colour
            // is copied into the data model, the node is added under the root and stored, and only
            // then is its volume table created.
            if (selectedNode == null)
            {
                slipNode.SortOrder = 1;
                slipNode.Volume = Volume.CreateDefaultVolume(PublicationController.Publication);
                slipNode.DataModel.SheetColor = (long)slipNode.SlipSheetColor;
                var childNodes = PublicationController.Publication.RootNode.ChildNodes as PubNodeCollection;
                if (childNodes != null) childNodes.Add(slipNode);
                slipNode.InsertDb();
                slipNode.Volume.CreateVolumeTable();
            }
            else
            {
                // The slip goes just before the selected node. It lands halfway between that node
                // and its previous sibling, so 4 and 6 give 5, or at half the node's own order
                // when there is no previous sibling, so 6 gives 3.
                double slipOrder = 0.0;
                if (selectedNode.PreviousSibling == null)
                    slipOrder = selectedNode.SortOrder / 2;
                else
                    slipOrder = (selectedNode.PreviousSibling.SortOrder + selectedNode.SortOrder) / 2;
                // Sharing the selected node's volume means no volume or volume table is created in
                // this branch.
                slipNode.Volume = selectedNode.Volume;
                slipNode.SortOrder = slipOrder;

                // The colour is copied into the data model before the insert so the stored row has
                // it, as in the root branch.
                slipNode.DataModel.SheetColor = (long)slipNode.SlipSheetColor;

                // The slip joins the selected node's siblings only when they form a
                // PubNodeCollection, and it is inserted into the database either way.
                var siblings = selectedNode.Siblings as PubNodeCollection;
                if (siblings != null) siblings.Add(slipNode);
                slipNode.InsertDb();
            }
            return slipNode;
        }
    }
}
