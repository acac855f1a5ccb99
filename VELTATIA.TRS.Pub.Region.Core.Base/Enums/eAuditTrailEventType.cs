using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Enums
{
    /// <summary>
    /// The audit trail subject a publishing change is recorded under.
    /// </summary>
    public enum eAuditTrailEventType
    {
        Publication = SubjectType.INT_PUBLICATION
    }
}
