using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Audit trail subject types (a clone of leaves); the values are those of <see cref="SubjectType"/>.
    /// </summary>
    public static class UserAction
    {
        public const int Clone = (int)SubjectType.INT_LEAFNODE;
    }
}
