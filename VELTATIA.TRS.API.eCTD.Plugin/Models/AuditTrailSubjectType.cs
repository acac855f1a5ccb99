/*
 * Lists the kinds of audit trail subjects, numbered explicitly from 1 to 7.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public enum AuditTrailSubjectType
    {
        Application = 1,
        Submission = 2,
        FolderNode = 3,
        LeafNode = 4,
        Comment = 5,
        User = 6,
        Group = 7
    }
}
