namespace VELTATIA.TRS.Common.PDF.Interface
{
    /// <summary>
    /// Annotation that also gives its line colour (a COLORREF) and highlight style.
    /// </summary>
    public interface IAnnotation2 : IAnnotation
    {
        int LineColor { get; }
        int HighlightStyle { get; }
    }
}
