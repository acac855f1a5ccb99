// Part of the PDF library stand-in (see Library.cs).
using System;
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
