namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Enums
{
    /// <summary>
    /// How an application is opened in the explorer. Callers compare the numbers too: 1 skips the
    /// connecting reports, 2 takes the optimized (selected submission) path.
    /// </summary>
    public enum OpenApplicationOption
    {
        Full = 0,
        ShowOpenSingleApplication = 1,
        OpenSelectedSubmission = 2,
        FromOpenButton = 3,
        GrantEditAccess = 4,
        Whole = 5
    }
}
