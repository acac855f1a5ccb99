namespace VELTATIA.TRS.eCTD.Core.Interface.Pdf
{
    /// <summary>
    /// The sub-types of a PDF action that the link and bookmark checks tell apart; any other
    /// sub-type is Unknown.
    /// </summary>
    public enum Values
    {
        Unknown,
        GoTo,
        GoToR,
        GoToE,
        Launch
    }
}
