using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.Pub.Region.Core.Base
{
    /// <summary>
    /// The audit trail subject type a publishing change is recorded under. A volume's changes are
    /// recorded against its publication (the history rows hold the publication key), so they go to
    /// the publication's history.
    /// </summary>
    public static class AuditTrailRowType
    {
        public const int Volume = (int)SubjectType.INT_PUBLICATION;
    }
}
