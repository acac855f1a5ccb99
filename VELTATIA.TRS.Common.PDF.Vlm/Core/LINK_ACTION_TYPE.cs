namespace VELTATIA.TRS.Common.PDF.Vlm.Core
{
    /// <summary>
    /// Link actions that open another document: one of the submission (a remote go-to) or a study
    /// file (an opened file). The numbers are those action types.
    /// </summary>
    public enum LINK_ACTION_TYPE
    {
        LINK_OPEN_SUBMISSION = 1,
        LINK_OPEN_STUDY = 2
    }
}
