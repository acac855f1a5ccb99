using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.Common.AuditTrail.Base
{
    /// <summary>
    /// Audit entries of the link manager (VLM). Numbered as <see cref="SubjectType"/>: the entries are kept in the history of the user
    /// (or group) whose key is their subject.
    /// </summary>
    public enum AuditTrailIdentifier
    {
        VLM = SubjectType.INT_USER
    }
}
