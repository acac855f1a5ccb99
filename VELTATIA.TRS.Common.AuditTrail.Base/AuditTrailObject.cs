using VELTATIA.TRS.Common.AuditTrail.Interface.Enums;

namespace VELTATIA.TRS.Common.AuditTrail.Base
{
    /// <summary>
    /// The object an audit entry is written for; numbered as <see cref="SubjectType"/>. Submission
    /// metadata is kept in the history of its submission.
    /// </summary>
    public enum AuditTrailObject
    {
        Submission = SubjectType.INT_SUBMISSION,
        SubmissionMetadata = SubjectType.INT_SUBMISSION
    }
}
