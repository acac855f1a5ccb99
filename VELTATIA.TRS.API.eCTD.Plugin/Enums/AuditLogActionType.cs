using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Audit trail subject types (the My Review pad (review leaves)); the values are those of <see cref="SubjectType"/>.
    /// </summary>
    public static class AuditLogActionType
    {
        public const int Write = (int)SubjectType.INT_LEAFNODE;
    }
}
