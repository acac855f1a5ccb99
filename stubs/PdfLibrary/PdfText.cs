// Part of the PDF library stand-in (see Library.cs).
using System;
using PdfSharp.Drawing;
using VELTATIA.TRS.Common.PDF.Interface;

namespace VELTATIA.TRS.Common.PDF.Library
{
    /// <summary>
    /// A text run to stamp (family, size, colour, angle, alignment) or one read from a page (its
    /// place in X, Y, Width and Height). Sizes and places are fixed units.
    /// </summary>
    public class PdfText : IText
    {
        public PdfText()
        {
        }

        public PdfText(string text, int x, int y, int width, int height, int strokeColor)
        {
            this.Text = text;
            X = x;
            Y = y;
            Width = width;
            Height = height;
            StrokeColor = strokeColor;
        }

        public string Text { get; set; } = string.Empty;

        public int X { get; }

        public int Y { get; }

        public int Width { get; }

        public int Height { get; }

        /// <summary> Degrees, counter-clockwise. </summary>
        public int Angle { get; set; }

        /// <summary> 0 left, 1 centre, 2 right. </summary>
        public int Alignment { get; set; }

        public string FontFamily { get; set; } = "Arial";

        public int FontSize { get; set; } = 120000;

        /// <summary> The distance between baselines; 0 uses the font's line height. </summary>
        public int LineSpacing { get; set; }

        public int StrokeColor { get; set; }

        /// <summary> The font the run is drawn and measured with. </summary>
        internal XFont Font
        {
            get
            {
                Library.EnsureFonts();
                return new XFont(string.IsNullOrEmpty(FontFamily) ? "Arial" : FontFamily, Math.Max(1, FontSize) / 10000.0,
                    XFontStyleEx.Regular, new XPdfFontOptions(Library.FullFontEmbedding ? PdfSharp.Pdf.PdfFontEmbedding.EmbedCompleteFontFile : PdfSharp.Pdf.PdfFontEmbedding.TryComputeSubset));
            }
        }

        /// <summary> The width of the text in this run's font, in fixed units. </summary>
        public int GetWidthOfText(string text)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            using (XGraphics graphics = XGraphics.CreateMeasureContext(new XSize(1000, 1000), XGraphicsUnit.Point, XPageDirection.Downwards))
            {
                return (int)Math.Round(graphics.MeasureString(text, Font).Width * 10000);
            }
        }

        public void CacheFontFamily(string fontFamily)
        {
            FontFamily = fontFamily;
        }

        public void ReleaseFontFamily()
        {
        }

        internal XColor Color => XColor.FromArgb(StrokeColor & 0xFF, (StrokeColor >> 8) & 0xFF, (StrokeColor >> 16) & 0xFF);
    }
}
