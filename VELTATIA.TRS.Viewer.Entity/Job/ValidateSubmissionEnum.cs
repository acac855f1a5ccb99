/*
 * Outcomes of checking a submission. No member has an explicit value, so each is numbered by its
 * position, from SUCCESS (0) to Updated (22), and adding or moving a member renumbers every member
 * after it. SUCCESS and Success (19) are different values.
 */
namespace VELTATIA.TRS.Viewer.Entity.Job
{
     public enum ValidateSubmissionEnum
    {
        SUCCESS,
        MISSING_INDEX_FILE,
        MISSING_M1,
        MISSING_REGIONAL,
        INVALID_XML_FORMAT,
        NOT_SUPPORTED_DTD,
        INVALID_SEQUENCE_NUMBER,
        UNKNOW_ERROR,
        CONTAINS_SPECIAL_CHARS,
        INVALID_LICENSE,
        DossierNameContainsSpecialChars,
        DossierNeedsToBeReCached,
        GetFileContentError,
        IsNotEctd,
        MissingRegionInformation,
        NotCTDContainer,
        NotMatchSequenceNumberBackbone,
        Rejected,
        StopNotSupportInvalidDtdVersion,
        Success,
        Unknown,
        Valid,
        Updated
    }
}
