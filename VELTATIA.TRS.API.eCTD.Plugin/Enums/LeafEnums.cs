using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Audit trail subject types (title changes of a leaf); the values are those of <see cref="SubjectType"/>.
    /// </summary>
    public static class LeafEnums
    {
        public const int Modify = (int)SubjectType.INT_LEAFNODE;
    }
}
