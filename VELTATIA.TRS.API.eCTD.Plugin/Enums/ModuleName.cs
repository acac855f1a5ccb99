using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Audit trail subject types (the module an entry of the submission or leaf screens is written for); the values are those of <see cref="SubjectType"/>.
    /// </summary>
    public static class ModuleName
    {
        public const int LEAF_MODULE = (int)SubjectType.INT_LEAFNODE;
        public const int SUBMISSION_MODULE = (int)SubjectType.INT_SUBMISSION;
    }
}
