/*
 * Creates tab nodes in the publication tree, either as a new top-level tab with its own default
 * volume or as a sibling placed just before a selected node. The publication controller comes
 * lazily from an injected factory and supplies the publication whose root receives top-level tabs.
 * Each new tab is added to the in-memory collection before InsertDb is called. A new volume's
 * table is created only after the tab is inserted.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using Unity;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Nodes
{
    public class TabNode : Common.Core.Logic.TabNode
    {
        private IPublicationController _publicationController;

        [Dependency]
        public Func<IPublicationController> GetPublicationController { get; set; }

        protected IPublicationController PublicationController
        {
            get
            {
                // Calls the factory only until it returns a controller, then caches that result;
                // while no factory is injected the getter returns null.
                if (_publicationController == null && GetPublicationController != null)
                    _publicationController = GetPublicationController();
                return _publicationController;
            }
        }

        public override ITabNode CreateTabNode(IPubNode selectedNode, string label)
        {
            var tabNode = GetTabNodeService();
            tabNode.Name = label;

            if (selectedNode == null)
            {
                tabNode.SortOrder = 1.0; 
                tabNode.Volume = Volume.CreateDefaultVolume(PublicationController.Publication);
                var children = PublicationController.Publication.RootNode.ChildNodes as PubNodeCollection;
                if (children != null)
                    children.Add(tabNode);
                tabNode.InsertDb();
                tabNode.Volume.CreateVolumeTable();
            }
            else
            {
                double newOrder = 0;
                // Puts the tab before the selected node by taking the midpoint of the neighbouring
                // sort orders: previous 2.0 and selected 3.0 give 2.5. With no previous sibling
                // the order is halved, so 1.0 gives 0.5 and the tab sorts first.
                if (selectedNode.PreviousSibling == null)
                    newOrder = selectedNode.SortOrder / 2;
                else
                    newOrder = (selectedNode.PreviousSibling.SortOrder + selectedNode.SortOrder) / 2;
                // Shares the selected node's volume rather than creating one, so no volume table
                // is created in this branch.
                tabNode.Volume = selectedNode.Volume;
                tabNode.SortOrder = newOrder;
                if (selectedNode.NodeNumber.Length > 0)
                {
                    tabNode.NodeNumber = selectedNode.NodeNumber;
                }
                if (selectedNode.ShortTitle.Length > 0)
                {
                    tabNode.ShortTitle = selectedNode.ShortTitle;
                }
                var siblings = selectedNode.Siblings as PubNodeCollection;
                if (siblings != null)
                    siblings.Add(tabNode);
                tabNode.InsertDb();
            }
            return tabNode;
        }
    }
}
