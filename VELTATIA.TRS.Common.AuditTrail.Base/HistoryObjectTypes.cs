using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.Common.AuditTrail.Base
{
    /// <summary>
    /// Group membership audit entries. Numbered as <see cref="SubjectType"/>: the entries are kept in the history of the user
    /// (or group) whose key is their subject.
    /// </summary>
    public enum HistoryObjectTypes
    {
        AUTH_GROUP = SubjectType.INT_USER
    }
}
