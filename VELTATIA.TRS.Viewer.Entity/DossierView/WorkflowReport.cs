/*
 * One row of a workflow report: the workflow's id, key and title, its sequence, who modified it,
 * its status and type, and the grouped submission type and regulatory type it belongs to.
 */
namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    public class WorkflowReport
    {
        public int WorkflowStatusId { get; set; }
        public string WorkflowKey { get; set; }
        public string WorkflowTitle { get; set; }
        public string SequenceNumber { get; set; }
        public string ModifiedBy { get; set; }
        public WorkflowStatusEnum WorkflowStatus { get; set; }
        public WorkflowType WorkflowType { get; set; }
        public string GroupedSubmissionType { get; set; }
        public string RegulatoryType { get; set; }
    }
}
