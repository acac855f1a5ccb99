/*
 * Snapshot of a deleted comment: its id, subject, assignee, type and status, the object and
 * application names, the sequence, the parent key, the leaf node key and the section path.
 */
using System;

namespace VELTATIA.TRS.API.Core.Models
{
    public class DeletedComment
    {
        public long CommentId { get; set; }

        public string Subject { get; set; }

        public string AssignedTo { get; set; }

        public string Type { get; set; }

        public string Status { get; set; }

        public string ObjectName { get; set; }

        public string ApplicationName { get; set; }

        public string Sequence { get; set; }

        public long ParentKey { get; set; }

        public string leafNodeKey { get; set; }

        public string SectionPath { get; set; }
    }
}
