/*
 * Holds one task's fields as settable properties with no logic of its own. Every value, including
 * the unparsed reviewer data, is whatever the code filling it assigns.
 */
using System;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    /// <summary>
    /// Flat row for a task list; ModuleReviewersRaw and ModuleReviewerIdsRaw hold reviewer data in
    /// raw unparsed form.
    /// </summary>
    public class SubmissionListTaskItem
    {
        public long TaskId { get; set; }

        public long DossierKey { get; set; }
        public string SubmissionNumber { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Nullable, so a row may have no due date. CreatedDate and ModifiedDate are not nullable
        /// and hold DateTime.MinValue when left unset.
        /// </summary>
        public DateTime? DueDate { get; set; }
        public DateTime CreatedDate { get; set; }
        public long? Creator { get; set; }
        public string CreatorName { get; set; }
        public long? Leader { get; set; }
        public string LeaderName { get; set; }
        public long? Delegator { get; set; }
        public int? Priority { get; set; }
        public string Status { get; set; }
        public string ValidationStatus { get; set; }
        public long? ValidationKey { get; set; }
        public long? RfiLinkId { get; set; }
        public long? Escalator { get; set; }
        public bool? AutoAssign { get; set; }
        public DateTime ModifiedDate { get; set; }
        public string ModuleReviewersRaw { get; set; }
        public string ModuleReviewerIdsRaw { get; set; }
        public bool IsDelete { get; set; }
        /// <summary>
        /// This enum is not nullable, so an unset row gets the enum's zero value. WorkflowStatusKey
        /// may stay null, and nothing here keeps the two in step.
        /// </summary>
        public WorkflowStatusEnum WorkflowStatus { get; set; }
        public long? WorkflowStatusKey { get; set; }
        public string DossierType { get; set; }
    }
}
