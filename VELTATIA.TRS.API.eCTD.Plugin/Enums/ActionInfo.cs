using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Audit trail subject types (ELNEREN changes on a leaf); the values are those of <see cref="SubjectType"/>.
    /// </summary>
    public static class ActionInfo
    {
        public const int Modified = (int)SubjectType.INT_LEAFNODE;
    }
}
