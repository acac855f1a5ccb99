using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.Common.AuditTrail.Interface
{
    /// <summary>
    /// Kind of change, passed as the subject type of a history entry, so each kind is written to
    /// the history of what it changes: a user's own settings to the user history, a node group of
    /// a submission to the submission history.
    /// </summary>
    public enum HistoryActionType
    {
        Modified = SubjectType.INT_USER,
        NodeGroupModified = SubjectType.INT_SUBMISSION
    }
}
