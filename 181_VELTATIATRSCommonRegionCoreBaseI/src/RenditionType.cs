namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    /// <summary>
    /// Which rendition a new submission takes from the DMS: the PDF only, or the original when there is no PDF.
    /// </summary>
    public enum RenditionType
    {
        PDF,
        OriginalOrPDF
    }
}
