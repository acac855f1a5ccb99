using System;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Comment
{
    /// <summary>
    /// The review task whose comments are shown: those made from the task's creation on and, once
    /// the task is completed or closed, up to its last change.
    /// </summary>
    public class TaskFilter
    {
        public long TaskId { get; set; }
        public string Status { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
    }
}
