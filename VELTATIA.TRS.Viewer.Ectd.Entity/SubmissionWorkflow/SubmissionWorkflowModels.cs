using VELTATIA.TRS.Viewer.Entity;
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionWorkflow
{
    /// <summary>
    /// Represent status transition show in menu button base on current status and user role
    /// User can change submission status to all statuses on menu
    /// </summary>
    /// <example>
    /// Status                 LevelRoles
    /// ARCHIVED               Integrator    
    /// UNAVAILABLE            Integrator    
    /// AVAILABLE              Integrator    
    /// INTEGRATION_INPROGRESS Integrator    
    /// INTEGRATION_COMPLETE   Integrator        
    /// QC_INPROGRESS          Integrator        
    /// PUBLISHED              Integrator
    /// </example>
    public class TransitionStatusRule
    {
        /// <summary>
        /// AvailableStatuses starts empty, which means no transition is offered.
        /// </summary>
        public TransitionStatusRule()
        {
            AvailableStatuses = new List<WorkflowStatusEnum>();
        }

        public WorkflowType Level { get; set; }

        //The current status of submission
        public WorkflowStatusEnum Status { get; set; }

        //The available statuses that user can update to
        public List<WorkflowStatusEnum> AvailableStatuses { get; set; }
    }

    /// <summary>
    /// Define status transition which user can update status to
    /// </summary>
    /// <example>
    /// Command	FromStatus	ToStatus
    /// Mark - Reviewed INTEGRATION_COMPLETE INTEGRATION_REVIEWED
    /// Reviewed -> Approved INTEGRATION_REVIEWED INTEGRATION_APPROVED
    /// </example>
    public class TransitionRule
    {
        /// <summary>
        /// TriggerTransitions starts empty, which means no automatic change follows.
        /// </summary>
        public TransitionRule()
        {
            TriggerTransitions = new List<TriggerTransition>();
        }

        public WorkflowType Level { get; set; }

        //Update
        public WorkflowStatusEnum FromStatus { get; set; }

        //To
        public WorkflowStatusEnum ToStatus { get; set; }

        //Status pairs that will trigger auto status change accordingly
        public List<TriggerTransition> TriggerTransitions { get; set; }

        //DossierStatus / Batch
        public WorkflowUpdateType Type { get; set; }
    }

    /// <summary>
    /// Represent relationships between sub (left side), region (right side) and ensemble (middle) status
    /// </summary>
    /// <example>
    /// Navigation	* When [Region] update its status to above value → [Ensemble]/[Sub] is automatically updated to these below values.
    /// QC_INPROGRESS INTEGRATION_INPROGRESS
    /// PUBLISHED     INTEGRATION_INPROGRESS
    /// </example>
    public class TriggerTransition
    {
        public WorkflowType Level { get; set; }
        public WorkflowStatusEnum Status { get; set; }
        /// <summary>
        /// Null leaves the all-child requirement unset.
        /// </summary>
        public bool? RequiredAllChild { get; set; }
    }
}
