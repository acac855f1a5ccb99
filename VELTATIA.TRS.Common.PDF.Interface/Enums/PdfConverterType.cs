namespace VELTATIA.TRS.Common.PDF.Interface.Enums
{
    /// <summary>
    /// Converter that renders a source document to PDF; Unknown when none is set.
    /// </summary>
    public enum PdfConverterType
    {
        Unknown
    }
}
