namespace VELTATIA.TRS.Common.PDF.Interface
{
    /// <summary>
    /// Action of a PDF link or bookmark.
    /// </summary>
    public interface IAction
    {
        string SubType { get; }
        string Destination { get; }
        string FileSpec { get; }
        string Location { get; }
        bool HasNamedDest { get; }
        int OpenInWindow { get; }
        /// <summary> False when the action is broken (no destination it can reach). </summary>
        bool IsValid { get; }
        Rect ViewDestinationRectangle { get; }
        /// <summary>
        /// The PDF fit name of the destination view (XYZ, Fit, FitH, FitV, FitR, FitB, FitBH).
        /// </summary>
        string Magnification { get; }
        /// <summary>
        /// Zoom of an XYZ destination; Int32.MinValue when the view keeps the current zoom.
        /// </summary>
        int Zoom { get; }
        ICosObject GetCosObj();
    }
}
