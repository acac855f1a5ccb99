/*
 * A file attached to a task or an assignment, with the raw bytes in FileContent beside the name,
 * extension and optional size. TaskId and AssignmentId are both nullable, so either link may be
 * absent.
 */
using System;

namespace VELTATIA.TRS.Viewer.Ectd.Entity.TaskManagement
{
    public class TaskAttachmentModel
    {
        public long AttachmentId { get; set; }

        public long? TaskId { get; set; }

        public long? AssignmentId { get; set; }

        public string AssignModule { get; set; }

        public string AssignmentClientKey { get; set; }

        public string FileName { get; set; }

        public byte[] FileContent { get; set; }

        public string FileExtension { get; set; }

        public long? FileSize { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreatedDate { get; set; }
    }
}
