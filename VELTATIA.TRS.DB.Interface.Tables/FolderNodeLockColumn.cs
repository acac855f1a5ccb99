/*
 * Column names for folder-node lock rows; FolderNodekey has a lowercase k, unlike the
 * FolderNodeKey string used in other classes.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class FolderNodeLockColumn
    {
        public const string FolderNodeLockKey = "FolderNodeLockKey";
        public const string FolderNodekey = "FolderNodekey";
        public const string SubmissionKey = "SubmissionKey";
        public const string LockBy = "LockBy";
        public const string LockDate = "LockDate";
    }
}
