using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Audit trail subject types (jobs queued); the values are those of <see cref="SubjectType"/>.
    /// </summary>
    public static class JobEnums
    {
        public const int Add = (int)SubjectType.INT_JOBQUEUE;
    }
}
