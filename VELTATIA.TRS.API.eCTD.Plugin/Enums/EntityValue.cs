using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Audit trail subject types (leaves appended to a life cycle); the values are those of <see cref="SubjectType"/>.
    /// </summary>
    public static class EntityValue
    {
        public const int Leaf = (int)SubjectType.INT_LEAFNODE;
    }
}
