using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Audit trail subject types (ELNEREN study leaves); the values are those of <see cref="SubjectType"/>.
    /// </summary>
    public static class AuditTrailLocation
    {
        public const int Leaf = (int)SubjectType.INT_LEAFNODE;
    }
}
