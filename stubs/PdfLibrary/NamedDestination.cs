// Part of the PDF library stand-in (see Library.cs).
using System;
using PdfSharp.Pdf;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.PDF.Logic;

namespace VELTATIA.TRS.Common.PDF.Library
{
    /// <summary>
    /// A named destination of the document (its /Dests name tree or the older /Dests dictionary):
    /// the page (from 0), the fit type as ActionType and the view in fixed units.
    /// </summary>
    public class NamedDestination : INamedDestination2
    {
        private readonly Document _document;
        private readonly PdfItem _value;

        public NamedDestination(Document document, string name, PdfItem value)
        {
            _document = document;
            Name = name;
            _value = value;
        }

        public string Name { get; }

        private ICosObject View
        {
            get
            {
                PdfItem view = CosObject.Resolve(_value);
                if (view is PdfDictionary dictionary) view = CosObject.Resolve(dictionary.Elements["/D"]);
                return new CosObject(_document, view);
            }
        }

        public int Page => View.IsArray() ? View.GetDestPageIndex() : -1;

        public string ActionType => View.IsArray() ? View.GetDestFitViewType() : string.Empty;

        private Rect Rectangle => View.IsArray() ? View.GetDestZoomRect() : new Rect();

        public int ActionLeftCoord => Rectangle.left;

        public int ActionTopCoord => Rectangle.top;

        public int ActionRightCoord => Rectangle.right;

        public int ActionBottomCoord => Rectangle.bottom;

        public int ActionZoom => View.IsArray() ? View.GetDestZoom() : 0;

        public ICosObject GetActionObj()
        {
            return new CosObject(_document, _value);
        }
    }
}
