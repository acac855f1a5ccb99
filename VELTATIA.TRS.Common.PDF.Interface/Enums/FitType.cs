namespace VELTATIA.TRS.Common.PDF.Interface.Enums
{
    /// <summary>
    /// How a destination fits the page in the window, by the PDF destination names.
    /// </summary>
    public enum FitType
    {
        XYZ,
        Fit,
        FitH,
        FitV,
        FitR,
        FitB,
        FitBH,
        FitBV
    }
}
