/*
 * Returns recalculated per-node workflow statuses with NextPage, NextLeaf and the submission
 * number. The constructor starts WorkflowStatus as an empty list, so it is not null on a new
 * instance.
 */
using VELTATIA.TRS.Viewer.Entity.DossierView;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus
{
    public class WorkflowRecalculateTransitionResult
    {
        public WorkflowRecalculateTransitionResult()
        {
            WorkflowStatus = new List<WorkflowStatusForNode>();
        }

        public List<WorkflowStatusForNode> WorkflowStatus { get; set; }
        public int NextPage { get; set; }
        public int NextLeaf { get; set; }
        public string SubmissionNumber { get; set; }
    }
}
