/*
 * Creates, deletes and clones tab nodes in a publication outline, either across the whole
 * publication at one outline level or inside the subtree of a chosen section. Each walk starts at
 * the root's first child, or just after the selected node. It then follows NextNode through the
 * outline in order and hands each chosen node and label to CreateTabNode. Deleting removes each
 * match from both the database and its sibling collection, then compresses the publication's
 * volumes. A tab node itself reports no children, no pages, and a key taken from the publication's
 * tab.
 */
using System;
using System.Collections;
using System.Collections.Generic;
//***** Must add Project Reference ***** 
using Unity;

using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Configuration;

using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Logging;
using VELTATIA.TRS.Common.Logging.Timer;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
//***** Must add Project Reference ***** 


namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// DataRepository class for a Tab-Node
    /// </summary>
    public partial class TabNode : PubNode, ITabNode
    {
        #region Constructor(s)

        /// <summary>
        /// The node type is fixed at construction by passing NodeType.TabNode to the base.
        /// </summary>
        public TabNode()
            : base(NodeType.TabNode)
        {
        }

        #endregion


        #region Dependency

        /// <summary>
        /// Create a new TabNode object
        /// </summary>
        [Dependency]
        public Func<ITabNode> GetTabNodeService { get; set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns null rather than an empty list, so any caller reading ChildNodes on a tab must
        /// handle null.
        /// </summary>
        public override SortedList ChildNodes
        {
            get
            {
                return null;
            }
        }

        public override NodeType NodeType
        {
            get
            {
                return NodeType.TabNode;
            }
        }

        public override int PageCount
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns -1 when the publication has no tab; otherwise returns that tab's ID.
        /// </summary>
        public override long ReferenceObjectKey
        {
            get
            {
                if(this.Publication.Tab == null)
                    return -1;
                return this.Publication.Tab.ID;
            }
        }

        public override bool OmitFromTable
        {
            get
            {
                // The stored OmitFromToc value goes through Convert.ToBoolean, so a stored zero
                // reads as false and any other number as true.
                return Convert.ToBoolean(this.DataModel.OmitFromToc);
            }
        }

        #endregion

        #region Public API

        /// <summary>
        /// The copy comes from the injected factory, so it has its own identity; the source ID is
        /// carried only in Tag. Position fields such as level and volume are not copied.
        /// </summary>
        public override IPubNode Clone()
        {
            ITabNode tabNode = this.GetTabNodeService();
            tabNode.Tag = this.ID;
            tabNode.Name = this.Name;
            tabNode.SortOrder = this.SortOrder;
            tabNode.NodeNumber = this.NodeNumber;
            tabNode.ShortTitle = this.ShortTitle;
            tabNode.OutputMapping = this.OutputMapping;
            tabNode.IsScaleDown = this.IsScaleDown;
            tabNode.IsStartOfVolume = this.IsStartOfVolume;
            return tabNode;
        }

        /// <summary>
        /// The label must not be null, since it is trimmed. A blank label makes each new tab take
        /// the name of the node it is placed at.
        /// </summary>
        public void CreateTabNodes(IPublication publication, int level, string label)
        {
            IPubNode currentNode = null;
            PubNodeCollection pubNodes = publication.RootNode.ChildNodes as PubNodeCollection;
            if (pubNodes != null)
                currentNode = pubNodes[0];

            string nodeLabel = label;

            // With no first node and level 1, exactly one tab is created, named "Tab" if the label
            // is blank. With no first node at any other level, nothing is created.
            if (currentNode == null && level == 1)
            {
                if (nodeLabel.Trim() == "")
                    nodeLabel = "Tab";
                this.CreateTabNode(currentNode, nodeLabel);
            }
            else
                while (currentNode != null)
                {
                    // Nodes in locked or grouped volumes are passed over, so they never receive
                    // tabs.
                    if (currentNode.Volume.IsLocked || currentNode.Volume.IsGrouped)
                    {
                        currentNode = currentNode.NextNode;
                        continue;
                    }
                    // Existing tab nodes at the level are excluded, so a tab is never placed
                    // before another tab.
                    if (currentNode.Level.Equals(level) && !currentNode.NodeType.Equals(NodeType.TabNode))
                    {
                        if (label.Trim() == "")
                            nodeLabel = currentNode.Name;
                        // A node that already follows a tab sibling is skipped. This makes a
                        // repeated call at the same level add no duplicate tabs.
                        if (currentNode.PreviousSibling != null && currentNode.PreviousSibling.NodeType == NodeType.TabNode)
                        {
                            //Don't create node that the previousSibling is Tab-Node.
                            currentNode = currentNode.NextNode;
                            continue;
                        }
                        CreateTabNode(currentNode, nodeLabel);
                        // The label is reset after each creation, so a name taken from one node is
                        // not carried to the next.
                        nodeLabel = label;
                    }
                    currentNode = currentNode.NextNode;
                }

        }

        /// <summary>
        /// levels holds relative depths as strings. For example, with the selected node at level 2,
        /// a node at level 4 is matched by "2". When isIncludeAllChilds is true, levels is not
        /// consulted.
        /// </summary>
        public void CreateTabNodes(IOutlineNode selectedSectionNode, ArrayList levels, bool isIncludeAllChilds)
        {
            IPubNode currentNode = selectedSectionNode.NextNode;
            int selectNodelevel = selectedSectionNode.Level;

            while (currentNode != null)
            {
                // The first node at or above the selected node's level ends its subtree, so the
                // walk stops there.
                if (currentNode.Level <= selectNodelevel)
                {
                    return;
                }

                // Nodes without a document get no tab.
                if (currentNode.GetDocument() == null)
                {
                    currentNode = currentNode.NextNode;
                    continue;
                }

                if (isIncludeAllChilds)
                {
                    CreateTabNode(currentNode, currentNode.Name);
                }
                else
                {
                    if (levels.Contains((currentNode.Level - selectNodelevel).ToString()))
                        CreateTabNode(currentNode, currentNode.Name);
                }

                currentNode = currentNode.NextNode;
            }

        }

        /// <summary>
        /// A level of 0 deletes tab nodes at every level; any other value deletes only tabs at that
        /// level.
        /// </summary>
        public void DeleteTabNodes(IPublication publication, int level)
        {
            IPubNode currentNode = null;
            PubNodeCollection pubNodes = publication.RootNode.ChildNodes as PubNodeCollection;
            if (pubNodes != null)
                currentNode = pubNodes[0];
            while (currentNode != null)
            {
                // The next node is read before any removal, so the walk still continues from the
                // node that followed the deleted one.
                IPubNode tempNode = currentNode.NextNode;
                if (currentNode.Volume.IsLockedOrGrouped)
                {
                    currentNode = tempNode;
                    continue;
                }

                if (currentNode.NodeType == NodeType.TabNode)
                {
                    if (currentNode.Level.Equals(level) || level == 0)
                    {
                        //delete in database. 
                        currentNode.DeleteDb();
                        //delete in collection.
                        PubNodeCollection currentCollection = currentNode.Siblings as PubNodeCollection;
                        currentCollection.Remove(currentNode);
                    }
                }
                currentNode = tempNode;
            }
            // Volumes are compressed once after all deletions, not after each one.
            VolumeCollection volumes = publication.Volumes as VolumeCollection;
            if (volumes != null)
                volumes.Compress();
        }


        #endregion

    }
}
