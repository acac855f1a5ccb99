
/*
 * Lists four kinds of submission-mode mismatch with a related sequence. There are no explicit
 * values, so they number 0 to 3 in declaration order, and reordering them changes those numbers.
 */
namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    public enum SubmissionModeInconsistents
    {
        RelatedSequenceNotRequiredSubmissionMode,
        RelatedSequenceHasAvailableSubmissionMode,
        RelatedSequenceHasUnavailableSubmissionMode,
        RelatedSequenceSubmissionModeNotMatch
    }
}
