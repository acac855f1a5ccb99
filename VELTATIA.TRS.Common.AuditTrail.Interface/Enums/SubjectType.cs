namespace VELTATIA.TRS.Common.AuditTrail.Interface.Enums
{
    /// <summary>
    /// What an audit entry is about. IHistory.SubjectType holds the int value; the named members
    /// are aliases of the INT_ members. The history readers tag their rows with these numbers (a
    /// user's history is 7); the users and groups share that history (SecurityTag).
    /// </summary>
    public enum SubjectType
    {
        INT_APPLICATION = 1,
        INT_SUBMISSION = 2,
        INT_FOLDER = 3,
        INT_LEAFNODE = 4,
        INT_COMMENT = 5,
        INT_JOBQUEUE = 6,
        INT_MISSINGDATA = 11,
        INT_PUBLICATION = 8,
        INT_TEMPLATE = 9,
        INT_TREENODE = 10,
        INT_USER = 7,
        INT_BUSINESSUSER = 12,
        INT_REMOTE_FILE = 13,
        ConfigureSetting = 14,
        SecurityTag = INT_USER,

        Application = INT_APPLICATION,
        Submission = INT_SUBMISSION,
        FolderNode = INT_FOLDER,
        LeafNode = INT_LEAFNODE,
        Comment = INT_COMMENT
    }
}
