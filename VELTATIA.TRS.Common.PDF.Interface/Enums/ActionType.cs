namespace VELTATIA.TRS.Common.PDF.Interface.Enums
{
    /// <summary>
    /// Kind of a PDF action; View and Web are the publisher's names for an in-document view and a web link.
    /// </summary>
    public enum ActionType
    {
        None,
        GoTo,
        GoToR,
        Launch,
        URI,
        Named,
        View,
        Web
    }
}
