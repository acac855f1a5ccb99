// Part of the PDF library stand-in (see Library.cs).
using System;
using System.Globalization;
using PdfSharp.Pdf;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.PDF.Logic;

namespace VELTATIA.TRS.Common.PDF.Library
{
    /// <summary>
    /// The action of a bookmark or link: an action dictionary (/A), or a bare destination (/Dest),
    /// which reads as a GoTo. An action with neither is the "none" action, which clears the
    /// owner's action when set.
    /// </summary>
    public class PdfAction : IAction
    {
        private readonly Document _document;

        public PdfAction(Document document, PdfDictionary action, PdfItem destination)
        {
            _document = document;
            Dictionary = action;
            DestinationItem = destination;
        }

        internal PdfDictionary Dictionary { get; }

        /// <summary> The destination of a /Dest entry (not of an action dictionary). </summary>
        internal PdfItem DestinationItem { get; }

        /// <summary> Reads the action of an annotation or outline item, or null when it has none. </summary>
        internal static PdfAction Of(Document document, PdfDictionary owner)
        {
            PdfDictionary action = owner.Elements.GetDictionary("/A");
            PdfItem destination = owner.Elements["/Dest"];
            if (action == null && destination == null) return null;
            return new PdfAction(document, action, action == null ? destination : null);
        }

        /// <summary> Puts this action on an annotation or outline item, in place of the one it had. </summary>
        internal void ApplyTo(PdfDictionary owner)
        {
            owner.Elements.Remove("/A");
            owner.Elements.Remove("/Dest");
            if (Dictionary != null) owner.Elements["/A"] = Dictionary;
            else if (DestinationItem != null) owner.Elements["/Dest"] = DestinationItem;
        }

        public string SubType => Dictionary != null ? Name(Dictionary.Elements["/S"]) : DestinationItem != null ? "GoTo" : string.Empty;

        /// <summary> The destination item (/D of the action or the bare destination), followed. </summary>
        private PdfItem Target
        {
            get
            {
                PdfItem target = CosObject.Resolve(Dictionary != null ? Dictionary.Elements["/D"] : DestinationItem);
                // A dictionary destination (of the /Dests tree) holds the array under /D.
                while (target is PdfDictionary dictionary && !(target is PdfPage)) target = CosObject.Resolve(dictionary.Elements["/D"]);
                return target;
            }
        }

        public bool HasNamedDest
        {
            get
            {
                PdfItem target = Target;
                return target is PdfString || target is PdfName || target is PdfStringObject || target is PdfNameObject;
            }
        }

        /// <summary>
        /// The name of a named destination, or the page index (from 0) of an explicit one; null when
        /// the action has no destination.
        /// </summary>
        public string Destination
        {
            get
            {
                PdfItem target = Target;
                if (target == null) return null;
                if (HasNamedDest) return new CosObject(_document, target).StringValue();
                if (target is PdfArray array && array.Elements.Count > 0)
                {
                    int page = new CosObject(_document, array.Elements[0]).GetPageIndexFromCosObj();
                    return page.ToString(CultureInfo.InvariantCulture);
                }
                return null;
            }
        }

        /// <summary> The file of a GoToR or Launch action, or null. </summary>
        public string FileSpec
        {
            get
            {
                if (Dictionary == null) return null;
                PdfItem file = CosObject.Resolve(Dictionary.Elements["/F"]);
                if (file is PdfDictionary spec) file = CosObject.Resolve(spec.Elements["/UF"] ?? spec.Elements["/F"]);
                return file == null ? null : new CosObject(_document, file).StringValue();
            }
        }

        /// <summary> Where the action leads outside the document: its file, or its URI. </summary>
        public string Location => SubType == "URI" ? Dictionary.Elements.GetString("/URI") : FileSpec;

        public int OpenInWindow
        {
            get
            {
                if (Dictionary == null || !Dictionary.Elements.ContainsKey("/NewWindow")) return 0;
                return Dictionary.Elements.GetBoolean("/NewWindow") ? 1 : 2;
            }
        }

        public bool IsValid
        {
            get
            {
                switch (SubType)
                {
                    case "GoTo":
                        if (HasNamedDest) return _document.ResolveName(Destination) >= 0;
                        return Target is PdfArray && int.TryParse(Destination, out int page) && page >= 0 && page < _document.PageCount;
                    case "GoToR":
                    case "Launch":
                        return !string.IsNullOrEmpty(FileSpec);
                    case "URI":
                        return !string.IsNullOrEmpty(Location);
                    default:
                        return SubType.Length > 0;
                }
            }
        }

        private ICosObject ViewArray
        {
            get
            {
                PdfItem target = Target;
                if (HasNamedDest) target = _document.GetNamedDestinationArray(new CosObject(_document, target).StringValue());
                return target is PdfArray ? new CosObject(_document, target) : null;
            }
        }

        public Rect ViewDestinationRectangle
        {
            get
            {
                ICosObject view = ViewArray;
                return view == null
                    ? new Rect { left = Int32.MinValue, top = Int32.MinValue, right = Int32.MinValue, bottom = Int32.MinValue }
                    : view.GetDestZoomRect(Int32.MinValue);
            }
        }

        public string Magnification
        {
            get
            {
                ICosObject view = ViewArray;
                return view == null ? string.Empty : view.GetDestFitViewType();
            }
        }

        public int Zoom
        {
            get
            {
                ICosObject view = ViewArray;
                int zoom = view == null ? Int32.MinValue : view.GetDestZoom(Int32.MinValue);
                return zoom == 0 ? Int32.MinValue : zoom;
            }
        }

        public ICosObject GetCosObj()
        {
            PdfItem item = (PdfItem)Dictionary ?? DestinationItem;
            return item == null ? null : new CosObject(_document, item);
        }

        private static string Name(PdfItem item)
        {
            string name = CosObject.Resolve(item)?.ToString() ?? string.Empty;
            return name.StartsWith("/", StringComparison.Ordinal) ? name.Substring(1) : name;
        }
    }
}
