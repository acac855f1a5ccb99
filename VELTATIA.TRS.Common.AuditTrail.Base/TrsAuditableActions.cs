using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.Common.AuditTrail.Base
{
    /// <summary>
    /// Audit trail subject types of system actions (attribute mappings); the values are those of
    /// <see cref="SubjectType"/>.
    /// </summary>
    public static class TrsAuditableActions
    {
        public const int SystemAttributeMapping = (int)SubjectType.ConfigureSetting;
    }
}
