using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Audit trail subject types (changes to a leaf); the values are those of <see cref="SubjectType"/>.
    /// </summary>
    public static class AuditAction
    {
        public const int Modified = (int)SubjectType.INT_LEAFNODE;
        public const int Update = (int)SubjectType.INT_LEAFNODE;
    }
}
