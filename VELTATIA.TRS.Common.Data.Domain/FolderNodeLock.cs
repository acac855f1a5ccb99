/*
 * Records which numeric key locked a folder node within a submission, and the time the lock was
 * taken.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Domain
{
    public class FolderNodeLock
    {
        public long FolderNodeLockKey { get; set; }
        public long FolderNodekey { get; set; }
        public long SubmissionKey { get; set; }
        public long LockBy { get; set; }
        public DateTime LockDate { get; set; }
    }
}
