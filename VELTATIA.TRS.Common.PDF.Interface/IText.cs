namespace VELTATIA.TRS.Common.PDF.Interface
{
    /// <summary>
    /// Text run read from or stamped on a PDF page.
    /// </summary>
    public interface IText
    {
        string Text { get; set; }
        int X { get; }
        int Y { get; }
        int Width { get; }
        int Height { get; }
        int Angle { get; set; }
        int Alignment { get; set; }
        string FontFamily { get; set; }
        int FontSize { get; set; }
        int LineSpacing { get; set; }
        int StrokeColor { get; set; }
        int GetWidthOfText(string text);
        void CacheFontFamily(string fontFamily);
        void ReleaseFontFamily();
    }
}
