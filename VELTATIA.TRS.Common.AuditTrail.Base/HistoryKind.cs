using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.Common.AuditTrail.Base
{
    /// <summary>
    /// Kind of an audit entry written by the audit logger. Numbered as <see cref="SubjectType"/>: the entries are kept in the history of the user
    /// (or group) whose key is their subject.
    /// </summary>
    public enum HistoryKind
    {
        Edit = SubjectType.INT_USER
    }
}
