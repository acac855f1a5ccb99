// Part of the PDF library stand-in (see Library.cs).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using VELTATIA.TRS.Common.PDF.Interface;

namespace VELTATIA.TRS.Common.PDF.Library
{
    /// <summary>
    /// A page of an open document. Boxes and places are fixed units in the page's own
    /// coordinates (origin at the bottom left); Orientation is the page's rotation in degrees.
    /// </summary>
    public class Page : IPage
    {
        private readonly Document _document;

        public Page(Document document, PdfPage page, int index)
        {
            _document = document;
            Pdf = page;
            Index = index;
        }

        internal PdfPage Pdf { get; }

        internal int Index { get; }

        private PdfArray Annots => Pdf.Elements.GetArray("/Annots");

        public int AnnotationCount => Annots?.Elements.Count ?? 0;

        public int Orientation
        {
            get => Pdf.Elements.ContainsKey("/Rotate") ? ((Pdf.Elements.GetInteger("/Rotate") % 360) + 360) % 360 : 0;
            set => Pdf.Elements.SetInteger("/Rotate", ((value % 360) + 360) % 360);
        }

        public IAnnotation GetAnnotation(int index)
        {
            PdfDictionary item = CosObject.Resolve(Annots.Elements[index]) as PdfDictionary;
            return item == null ? null : new Annotation(_document, item, Index, index);
        }

        /// <summary> Adds an annotation with the colour (COLORREF) and border width (fixed) given. </summary>
        public IAnnotation AddAnnotation(string subType, int color, int thickness, int left, int bottom, int right, int top)
        {
            var item = new PdfDictionary(_document.Pdf);
            _document.Pdf.Internals.AddObject(item);
            item.Elements.SetName("/Type", "/Annot");
            item.Elements.SetName("/Subtype", "/" + subType);
            item.Elements.SetRectangle("/Rect", Rectangle(left, top, right, bottom));
            item.Elements["/C"] = new PdfArray(_document.Pdf, new PdfReal((color & 0xFF) / 255.0), new PdfReal(((color >> 8) & 0xFF) / 255.0), new PdfReal(((color >> 16) & 0xFF) / 255.0));
            item.Elements["/Border"] = new PdfArray(_document.Pdf, new PdfInteger(0), new PdfInteger(0), new PdfReal(thickness / 10000.0));
            item.Elements.SetReference("/P", Pdf);
            PdfArray annots = Annots;
            if (annots == null)
            {
                annots = new PdfArray(_document.Pdf);
                Pdf.Elements["/Annots"] = annots;
            }
            annots.Elements.Add(item.Reference);
            return new Annotation(_document, item, Index, annots.Elements.Count - 1);
        }

        public void RemoveAnnotation(int index)
        {
            Annots?.Elements.RemoveAt(index);
        }

        public void GetCropBox(out int left, out int top, out int right, out int bottom)
        {
            PdfRectangle box = CropBox;
            left = Annotation.Fixed(Math.Min(box.X1, box.X2));
            right = Annotation.Fixed(Math.Max(box.X1, box.X2));
            bottom = Annotation.Fixed(Math.Min(box.Y1, box.Y2));
            top = Annotation.Fixed(Math.Max(box.Y1, box.Y2));
        }

        private PdfRectangle CropBox => Pdf.Elements.ContainsKey("/CropBox") ? Pdf.Elements.GetRectangle("/CropBox") : Pdf.Elements.GetRectangle("/MediaBox");

        public void SetCropBox(double left, double top, double right, double bottom)
        {
            Pdf.Elements.SetRectangle("/CropBox", Rectangle(left, top, right, bottom));
        }

        public void SetMediaBox(double left, double top, double right, double bottom)
        {
            Pdf.Elements.SetRectangle("/MediaBox", Rectangle(left, top, right, bottom));
        }

        /// <summary> The text shown inside the rectangle, read from the page's content. </summary>
        public IText GetText(int left, int top, int right, int bottom)
        {
            return new PageText(Pdf).Read(Rectangle(left, top, right, bottom));
        }

        /// <summary> Takes the text shown in the rectangle out of the page content. </summary>
        public void RemoveText(int left, int top, int right, int bottom)
        {
            new PageText(Pdf).Remove(Rectangle(left, top, right, bottom));
        }

        /// <summary> Shows the text in the rectangle in the colour given (COLORREF). </summary>
        public void SetTextColor(int left, int bottom, int right, int top, int color)
        {
            new PageText(Pdf).Recolour(Rectangle(left, top, right, bottom), color);
        }

        public void StampText(int x, int y, int width, int height, IText text)
        {
            StampTextEx(x, y, width, height, text.StrokeColor, text);
        }

        /// <summary>
        /// Draws the text in the box whose bottom left corner is (x, y), line by line from the top,
        /// turned by the text's angle about that corner.
        /// </summary>
        public void StampTextEx(int x, int y, int width, int height, int color, IText text)
        {
            var run = text as PdfText ?? new PdfText { Text = text.Text, FontFamily = text.FontFamily, FontSize = text.FontSize, Alignment = text.Alignment, Angle = text.Angle, LineSpacing = text.LineSpacing };
            run.StrokeColor = color;
            XFont font = run.Font;
            using (XGraphics graphics = XGraphics.FromPdfPage(Pdf, XGraphicsPdfPageOptions.Append, XGraphicsUnit.Point, XPageDirection.Upwards))
            {
                double originX = x / 10000.0, originY = y / 10000.0, boxWidth = width / 10000.0, boxHeight = height / 10000.0;
                graphics.RotateAtTransform(run.Angle, new XPoint(originX, originY));
                double lineHeight = run.LineSpacing > 0 ? run.LineSpacing / 10000.0 : font.GetHeight();
                string[] lines = (run.Text ?? string.Empty).Replace("\r\n", "\n").Split('\n');
                var format = new XStringFormat { LineAlignment = XLineAlignment.BaseLine, Alignment = run.Alignment == 1 ? XStringAlignment.Center : run.Alignment == 2 ? XStringAlignment.Far : XStringAlignment.Near };
                double lineX = run.Alignment == 1 ? originX + boxWidth / 2 : run.Alignment == 2 ? originX + boxWidth : originX;
                double baseline = originY + boxHeight - font.GetHeight() * 0.8;
                foreach (string line in lines)
                {
                    graphics.DrawString(line, font, new XSolidBrush(run.Color), lineX, baseline, format);
                    baseline -= lineHeight;
                }
            }
        }

        /// <summary> Draws the other page (of any open document) over or under this page's content. </summary>
        public void Overlay(IPage page, bool underlay)
        {
            var source = (Page)page;
            using (var stream = new MemoryStream(source._document.Snapshot()))
            using (XPdfForm form = XPdfForm.FromStream(stream))
            {
                form.PageIndex = source.Index;
                using (XGraphics graphics = XGraphics.FromPdfPage(Pdf, underlay ? XGraphicsPdfPageOptions.Prepend : XGraphicsPdfPageOptions.Append))
                {
                    graphics.DrawImage(form, 0, 0);
                }
            }
        }

        public void Scale(double percent)
        {
            double factor = percent / 100.0;
            Transform(factor, 0, 0, factor, 0, 0);
        }

        /// <summary> Moves the content and the annotations by x and y (fixed units). </summary>
        public void Shift(double x, double y)
        {
            Transform(1, 0, 0, 1, x / 10000.0, y / 10000.0);
        }

        /// <summary> Turns the content and the annotations counter-clockwise about the origin. </summary>
        public void Rotate(int degrees)
        {
            double radians = degrees * Math.PI / 180;
            double cos = Math.Round(Math.Cos(radians), 10), sin = Math.Round(Math.Sin(radians), 10);
            Transform(cos, sin, -sin, cos, 0, 0);
        }

        /// <summary> The content is written as it is when the document is saved. </summary>
        public void Renew()
        {
        }

        public void Close()
        {
        }

        /// <summary> Wraps the page content in the matrix (a b c d e f) and moves the annotation rectangles with it. </summary>
        private void Transform(double a, double b, double c, double d, double e, double f)
        {
            string matrix = string.Join(" ", new[] { a, b, c, d, e, f }.Select(v => v.ToString("0.#####", CultureInfo.InvariantCulture)));
            Pdf.Contents.PrependContent().CreateStream(Encoding.ASCII.GetBytes("q " + matrix + " cm\n"));
            Pdf.Contents.AppendContent().CreateStream(Encoding.ASCII.GetBytes("\nQ\n"));
            for (int index = 0; index < AnnotationCount; index++)
            {
                if (!(CosObject.Resolve(Annots.Elements[index]) is PdfDictionary annotation) || !annotation.Elements.ContainsKey("/Rect")) continue;
                PdfRectangle rect = annotation.Elements.GetRectangle("/Rect");
                var points = new[] { new XPoint(rect.X1, rect.Y1), new XPoint(rect.X2, rect.Y2), new XPoint(rect.X1, rect.Y2), new XPoint(rect.X2, rect.Y1) }
                    .Select(p => new XPoint(a * p.X + c * p.Y + e, b * p.X + d * p.Y + f)).ToArray();
                annotation.Elements.SetRectangle("/Rect", new PdfRectangle(new XPoint(points.Min(p => p.X), points.Min(p => p.Y)), new XPoint(points.Max(p => p.X), points.Max(p => p.Y))));
            }
        }

        /// <summary> A PDF rectangle (points) from fixed units, in whichever order top and bottom come. </summary>
        private static PdfRectangle Rectangle(double left, double top, double right, double bottom)
        {
            return new PdfRectangle(new XPoint(Math.Min(left, right) / 10000.0, Math.Min(top, bottom) / 10000.0),
                new XPoint(Math.Max(left, right) / 10000.0, Math.Max(top, bottom) / 10000.0));
        }
    }
}
