using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Logic.Enums
{
    /// <summary>
    /// Class of a system audit entry; numbered as <see cref="SubjectType"/>. Log-on events are kept
    /// in the user's history.
    /// </summary>
    public enum AuditTrailClass
    {
        System = SubjectType.INT_USER
    }
}
