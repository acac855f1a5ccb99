using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus
{
    /// <summary>
    /// Class to parameter request action controller 
    /// </summary>
    public class WorkflowDossierSequenceStatusRequest
    {
        /// <summary>
        /// Sequence number (table Submission, column SubmissionNumber)
        /// </summary>
        public string SequenceNumber { get; set; }
        /// <summary>
        /// Dossier id (on: table Documents, column DocumentKey)
        /// </summary>
        public long DossierKey { get; set; }
        /// <summary>
        /// Workflow type (on: WorkflowStatusType(name))
        /// </summary>
        public WorkflowType WorkflowType { get; set; }
        /// <summary>
        /// Old status
        /// </summary>
        public WorkflowStatusEnum OldStatus { get; set; }
        /// <summary>
        /// New (current) status
        /// </summary>
        public WorkflowStatusEnum NewStatus { get; set; }
    }
}
