/*
 * Link from a task to a related task, with the user who updated it and a non-nullable creation
 * date.
 */
using System;

namespace VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement
{
    public class TaskRelatedTaskModel
    {
        public long RelatedTaskId { get; set; }
        public long TaskId { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
