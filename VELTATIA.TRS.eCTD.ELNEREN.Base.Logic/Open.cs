/*
 * Opens a node group from a data row, hangs it under its parent in an existing node group tree,
 * and then builds its subtree.
 */
using System.Data;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Interface;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Logic
{
    public class Open : VELTATIA.TRS.eCTD.Core.Base.Open, IOpen
    {
        public override INodeGroup OpenNodeGroup(INodeGroup parentNodeGroup, ISubmission sub, DataSet dsApplication, DataRow drNodeGroup, bool openedFromPrimaryApplication)
        {
            this.InitializeDataSetApplication(dsApplication, openedFromPrimaryApplication);

            INodeGroup nodeGroup = this.Db2NodeGroupObj(parentNodeGroup, drNodeGroup, false);
            // If the stored parent key is not the given parent, the parent is searched below it.
            // When no node group with that key is found, the new node group stays unattached, but
            // its tree is still built and it is still returned.
            if (nodeGroup.DataModel.ParentKey != parentNodeGroup.ID)
            {
                INodeGroup parentNode = this.FindNodeGroup(parentNodeGroup, nodeGroup.DataModel.ParentKey.Value);
                if (parentNode != null)
                {
                    nodeGroup.ParentGroup = parentNode;
                    (parentNode.NodeGroups as NodeGroupCollection).Add(nodeGroup);
                }
            }
            else
            {
                nodeGroup.ParentGroup = parentNodeGroup;
                (parentNodeGroup.NodeGroups as NodeGroupCollection).Add(nodeGroup);
            }

            this.BuildNodeGroupTree(nodeGroup, sub, dsApplication);

            return nodeGroup;
        }

        /// <summary>
        /// Find the NodeGroup with the coresponding ID.
        /// </summary>
        /// <param name="rootNodeGroup"></param>
        /// <param name="nodeGroupID"></param>
        public virtual INodeGroup FindNodeGroup(INodeGroup rootNodeGroup, long nodeGroupID)
        {
            // Depth-first search in pre-order below the root; the root itself is not compared.
            // Example: for root, A, B nested in that order, a search for B checks A, then descends
            // into A and returns B. Null means no match.
            INodeGroup result = null;
            foreach (INodeGroup child in rootNodeGroup.NodeGroups)
            {
                if (child.ID == nodeGroupID)
                {
                    return child;
                }
                result = FindNodeGroup(child, nodeGroupID);
                if (result != null) return result;
            }
            return result;
        }
    }
}
