/*
 * One logged action on a task: subject, description, action name, who made it and when.
 * AssignmentId is nullable, so an entry need not name an assignment.
 */
using System;

namespace VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement
{
    public class TaskHistoryModel
    {
        public long HistoryId { get; set; }

        public string Subject { get; set; }

        public string Description { get; set; }

        public long TaskId { get; set; }

        public string TaskAction { get; set; }

        public string UpdatedBy { get; set; }

        public DateTime UpdatedDate { get; set; }

        public long? AssignmentId { get; set; }
    }
}
