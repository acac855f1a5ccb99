using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.Common.AuditTrail.Base
{
    /// <summary>
    /// Subject type of an administration audit entry about a security setting, such as the list of
    /// blocked IP addresses. Numbered as <see cref="SubjectType"/>: a settings change.
    /// </summary>
    public enum AuditTrailFeature
    {
        UnblockIpAddress = SubjectType.ConfigureSetting
    }
}
