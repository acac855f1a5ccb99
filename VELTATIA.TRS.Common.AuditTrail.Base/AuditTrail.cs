using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.Common.AuditTrail.Base
{
    /// <summary>
    /// Audit trail subject kinds named by product area.
    /// </summary>
    public static class AuditTrail
    {
        /// <summary>
        /// Subject of a configuration audit entry (password settings). Numbered as
        /// <see cref="SubjectType"/>, like the general settings' "AuditTrail.Configuration" entries.
        /// </summary>
        public enum TrsType
        {
            Configuration = SubjectType.ConfigureSetting
        }
    }
}
