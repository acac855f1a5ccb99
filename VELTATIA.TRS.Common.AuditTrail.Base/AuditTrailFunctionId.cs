using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.Common.AuditTrail.Base
{
    /// <summary>
    /// Function area of a security audit entry (user mappings, DMS credentials). Numbered as <see cref="SubjectType"/>: the entries are kept in the history of the user
    /// (or group) whose key is their subject.
    /// </summary>
    public enum AuditTrailFunctionId
    {
        Security = SubjectType.INT_USER
    }
}
