using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Audit trail subject types (changes to a leaf record); the values are those of <see cref="SubjectType"/>.
    /// </summary>
    public static class TrsLeafDB
    {
        public const int Modify = (int)SubjectType.INT_LEAFNODE;
    }
}
