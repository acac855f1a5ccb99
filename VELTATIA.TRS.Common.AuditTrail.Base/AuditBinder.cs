using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.Common.AuditTrail.Base
{
    /// <summary>
    /// Binds an administration audit entry to the history it is kept in; numbered as
    /// <see cref="SubjectType"/>. Cluster changes are kept in the acting user's history.
    /// </summary>
    public enum AuditBinder
    {
        Cluster = SubjectType.INT_USER
    }
}
