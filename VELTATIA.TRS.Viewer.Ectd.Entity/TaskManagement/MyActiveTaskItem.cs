using System;

namespace VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement
{
    /// <summary>
    /// Lightweight "active task" model for Home page "My Active Task" grid.
    /// One row per task that has at least one module assigned to the current reviewer.
    /// </summary>
    public class MyActiveTaskItem
    {
        public long TaskId { get; set; }
        /// <summary>
        /// Not nullable, unlike the alert candidate model, so every active task row has a dossier.
        /// </summary>
        public long DossierKey { get; set; }

        /// <summary>
        /// Optional friendly name for dossier/submission.
        /// </summary>
        public string DossierName { get; set; }

        /// <summary>
        /// Explorer / Regular.
        /// </summary>
        public string DossierType { get; set; }

        /// <summary>
        /// Activate or Archive.
        /// </summary>
        public string ArchiveType { get; set; }

        /// <summary>
        /// Relative or absolute path of the archive.
        /// </summary>
        public string ArchivePath { get; set; }

        /// <summary>
        /// E.g. CTD, NeeS, Activate, Archived.
        /// Basically TASK_SUBMISSION_NUMBER in the task model.
        /// </summary>
        public string SubmissionNumber { get; set; }

        /// <summary>
        /// Due date of this task (or module).
        /// </summary>
        public DateTime? DueDate { get; set; }

        /// <summary>
        /// Status text (e.g. Pending, In Progress, Submitted).
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// User who is the Leader for this task.
        /// Used for permission (Create/Update/Delete, assign reviewers).
        /// </summary>
        public long? LeaderId { get; set; }

        /// <summary>
        /// User who is Delegator.
        /// </summary>
        public long? DelegatorId { get; set; }

        /// <summary>
        /// User who is the task creator (Escalator).
        /// Used for permission (delete task even if also reviewer).
        /// </summary>
        public long? EscalatorId { get; set; }

        /// <summary>
        /// True if current user is a module reviewer on this task.
        /// </summary>
        public bool IsModuleReviewer { get; set; }
    }
}
