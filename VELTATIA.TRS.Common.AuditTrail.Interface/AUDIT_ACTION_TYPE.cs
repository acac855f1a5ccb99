using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.Common.AuditTrail.Interface
{
    /// <summary>
    /// Subject class of an audit entry written for an action; the entry is kept under the subject's
    /// history, so the numbers are those of <see cref="SubjectType"/>.
    /// </summary>
    public enum AUDIT_ACTION_TYPE
    {
        /// <summary>Submission metadata was changed; recorded in the submission's history.</summary>
        AUDIT_ACTION_CLASS_MODIFYMETA = SubjectType.INT_SUBMISSION
    }
}
