using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.Common.AuditTrail.Base
{
    /// <summary>
    /// Audit trail subject types of actions on settings objects (notification messages created);
    /// the values are those of <see cref="SubjectType"/>.
    /// </summary>
    public static class KnownActions
    {
        public const int Create = (int)SubjectType.ConfigureSetting;
    }
}
