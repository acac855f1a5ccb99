namespace VELTATIA.TRS.Common.PDF.Interface.Enums
{
    /// <summary>
    /// Window a link opens its target in; the numbers are the window values of AfcConst, where
    /// NotDefined leaves it to the user's preference.
    /// </summary>
    public enum EDLinkOpenWindowType
    {
        NotDefined = 0,
        NewWindow = 1,
        SameWindow = 2
    }
}
