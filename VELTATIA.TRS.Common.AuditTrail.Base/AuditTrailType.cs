using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.Common.AuditTrail.Base
{
    /// <summary>
    /// Subject of an administration audit entry: a user (exported passwords) or the system settings
    /// (comment types and statuses). Numbered as <see cref="SubjectType"/>.
    /// </summary>
    public enum AuditTrailType
    {
        User = SubjectType.INT_USER,
        System = SubjectType.ConfigureSetting
    }
}
