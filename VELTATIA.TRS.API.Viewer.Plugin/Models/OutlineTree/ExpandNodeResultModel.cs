/*
 * Returns leaf nodes together with the NextPage, NextLeaf and SubmissionNumber paging values and a
 * recalculation flag. UpdateTrees uses the same WorkflowItem array type as TreeNodes on
 * ViewerExpandNodeModel.
 */
using System.Collections.Generic;
using VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus;
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree
{
    public class ExpandNodeResultModel
    {
        public List<VELTATIA.TRS.Viewer.Entity.DossierView.LeafNode> LeafNodes { get; set; }
        public int NextPage { get; set; }
        public int NextLeaf { get; set; }
        public string SubmissionNumber { get; set; }
        public VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus.WorkflowItem[] UpdateTrees { get; set; }
        public bool IsRecalculateSucess { get; set; }
    }
}
