/*
 * Returns the workflow status id of the current node together with the list of auto-transition
 * nodes, plus NextPage, NextLeaf and the submission number. The constructor creates an empty
 * AutoTransitionNodes list, so a new result holds no null there unless a caller sets one.
 */
using VELTATIA.TRS.Viewer.Entity.DossierView;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus
{
    public class WorkflowAutoTransitionResult
    {
        public WorkflowAutoTransitionResult()
        {
            AutoTransitionNodes = new List<WorkflowStatusForNode>();
        }
        public int CurrentNodeWorkflowStatusId { get; set; }
        public List<WorkflowStatusForNode> AutoTransitionNodes { get; set; }
        public int NextPage { get; set; }
        public int NextLeaf { get; set; }
        public string SubmissionNumber { get; set; }
    }
}
