/*
 * Shapes for saving and loading a task. TaskSaveModel and TaskDetailsResult carry the same six
 * parts: the task, assignments, attachments, history, related tasks and RFI links. TaskSaveResult
 * returns a success flag, a task id and a message. The change classes record old and new text per
 * field, either for the task or per module number and reviewer index. Every list property starts
 * empty, so a new object can take Add calls without a null check.
 */
using VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement;
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement
{
    /// <summary>
    /// Task is the only member left uninitialized, so it stays null until set.
    /// </summary>
    public class TaskSaveModel
    {
        public TaskModel Task { get; set; }
        public List<TaskAssignmentModel> Assignments { get; set; } = new List<TaskAssignmentModel>();
        public List<TaskAttachmentModel> Attachments { get; set; } = new List<TaskAttachmentModel>();
        public List<TaskHistoryModel> History { get; set; } = new List<TaskHistoryModel>();
        public List<RelatedTaskModel> RelatedTasks { get; set; } = new List<RelatedTaskModel>();
        public List<TaskRfiLinkModel> RfiLinks { get; set; } = new List<TaskRfiLinkModel>();
    }

    public class TaskDetailsResult
    {
        public TaskModel Task { get; set; }
        public List<TaskAssignmentModel> Assignments { get; set; } = new List<TaskAssignmentModel>();
        public List<TaskAttachmentModel> Attachments { get; set; } = new List<TaskAttachmentModel>();
        public List<TaskHistoryModel> History { get; set; } = new List<TaskHistoryModel>();
        public List<RelatedTaskModel> RelatedTasks { get; set; } = new List<RelatedTaskModel>();

        public List<TaskRfiLinkModel> RfiLinks { get; set; } = new List<TaskRfiLinkModel>();

    }

    /// <summary>
    /// Defaults are false, 0 and null, so a result left unfilled reads as a failure.
    /// </summary>
    public class TaskSaveResult
    {
        public bool Success { get; set; }
        public long TaskId { get; set; }
        public string Message { get; set; }
    }

    public class TaskHistoriesModel
    {
        public List<TaskHistoryModel> History { get; set; } = new List<TaskHistoryModel>();

    }


    /// <summary>
    /// Values are strings whatever the field's type, so numbers and dates have to be turned into
    /// text before they are stored here.
    /// </summary>
    public class TaskFieldChangeModel
    {
        public string Field { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
    }

    /// <summary>
    /// Groups one module's field changes under its ModuleNumber and ReviewerIndex.
    /// </summary>
    public class ModuleAssignmentChangeModel
    {
        public int ModuleNumber { get; set; }
        public int ReviewerIndex { get; set; }

        public List<TaskFieldChangeModel> Changes { get; set; }
            = new List<TaskFieldChangeModel>();
    }

    /// <summary>
    /// Both lists start empty, so code can add to either one without creating it first.
    /// </summary>
    public class TaskHistoryChangeDto
    {
        /// <summary>
        /// Changes for Explorer task rows (TASK_SEQUENCE_NUMBER, TASK_REVIEWER, etc.)
        /// Used when NO_MODULE is true or history is task-level only.
        /// </summary>
        public List<TaskFieldChangeModel> TaskChanges { get; set; }
            = new List<TaskFieldChangeModel>();

        /// <summary>
        /// Changes for Module/Reviewer rows (ModuleOwner / ModuleReviewer).
        /// Used for module-level history when NO_MODULE is false.
        /// </summary>
        public List<ModuleAssignmentChangeModel> ModuleChanges { get; set; }
            = new List<ModuleAssignmentChangeModel>();
    }


    public class TaskRfiLinkModel
    {
        public long RfiLinkId { get; set; }
        public long TaskId { get; set; }
        public string RfiName { get; set; }
        public string RfiUrl { get; set; }
        public string UpdatedBy { get; set; }
        /// <summary>
        /// Both dates are nullable, so a new unsaved row can have neither.
        /// </summary>
        public DateTime? CreatedDate { get; set; }
        public DateTime? ModifiedDate { get; set; }

        /// <summary>
        /// For UI: new, unsaved row
        /// </summary>
        public bool IsAddNew { get; set; }

        /// <summary>
        /// For UI: marked as deleted
        /// </summary>
        public bool IsDelete { get; set; }
    }

}
