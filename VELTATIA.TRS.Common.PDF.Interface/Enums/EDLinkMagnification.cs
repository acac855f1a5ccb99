namespace VELTATIA.TRS.Common.PDF.Interface.Enums
{
    /// <summary>
    /// Magnification of a link destination; the numbers are the fit values of AfcConst, Fit being
    /// the whole page.
    /// </summary>
    public enum EDLinkMagnification
    {
        Fit = 1
    }
}
