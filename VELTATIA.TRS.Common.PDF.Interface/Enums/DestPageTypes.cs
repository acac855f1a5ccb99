namespace VELTATIA.TRS.Common.PDF.Interface.Enums
{
    /// <summary>
    /// How a destination is given: by page number, by named destination or by bookmark title.
    /// </summary>
    public enum DestPageTypes
    {
        Page,
        Named,
        BookmardTitle
    }
}
