using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Audit trail subject types (renames of a leaf href); the values are those of <see cref="SubjectType"/>.
    /// </summary>
    public static class OperTypeEnum
    {
        public const int Update = (int)SubjectType.INT_LEAFNODE;
    }
}
