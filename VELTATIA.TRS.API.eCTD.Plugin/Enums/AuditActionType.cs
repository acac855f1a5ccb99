using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Audit trail subject types (import jobs queued); the values are those of <see cref="SubjectType"/>.
    /// </summary>
    public static class AuditActionType
    {
        public const int Create = (int)SubjectType.INT_JOBQUEUE;
    }
}
