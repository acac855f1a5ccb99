/*
 * RelatedTaskModel links a related task to a task and an assignment, with an updater, nullable
 * dates, and IsAddNew and IsDelete flags. TaskListBySequence holds only a task id and a title.
 */
using System;

namespace VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement
{
    public class RelatedTaskModel
    {
        public long RelatedTaskId { get; set; }
        public long TaskId { get; set; }
        public string Title { get; set; }
        public long AssignmentId { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public bool IsAddNew { get; set; }
        public bool IsDelete { get; set; }
    }

    public class TaskListBySequence
    {
        public long TaskId { get; set; }
        public string Title { get; set; }
    }
}
