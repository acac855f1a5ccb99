using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Audit trail subject types (leaves detached from a placeholder); the values are those of <see cref="SubjectType"/>.
    /// </summary>
    public static class AuditProcessType
    {
        public const int Leaf = (int)SubjectType.INT_LEAFNODE;
    }
}
