// Part of the PDF library stand-in (see Library.cs).
using System;
using System.Globalization;
using PdfSharp.Pdf;
using VELTATIA.TRS.Common.PDF.Interface;

namespace VELTATIA.TRS.Common.PDF.Library
{
    /// <summary>
    /// An annotation of a page. Its hash values live in a dictionary of its own (/TRSHash), so
    /// they go with the annotation when its page is copied into another document.
    /// </summary>
    public class Annotation : IAnnotation2
    {
        private const string HashKey = "/TRSHash";
        private static readonly string[] BorderStyles = { "/S", "/D", "/B", "/I", "/U" };

        private readonly Document _document;

        public Annotation(Document document, PdfDictionary item, int pageIndex, int annotationIndex)
        {
            _document = document;
            Item = item;
            PageIndex = pageIndex;
            AnnotationIndex = annotationIndex;
        }

        internal PdfDictionary Item { get; }

        public string SubType => Name("/Subtype");

        public string FieldType => Name("/FT");

        public string Text => Item.Elements.GetString("/Contents") ?? string.Empty;

        public int AnnotationIndex { get; }

        public int PageIndex { get; }

        /// <summary> The border style: 0 solid, 1 dashed, 2 beveled, 3 inset, 4 underline. </summary>
        public int LineStyle
        {
            get => Math.Max(0, Array.IndexOf(BorderStyles, Item.Elements.GetDictionary("/BS")?.Elements.GetName("/S")));
            set => BorderStyle.Elements.SetName("/S", BorderStyles[Math.Max(0, Math.Min(BorderStyles.Length - 1, value))]);
        }

        /// <summary> The border width in fixed units; a link with no border entry has width 1 point. </summary>
        public int LineThickness
        {
            get
            {
                PdfDictionary style = Item.Elements.GetDictionary("/BS");
                if (style != null && style.Elements.ContainsKey("/W")) return (int)Math.Round(style.Elements.GetReal("/W") * 10000);
                PdfArray border = Item.Elements.GetArray("/Border");
                if (border != null && border.Elements.Count >= 3) return (int)Math.Round(CosObject.ToDouble(border.Elements[2]) * 10000);
                return 10000;
            }
        }

        public int LineColor
        {
            get
            {
                PdfArray rgb = Item.Elements.GetArray("/C");
                if (rgb == null || rgb.Elements.Count < 3) return 0;
                int Channel(int index) => (int)Math.Round(Math.Max(0, Math.Min(1, CosObject.ToDouble(rgb.Elements[index]))) * 255);
                return Channel(0) | (Channel(1) << 8) | (Channel(2) << 16);
            }
        }

        /// <summary> The link highlight mode: 0 none, 1 invert (the default), 2 outline, 3 push. </summary>
        public int HighlightStyle
        {
            get
            {
                switch (Item.Elements.GetName("/H"))
                {
                    case "/N": return 0;
                    case "/O": return 2;
                    case "/P": return 3;
                    default: return 1;
                }
            }
        }

        public IAction Action
        {
            get => PdfAction.Of(_document, Item);
            set
            {
                if (value is PdfAction action) action.ApplyTo(Item);
                else
                {
                    Item.Elements.Remove("/A");
                    Item.Elements.Remove("/Dest");
                }
            }
        }

        /// <summary> The rectangle in fixed units, with left below right and bottom below top. </summary>
        public void GetRect(out int left, out int bottom, out int right, out int top)
        {
            PdfRectangle rect = Item.Elements.GetRectangle("/Rect");
            left = Fixed(Math.Min(rect.X1, rect.X2));
            right = Fixed(Math.Max(rect.X1, rect.X2));
            bottom = Fixed(Math.Min(rect.Y1, rect.Y2));
            top = Fixed(Math.Max(rect.Y1, rect.Y2));
        }

        public string GetHashValue(string key)
        {
            return Item.Elements.GetDictionary(HashKey)?.Elements.GetString("/" + key);
        }

        public void PutHashValue(string key, string value)
        {
            PdfDictionary hash = Item.Elements.GetDictionary(HashKey);
            if (hash == null)
            {
                hash = new PdfDictionary(_document.Pdf);
                Item.Elements[HashKey] = hash;
            }
            hash.Elements["/" + key] = new PdfString(value ?? string.Empty, PdfStringEncoding.Unicode);
        }

        public bool HashKeyExist(string key)
        {
            return Item.Elements.GetDictionary(HashKey)?.Elements.ContainsKey("/" + key) == true;
        }

        public void RemoveHashKey(string key)
        {
            Item.Elements.GetDictionary(HashKey)?.Elements.Remove("/" + key);
        }

        private PdfDictionary BorderStyle
        {
            get
            {
                PdfDictionary style = Item.Elements.GetDictionary("/BS");
                if (style == null)
                {
                    style = new PdfDictionary(_document.Pdf);
                    Item.Elements["/BS"] = style;
                }
                return style;
            }
        }

        /// <summary> The font resource named by the field's default appearance (/DA), as "Helv" in "/Helv 12 Tf 0 g". </summary>
        public string FontFamily
        {
            get
            {
                string[] tokens = Appearance();
                int tf = Array.IndexOf(tokens, "Tf");
                return tf >= 2 ? tokens[tf - 2].TrimStart('/') : string.Empty;
            }
        }

        public int FontSize
        {
            get
            {
                string[] tokens = Appearance();
                int tf = Array.IndexOf(tokens, "Tf");
                return tf >= 1 && double.TryParse(tokens[tf - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out double size) ? Fixed(size) : 0;
            }
        }

        /// <summary> Field flag bit 13 (Multiline) of the field or its parent. </summary>
        public bool IsMultiline => Inherited("/Ff") is PdfInteger flags && (flags.Value & (1 << 12)) != 0;

        public int Alignment => Inherited("/Q") is PdfInteger quadding ? quadding.Value : 0;

        /// <summary> The fill colour of the default appearance ("g" grey or "rg"), as red | green &lt;&lt; 8 | blue &lt;&lt; 16. </summary>
        public int TextColor
        {
            get
            {
                string[] tokens = Appearance();
                double Value(int index) => double.TryParse(tokens[index], NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? Math.Max(0, Math.Min(1, v)) : 0;
                int Channel(double v) => (int)Math.Round(v * 255);
                int rg = Array.LastIndexOf(tokens, "rg"), g = Array.LastIndexOf(tokens, "g");
                if (rg >= 3) return Channel(Value(rg - 3)) | (Channel(Value(rg - 2)) << 8) | (Channel(Value(rg - 1)) << 16);
                if (g >= 1) return Channel(Value(g - 1)) * 0x010101;
                return 0;
            }
        }

        private string[] Appearance()
        {
            return ((Inherited("/DA") as PdfString)?.Value ?? string.Empty).Split(new[] { ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary> An entry of the widget, or of its field when the widget has a parent. </summary>
        private PdfItem Inherited(string key)
        {
            for (PdfDictionary field = Item; field != null; field = field.Elements.GetDictionary("/Parent"))
            {
                PdfItem item = field.Elements[key];
                if (item is PdfSharp.Pdf.Advanced.PdfReference reference) item = reference.Value;
                if (item != null) return item;
            }
            return null;
        }

        private string Name(string key)
        {
            string name = Item.Elements.GetName(key);
            return string.IsNullOrEmpty(name) ? string.Empty : name.TrimStart('/');
        }

        internal static int Fixed(double points)
        {
            return (int)Math.Round(points * 10000);
        }
    }
}
