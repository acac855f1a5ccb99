using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus
{
    /// <summary>
    /// Class to parameter request action controller
    /// </summary>
    public class WorkflowSectionDocumentRequest
    {
        /// <summary>
        /// Unknown - old logic
        /// </summary>
        public string TreeView { get; set; }
        /// <summary>
        /// Workflow key (on: table WorkflowStatus, key: key)
        /// </summary>
        public string WorkflowKey { get; set; }
        /// <summary>
        /// Sequence number (table Submission, column SubmissionNumber)
        /// </summary>
        public string SequenceNumbers { get; set; }
        /// <summary>
        /// Sequence number (current reviewing sequence)
        /// </summary>
        public string ReviewSequenceNumber { get; set; }
        /// <summary>
        /// Workflow type, on (table WorkflowStatusTypes)
        /// </summary>
        public WorkflowType WorkflowType { get; set; }
        /// <summary>
        /// Node description (on: table ectdtocnode, column TitleCurrent)
        /// </summary>
        public string NodeDescription { get; set; }
        /// <summary>
        /// Old status
        /// </summary>
        public WorkflowStatusEnum OldStatus { get; set; }
        /// <summary>
        /// New workflow status
        /// </summary>
        public WorkflowStatusEnum NewStatus { get; set; }
        /// <summary>
        /// Dossier id
        /// </summary>
        public long DossierKey { get; set; }
        /// <summary>
        /// Module number
        /// </summary>
        public string ModuleNumber { get; set; }
        /// <summary>
        /// Dossier type (nEctd, Ectd3, Ectd4)
        /// </summary>
        public string DossierType { get; set; }
        /// <summary>
        /// Array of parent nodes (workflow information)
        /// </summary>
        public WorkflowItem[] treeNodes { get; set; }
        /// <summary>
        /// Leaf node id. When it is omitted from the request body, it binds to 0.
        /// </summary>
        public long TrsLeafNodeId { get; set; }
    }
}
