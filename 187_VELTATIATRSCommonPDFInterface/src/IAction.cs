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
        Rect ViewDestinationRectangle { get; }
        ICosObject GetCosObj();
    }
}
