using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus
{
    /// <summary>
    /// Class to parameter request action controller
    /// </summary>
    public class ValidationRuleRequest
    {
        /// <summary>
        /// Workflow type (on: table WorkflowStatusTypes)
        /// </summary>
        public WorkflowType WorkflowType { get; set; }
        /// <summary>
        /// From status (on: table WorkflowStatus, key: key)
        /// </summary>
        public WorkflowStatusEnum FromStatus { get; set; }
        /// <summary>
        /// To status (on: table WorkflowStatus, key: key)
        /// </summary>
        public WorkflowStatusEnum ToStatus { get; set; }
    }
}
