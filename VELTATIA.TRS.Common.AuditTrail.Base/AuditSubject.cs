using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.Common.AuditTrail.Base
{
    /// <summary>
    /// Subject of an attribute formatting audit entry. Numbered as <see cref="SubjectType"/>: the entries are kept in the history of the user
    /// (or group) whose key is their subject.
    /// </summary>
    public enum AuditSubject
    {
        EmailTitle = SubjectType.INT_USER
    }
}
