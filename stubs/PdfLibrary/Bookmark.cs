// Part of the PDF library stand-in (see Library.cs).
using System;
using PdfSharp.Pdf;
using VELTATIA.TRS.Common.PDF.Interface;

namespace VELTATIA.TRS.Common.PDF.Library
{
    /// <summary>
    /// An outline item, or the outline root (Document.Bookmark: no title, indent 0, no parent).
    /// Items are linked in the file's own way (/First, /Last, /Next, /Prev, /Parent); the open
    /// counts are set when the document is saved.
    /// </summary>
    public class Bookmark : IBookmark
    {
        private readonly Document _document;
        private PdfDictionary _item;

        public Bookmark(Document document, PdfDictionary item)
        {
            _document = document;
            _item = item;
        }

        internal PdfDictionary Item => _item;

        private bool IsRoot => _item == null || _item == _document.OutlineRoot(false);

        public string Text
        {
            get => _item?.Elements.GetString("/Title") ?? string.Empty;
            set { if (!IsRoot) _item.Elements["/Title"] = new PdfString(value ?? string.Empty, PdfStringEncoding.Unicode); }
        }

        public string Title => Text;

        /// <summary> The title colour as a COLORREF (0x00BBGGRR); black when the item has none. </summary>
        public int Color
        {
            get
            {
                PdfArray rgb = _item?.Elements.GetArray("/C");
                if (rgb == null || rgb.Elements.Count < 3) return 0;
                int Channel(int index) => (int)Math.Round(Math.Max(0, Math.Min(1, CosObject.ToDouble(rgb.Elements[index]))) * 255);
                return Channel(0) | (Channel(1) << 8) | (Channel(2) << 16);
            }
            set
            {
                if (IsRoot) return;
                _item.Elements["/C"] = new PdfArray(_document.Pdf, new PdfReal((value & 0xFF) / 255.0),
                    new PdfReal(((value >> 8) & 0xFF) / 255.0), new PdfReal(((value >> 16) & 0xFF) / 255.0));
            }
        }

        /// <summary> The style flags: 1 italic, 2 bold. </summary>
        public int Flags
        {
            get => _item != null && _item.Elements.ContainsKey("/F") ? _item.Elements.GetInteger("/F") : 0;
            set { if (!IsRoot) _item.Elements.SetInteger("/F", value); }
        }

        /// <summary> The level in the outline: the root is 0, a top-level item 1. </summary>
        public int Indent
        {
            get
            {
                int indent = 0;
                for (PdfDictionary item = _item; item != null && !IsOutlineRoot(item) && indent < 64; item = item.Elements.GetDictionary("/Parent")) indent++;
                return indent;
            }
        }

        public bool IsOpen
        {
            get => _item != null && _document.IsOpen(_item);
            set { if (_item != null) _document.SetOpen(_item, value); }
        }

        public bool HasChildren => _item?.Elements.GetDictionary("/First") != null;

        public IBookmark FirstChild => Wrap(_item?.Elements.GetDictionary("/First"));

        public IBookmark Next => IsRoot ? null : Wrap(_item.Elements.GetDictionary("/Next"));

        public IBookmark Parent => IsRoot ? null : new Bookmark(_document, _item.Elements.GetDictionary("/Parent"));

        public IAction Action
        {
            get => IsRoot ? null : PdfAction.Of(_document, _item);
            set
            {
                if (IsRoot) return;
                if (value is PdfAction action) action.ApplyTo(_item);
                else
                {
                    _item.Elements.Remove("/A");
                    _item.Elements.Remove("/Dest");
                }
            }
        }

        /// <summary> Adds an item after the last child of this one. </summary>
        public IBookmark AddNewChild(string title)
        {
            if (_item == null) _item = _document.OutlineRoot(true);
            var child = new PdfDictionary(_document.Pdf);
            _document.Pdf.Internals.AddObject(child);
            child.Elements["/Title"] = new PdfString(title ?? string.Empty, PdfStringEncoding.Unicode);
            child.Elements.SetReference("/Parent", _item);
            PdfDictionary last = _item.Elements.GetDictionary("/Last");
            if (last != null)
            {
                last.Elements.SetReference("/Next", child);
                child.Elements.SetReference("/Prev", last);
            }
            else
            {
                _item.Elements.SetReference("/First", child);
            }
            _item.Elements.SetReference("/Last", child);
            return new Bookmark(_document, child);
        }

        private bool IsOutlineRoot(PdfDictionary item)
        {
            return item == _document.OutlineRoot(false) || item.Elements.GetDictionary("/Parent") == null;
        }

        private IBookmark Wrap(PdfDictionary item)
        {
            return item == null ? null : new Bookmark(_document, item);
        }
    }
}
