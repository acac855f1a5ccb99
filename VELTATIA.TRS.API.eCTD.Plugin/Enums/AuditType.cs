using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Audit trail subject types (placeholder leaves imported from an ELNEREN template); the values are those of <see cref="SubjectType"/>.
    /// </summary>
    public static class AuditType
    {
        public const int ImportETPlaceholders = (int)SubjectType.INT_LEAFNODE;
    }
}
