/*
 * One assignment within a task, tied to it by TaskId. Due date, assignee, attachment and priority
 * are nullable, so an absent value stays distinct from zero or the enum's first member; Status is
 * free text.
 */
using System;

namespace VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement
{
    public class TaskAssignmentModel
    {
        public long AssignmentId { get; set; }

        public long TaskId { get; set; }

        public string Description { get; set; }

        public DateTime? DueDate { get; set; }

        public DateTime CreatedDate { get; set; }

        public string AssignModule { get; set; }

        public long? AssignTo { get; set; }

        public long? AttachmentId { get; set; }

        public TaskPriority? Priority { get; set; }

        public string Status { get; set; }

        public string ClientKey { get; set; }

        public string Reviewer { get; set; }
    }
}
