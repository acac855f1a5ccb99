using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public partial class TabNode
    {
        /// <summary>
        /// A tab just before the selected node, in its volume, at the midpoint of its sort order and
        /// its previous sibling's, taking the node's number and short title when it has them; with
        /// no selected node, first under the root in a new default volume.
        /// </summary>
        public virtual ITabNode CreateTabNode(IPubNode selectedNode, string label)
        {
            ITabNode tabNode = GetTabNodeService();
            tabNode.Name = label;

            if (selectedNode == null)
            {
                tabNode.SortOrder = 1.0;
                tabNode.Volume = GetVolumeService().CreateDefaultVolume(Publication);
                (Publication.RootNode.ChildNodes as PubNodeCollection)?.Add(tabNode);
                tabNode.InsertDb();
                tabNode.Volume.CreateVolumeTable();
            }
            else
            {
                tabNode.SortOrder = selectedNode.PreviousSibling == null
                    ? selectedNode.SortOrder / 2
                    : (selectedNode.PreviousSibling.SortOrder + selectedNode.SortOrder) / 2;
                tabNode.Volume = selectedNode.Volume;
                if (selectedNode.NodeNumber.Length > 0)
                    tabNode.NodeNumber = selectedNode.NodeNumber;
                if (selectedNode.ShortTitle.Length > 0)
                    tabNode.ShortTitle = selectedNode.ShortTitle;
                (selectedNode.Siblings as PubNodeCollection)?.Add(tabNode);
                tabNode.InsertDb();
            }
            return tabNode;
        }
    }
}
