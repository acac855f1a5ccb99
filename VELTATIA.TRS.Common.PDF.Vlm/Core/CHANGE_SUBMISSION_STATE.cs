namespace VELTATIA.TRS.Common.PDF.Vlm.Core
{
    /// <summary>
    /// Whether updating a link tied it to a submission.
    /// </summary>
    public enum CHANGE_SUBMISSION_STATE
    {
        NOTHING_HAPPEND = 0,
        TO_SUBMISSION_TYPE = 1
    }
}
