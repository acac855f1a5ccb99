/*
 * Builds a submission's node-group tree recursively from a node-group table. For each parent it
 * finds child rows keyed by owning submission ID and parent ID, and sorts them by sequence. Rows
 * in the ELNEREN template category are skipped together with their subtrees. Each remaining child
 * is attached to its parent before the recursion descends into it.
 */
using System.Data;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Base.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using Property = VELTATIA.TRS.Common.Core.Logic.Property;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.eCTD.ICH.Base.Interface;
using VELTATIA.TRS.Common.Win.Logic.Helpers;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using System.Data.Common;
using INodeGroup = VELTATIA.TRS.Common.Core.Interface.INodeGroup;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public class Open : VELTATIA.TRS.eCTD.Core.Base.Open, VELTATIA.TRS.eCTD.ICH.Base.Interface.IOpen, VELTATIA.TRS.Common.ICH.Base.Interface.IOpen
    {
        protected override void BuildNodeGroupTree(INodeGroup parent, ISubmission sub, DataSet dsApplication)
        {
            DataRowView[] nodegroupRows = null;

            // DataView.FindRows looks up the view's sort keys, so the default view must already be
            // sorted on submission ID and then parent ID.
            nodegroupRows = _nodegroupTable.DefaultView.FindRows(new object[] { parent.OwnerSubmission.ID, parent.ID });

            // For template-based groups opened outside the primary application with a primary
            // submission key, groups from the primary submission are added first. This runs even
            // when the group has no child rows.
            if (parent.Template != null && parent.PrimarySubmissionKey != -1 && !this._openedFromPrimaryApplication)
            {
                AddNodeGroupsFromPrimaryToNonPrimary(parent);
            }


            // Groups without children end the recursion here.
            if (nodegroupRows.Length == 0)
                return;

            // sort the subnodegroup based on its sequence
            new SortUtility().QuickSort(nodegroupRows, 0, nodegroupRows.Length - 1);
            foreach (DataRowView nodegroupRow in nodegroupRows)
            {
                // Groups with template category ELNEREN are skipped together with their whole subtree.
                if (nodegroupRow["TemplateCategory"].ToString() != "ELNEREN")
                {
                    INodeGroup objNodeGroup = Db2NodeGroupObj(parent, nodegroupRow.Row, false);
                    // The parent link is set before recursing; the recursion uses the child's own
                    // owning submission and the same application dataset.
                    objNodeGroup.ParentGroup = parent;
                    ((VELTATIA.TRS.Common.Core.Logic.NodeGroupCollection)parent.NodeGroups).Add(objNodeGroup);
                    BuildNodeGroupTree(objNodeGroup, objNodeGroup.OwnerSubmission, dsApplication);
                }
            }
        }
    }
}
