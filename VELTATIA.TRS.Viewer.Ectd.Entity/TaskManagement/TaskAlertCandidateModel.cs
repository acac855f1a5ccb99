using System;

namespace VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement
{
    /// <summary>
    /// One candidate row per task, or per task and module, checked for reminders; module fields are
    /// empty for task-level rows.
    /// </summary>
    public class TaskAlertCandidateModel
    {
        public long TaskId { get; set; }
        /// <summary>
        /// Null when the candidate is task-level with no assignment.
        /// </summary>
        public long? AssignmentId { get; set; }
        public long? DossierKey { get; set; }

        /// <summary>
        /// Dossier display name (e.g. "Canada Screening" or "CA 0000").
        /// </summary>
        public string DossierName { get; set; }

        public string SubmissionNumber { get; set; }
        public string TaskStatus { get; set; }
        public string TaskTitle { get; set; }

        /// <summary>
        /// Task-level due date.
        /// </summary>
        public DateTime? TaskDueDate { get; set; }

        /// <summary>
        /// Optional: keep creator id for visibility (not required for notifications).
        /// </summary>
        public long? CreatorId { get; set; }

        /// <summary>
        /// User ids (TB_USER.USERID)
        /// </summary>
        public long? LeaderId { get; set; }
        /// <summary>
        /// Same user id space as LeaderId.
        /// </summary>
        public long? DelegatorId { get; set; }
        public long? EscalatorId { get; set; }

        public string ModuleName { get; set; }
        /// <summary>
        /// User id (TB_USER.USERID) of module reviewer (can be null).
        /// </summary>
        public long? ModuleReviewerId { get; set; }

        /// <summary>
        /// Module-level due date, checked separately from TaskDueDate.
        /// </summary>
        public DateTime? ModuleDueDate { get; set; }
        public string ModuleStatus { get; set; }
    }
}
