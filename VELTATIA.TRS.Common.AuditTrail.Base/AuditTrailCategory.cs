using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.Common.AuditTrail.Base
{
    /// <summary>
    /// Category of a DMS management audit entry (volume aliases, hidden volumes, the local file
    /// system). Numbered as <see cref="SubjectType"/>: the entries are settings changes.
    /// </summary>
    public enum AuditTrailCategory
    {
        SETTING = SubjectType.ConfigureSetting
    }
}
