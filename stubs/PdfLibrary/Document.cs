// Part of the PDF library stand-in (see Library.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using log4net;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.PDF.Interface.Enums;

namespace VELTATIA.TRS.Common.PDF.Library
{
    /// <summary>
    /// A PDF document held in memory (PDFsharp, modify mode). PDFsharp writes a document only
    /// once, so every save reloads the written bytes: objects taken from the document before a
    /// save (pages, bookmarks, annotations) belong to the old copy.
    /// </summary>
    public class Document : IDocument2
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly string[] PageModes = { "/UseNone", null, "/UseThumbs", "/UseOutlines", "/FullScreen", "/UseAttachments", "/UseOC" };
        private const string RdfNamespace = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
        private const string PieceName = "/VELVOVO";

        private string _path;
        private List<Annotation> _annotations;
        private Dictionary<PdfObjectID, int> _pageIndexes;
        private readonly HashSet<PdfObjectID> _openItems = new HashSet<PdfObjectID>();
        private readonly HashSet<PdfObjectID> _closedItems = new HashSet<PdfObjectID>();

        internal PdfDocument Pdf { get; private set; }

        private PdfDocument Opened => Pdf ?? throw new InvalidOperationException("No PDF document is open.");

        private PdfCatalog Catalog => Opened.Internals.Catalog;

        #region Open, save, close
        public void Open(string path, out bool isReadOnly)
        {
            Load(File.ReadAllBytes(path));
            _path = path;
            isReadOnly = (File.GetAttributes(path) & FileAttributes.ReadOnly) != 0;
        }

        public void Open(string path)
        {
            Open(path, out bool _);
        }

        public void Open(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                Load(memory.ToArray());
            }
            _path = null;
        }

        public void CreateNew()
        {
            Reset();
            Pdf = new PdfDocument();
            _path = null;
        }

        public void Close()
        {
            Reset();
            Pdf?.Dispose();
            Pdf = null;
        }

        public void Dispose()
        {
            Close();
        }

        public void Save()
        {
            Save(_path ?? throw new InvalidOperationException("The document was not opened from a file; save it with a path."));
        }

        public void Save(string path)
        {
            Write(path, 0);
        }

        public void SaveAs(string path)
        {
            Write(path, 0);
        }

        public void SaveEx(string path)
        {
            Write(path, 0);
        }

        public void SaveExVersion(string path, int majorVersion, int minorVersion)
        {
            Write(path, majorVersion * 10 + minorVersion);
        }

        /// <summary> PDFsharp writes no linearized files; the file is saved in the version asked for. </summary>
        public void SaveExLinearize(string path, int majorVersion, int minorVersion, bool linearize)
        {
            if (linearize) Log.Debug($"'{path}' is saved without linearization (not written by PDFsharp).");
            Write(path, majorVersion * 10 + minorVersion);
        }

        /// <summary> Not done by this stand-in: PDFsharp renders no PostScript. </summary>
        public void ProducePostScript(string path, int paperWidth, int paperHeight, string level)
        {
            throw new NotSupportedException("PostScript output is not supported by the PDFsharp PDF library stand-in.");
        }

        /// <summary>
        /// Copies the stream to the output file as it is, telling whether it was already linearized
        /// (PDFsharp does not linearize) and whether it holds an XFA form.
        /// </summary>
        public void Linearlize(Stream stream, string outputPath, ref bool isLinearlized, ref bool isXFA, bool overwrite = false)
        {
            byte[] bytes;
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                if (stream.CanSeek) stream.Seek(-memory.Length, SeekOrigin.Current);
                bytes = memory.ToArray();
            }
            string head = Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 1024));
            isLinearlized = head.Contains("/Linearized");
            Load(bytes);
            isXFA = containsXFA();
            if (overwrite || !File.Exists(outputPath)) File.WriteAllBytes(outputPath, bytes);
            _path = outputPath;
        }

        /// <summary> Not done by this stand-in: XOD is the format of another vendor's web viewer. </summary>
        public void ToXod(string pdfPath, string xodPath)
        {
            throw new NotSupportedException("Conversion to XOD is not supported by the PDFsharp PDF library stand-in.");
        }

        public bool containsXFA()
        {
            PdfDictionary form = Catalog.Elements.GetDictionary("/AcroForm");
            return form != null && form.Elements.ContainsKey("/XFA");
        }

        /// <summary> The current state as PDF bytes; the document reloads them and stays open. </summary>
        internal byte[] Snapshot()
        {
            PrepareOutlines();
            using (var memory = new MemoryStream())
            {
                Opened.Save(memory, false);
                byte[] bytes = memory.ToArray();
                Load(bytes);
                return bytes;
            }
        }

        private void Write(string path, int version)
        {
            if (version > Opened.Version) Opened.Version = version;
            byte[] bytes = Snapshot();
            File.WriteAllBytes(path, bytes);
            _path = path;
        }

        private void Load(byte[] bytes)
        {
            Reset();
            Pdf?.Dispose();
            Pdf = PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Modify);
        }

        private void Reset()
        {
            _annotations = null;
            _pageIndexes = null;
        }
        #endregion

        #region Pages
        public int PageCount => Opened.PageCount;

        public IPage GetPage(int index)
        {
            return new Page(this, Opened.Pages[index], index);
        }

        /// <summary> Inserts an empty page of the size given (fixed units) at the index. </summary>
        public IPage CreateNewPage(int width, int height, int index)
        {
            PdfPage page = Opened.Pages.Insert(Math.Max(0, Math.Min(index, Opened.PageCount)));
            page.Elements.SetRectangle("/MediaBox", new PdfRectangle(new PdfSharp.Drawing.XPoint(0, 0), new PdfSharp.Drawing.XPoint(width / 10000.0, height / 10000.0)));
            Reset();
            return new Page(this, page, Opened.Pages.Cast<PdfPage>().ToList().IndexOf(page));
        }

        public void DeletePage(int index)
        {
            Opened.Pages.RemoveAt(index);
            Reset();
        }

        /// <summary>
        /// Copies pageCount pages of the source, from sourceStartPage (from 0), after page
        /// afterPage of this document (-1: before the first). Without insertAnnotations the copies
        /// lose their annotations; with insertBookmarks the source's bookmarks that lead into the
        /// copied pages are added at the end of this document's bookmarks.
        /// </summary>
        public void InsertPages(IDocument source, bool insertBookmarks, bool insertAnnotations, int sourceStartPage, int pageCount, int afterPage)
        {
            var sourceDocument = (Document)source;
            if (pageCount < 0) pageCount = sourceDocument.PageCount - sourceStartPage;
            int at = afterPage + 1;
            using (PdfDocument import = PdfReader.Open(new MemoryStream(sourceDocument == this ? Snapshot() : sourceDocument.Snapshot()), PdfDocumentOpenMode.Import))
            {
                Opened.Pages.InsertRange(at, import, sourceStartPage, pageCount);
                Reset();
                if (!insertAnnotations)
                {
                    for (int index = at; index < at + pageCount; index++) Opened.Pages[index].Elements.Remove("/Annots");
                }
                if (insertBookmarks)
                {
                    IBookmark target = Bookmark;
                    for (IBookmark item = sourceDocument.Bookmark.FirstChild; item != null; item = item.Next)
                        CopyBookmark(sourceDocument, item, target, sourceStartPage, pageCount, at);
                }
            }
        }

        private void CopyBookmark(Document sourceDocument, IBookmark item, IBookmark parent, int sourceStartPage, int pageCount, int at)
        {
            int sourcePage = item.Action?.HasNamedDest == false && int.TryParse(item.Action.Destination, out int page) ? page : -1;
            bool inRange = sourcePage >= sourceStartPage && sourcePage < sourceStartPage + pageCount;
            IBookmark copy = parent;
            if (inRange)
            {
                copy = parent.AddNewChild(item.Title);
                copy.Color = item.Color;
                copy.Flags = item.Flags;
                Rect view = item.Action.ViewDestinationRectangle;
                int Coordinate(int value) => value == Int32.MinValue || value == Int32.MaxValue ? 0 : value;
                copy.Action = CreateActionByPage("GoTo", at + sourcePage - sourceStartPage, item.Action.Magnification,
                    Coordinate(view.left), Coordinate(view.top), Coordinate(view.right), Coordinate(view.bottom), item.Action.Zoom == Int32.MinValue ? 0 : item.Action.Zoom, string.Empty, 0);
                copy.IsOpen = item.IsOpen;
            }
            for (IBookmark child = item.FirstChild; child != null; child = child.Next)
                CopyBookmark(sourceDocument, child, copy, sourceStartPage, pageCount, at);
        }

        /// <summary> The index of a page dictionary in this document, or -1. </summary>
        internal int IndexOfPage(PdfDictionary page)
        {
            if (_pageIndexes == null)
            {
                _pageIndexes = new Dictionary<PdfObjectID, int>();
                for (int index = 0; index < Opened.PageCount; index++)
                {
                    PdfPage item = Opened.Pages[index];
                    if (item.Reference != null) _pageIndexes[item.Reference.ObjectID] = index;
                }
            }
            return page.Reference != null && _pageIndexes.TryGetValue(page.Reference.ObjectID, out int found) ? found : -1;
        }
        #endregion

        #region View
        /// <summary> The panel shown on opening: 0 page only, 2 pages, 3 bookmarks, 4 full screen, 5 attachments, 6 layers. </summary>
        public int InitialView
        {
            get
            {
                int index = Array.IndexOf(PageModes, Catalog.Elements.GetName("/PageMode"));
                return index < 0 ? 0 : index;
            }
            set
            {
                string mode = value >= 0 && value < PageModes.Length ? PageModes[value] : null;
                if (mode == null) Catalog.Elements.Remove("/PageMode");
                else Catalog.Elements.SetName("/PageMode", mode);
            }
        }

        public LayoutMode LayoutMode
        {
            get
            {
                switch (Catalog.Elements.GetName("/PageLayout"))
                {
                    case "/SinglePage": return LayoutMode.SinglePage;
                    case "/OneColumn": return LayoutMode.Continuous;
                    case "/TwoPageLeft":
                    case "/TwoPageRight": return LayoutMode.Facing;
                    case "/TwoColumnLeft":
                    case "/TwoColumnRight": return LayoutMode.ContinuousFacing;
                    default: return LayoutMode.Default;
                }
            }
            set
            {
                string[] names = { null, "/SinglePage", "/OneColumn", "/TwoPageLeft", "/TwoColumnLeft" };
                if (names[(int)value] == null) Catalog.Elements.Remove("/PageLayout");
                else Catalog.Elements.SetName("/PageLayout", names[(int)value]);
            }
        }

        /// <summary>
        /// The view the document opens at: a fit type (XYZ, Fit, FitH, FitBH, ...) on the page
        /// (from 0) with the zoom (fixed); "Default" removes the open action.
        /// </summary>
        public void SetMagnification(string fitType, int zoom, int page)
        {
            if (string.IsNullOrEmpty(fitType) || string.Equals(fitType, "Default", StringComparison.OrdinalIgnoreCase))
            {
                Catalog.Elements.Remove("/OpenAction");
                return;
            }
            PdfCropTop(page, out int top);
            Catalog.Elements["/OpenAction"] = Destination(Opened.Pages[page].Reference, fitType, 0, top, 0, 0, zoom);
        }

        private void PdfCropTop(int page, out int top)
        {
            new Page(this, Opened.Pages[page], page).GetCropBox(out int _, out top, out int _, out int _);
        }
        #endregion

        #region Bookmarks
        /// <summary> The outline root; its children are the top-level bookmarks. </summary>
        public IBookmark Bookmark => new Bookmark(this, OutlineRoot(false));

        /// <summary> The /Outlines dictionary of the catalog, made when create is set and it has none. </summary>
        internal PdfDictionary OutlineRoot(bool create)
        {
            PdfDictionary root = Catalog.Elements.GetDictionary("/Outlines");
            if (root == null && create)
            {
                root = new PdfDictionary(Opened);
                Opened.Internals.AddObject(root);
                root.Elements.SetName("/Type", "/Outlines");
                Catalog.Elements.SetReference("/Outlines", root);
            }
            return root;
        }

        internal bool IsOpen(PdfDictionary item)
        {
            if (item.Reference != null && _openItems.Contains(item.Reference.ObjectID)) return true;
            if (item.Reference != null && _closedItems.Contains(item.Reference.ObjectID)) return false;
            return item.Elements.ContainsKey("/Count") && item.Elements.GetInteger("/Count") > 0;
        }

        internal void SetOpen(PdfDictionary item, bool open)
        {
            if (item.Reference == null) return;
            (open ? _openItems : _closedItems).Add(item.Reference.ObjectID);
            (open ? _closedItems : _openItems).Remove(item.Reference.ObjectID);
        }

        /// <summary>
        /// Sets /Count of every outline item: the items shown below an open one, or minus the
        /// items that opening a closed one would show.
        /// </summary>
        private void PrepareOutlines()
        {
            PdfDictionary root = OutlineRoot(false);
            if (root == null) return;
            int shown = CountOutline(root, true, 0);
            if (shown > 0) root.Elements.SetInteger("/Count", shown);
            else root.Elements.Remove("/Count");
            _openItems.Clear();
            _closedItems.Clear();
        }

        private int CountOutline(PdfDictionary item, bool open, int depth)
        {
            int shownBelow = 0;
            for (PdfDictionary child = item.Elements.GetDictionary("/First"); child != null && depth < 64; child = child.Elements.GetDictionary("/Next"))
            {
                bool childOpen = IsOpen(child);
                int below = CountOutline(child, childOpen, depth + 1);
                shownBelow += 1 + (childOpen ? below : 0);
            }
            if (depth > 0)
            {
                if (shownBelow == 0) item.Elements.Remove("/Count");
                else item.Elements.SetInteger("/Count", open ? shownBelow : -shownBelow);
            }
            return shownBelow;
        }
        #endregion

        #region Actions
        public IText CreateNewText()
        {
            return new PdfText();
        }

        public IAction CreateNoneAction()
        {
            return new PdfAction(this, null, null);
        }

        /// <summary>
        /// A go-to (GoTo, View) into this document, a go-to into another PDF (GoToR) or a launch of
        /// a file (Launch): page from 0, view in fixed units, zoom fixed (0 keeps the zoom),
        /// openInWindow 1 new window, 2 same window, 0 the user's preference.
        /// </summary>
        public IAction CreateActionByPage(string actionType, int page, string fitType, int left, int top, int right, int bottom, int zoom, string file, int openInWindow)
        {
            PdfDictionary action = NewAction(actionType, file, openInWindow);
            if (action.Elements.GetName("/S") == "/GoTo")
                action.Elements["/D"] = Destination(Opened.Pages[page].Reference, fitType, left, top, right, bottom, zoom);
            else if (action.Elements.GetName("/S") == "/GoToR")
                action.Elements["/D"] = Destination(new PdfInteger(page), fitType, left, top, right, bottom, zoom);
            return new PdfAction(this, action, null);
        }

        public IAction CreateActionByName(string actionType, string name, string file, int openInWindow)
        {
            PdfDictionary action = NewAction(actionType, file, openInWindow);
            if (action.Elements.GetName("/S") != "/Launch") action.Elements["/D"] = new PdfString(name ?? string.Empty);
            return new PdfAction(this, action, null);
        }

        public IAction CreateActionByWebUri(string uri)
        {
            var action = new PdfDictionary(Opened);
            action.Elements.SetName("/Type", "/Action");
            action.Elements.SetName("/S", "/URI");
            action.Elements["/URI"] = new PdfString(uri ?? string.Empty);
            return new PdfAction(this, action, null);
        }

        private PdfDictionary NewAction(string actionType, string file, int openInWindow)
        {
            string subType = string.Equals(actionType, "GoToR", StringComparison.OrdinalIgnoreCase) ? "/GoToR"
                : string.Equals(actionType, "Launch", StringComparison.OrdinalIgnoreCase) ? "/Launch" : "/GoTo";
            var action = new PdfDictionary(Opened);
            action.Elements.SetName("/Type", "/Action");
            action.Elements.SetName("/S", subType);
            if (subType != "/GoTo")
            {
                action.Elements["/F"] = new PdfString(file ?? string.Empty);
                if (openInWindow == 1 || openInWindow == 2) action.Elements.SetBoolean("/NewWindow", openInWindow == 1);
            }
            return action;
        }

        /// <summary>
        /// A destination array. The rectangle may come top-down (top below bottom, as for a whole
        /// page given as 0, 0, width, height); it is turned so that its top is the upper edge.
        /// </summary>
        internal PdfArray Destination(PdfItem page, string fitType, int left, int top, int right, int bottom, int zoom)
        {
            if (top < bottom)
            {
                int upper = bottom;
                bottom = top;
                top = upper;
            }
            PdfItem Number(int value) => value == Int32.MinValue || value == Int32.MaxValue ? PdfNull.Value : new PdfReal(value / 10000.0);
            var destination = new PdfArray(Opened, page);
            switch ((fitType ?? string.Empty).ToUpperInvariant())
            {
                case "FIT":
                case "FITB":
                    destination.Elements.Add(new PdfName(fitType.ToUpperInvariant() == "FIT" ? "/Fit" : "/FitB"));
                    break;
                case "FITH":
                case "FITBH":
                    destination.Elements.Add(new PdfName(fitType.ToUpperInvariant() == "FITH" ? "/FitH" : "/FitBH"));
                    destination.Elements.Add(Number(top));
                    break;
                case "FITV":
                case "FITBV":
                    destination.Elements.Add(new PdfName(fitType.ToUpperInvariant() == "FITV" ? "/FitV" : "/FitBV"));
                    destination.Elements.Add(Number(left));
                    break;
                case "FITR":
                    destination.Elements.Add(new PdfName("/FitR"));
                    destination.Elements.Add(Number(left));
                    destination.Elements.Add(Number(bottom));
                    destination.Elements.Add(Number(right));
                    destination.Elements.Add(Number(top));
                    break;
                default:
                    destination.Elements.Add(new PdfName("/XYZ"));
                    destination.Elements.Add(Number(left));
                    destination.Elements.Add(Number(top));
                    destination.Elements.Add(zoom > 0 ? Number(zoom) : PdfNull.Value);
                    break;
            }
            return destination;
        }
        #endregion

        #region Named destinations
        /// <summary> The named destinations: those of the /Dests name tree, then those of the older /Dests dictionary. </summary>
        private List<KeyValuePair<string, PdfItem>> NamedDestinations
        {
            get
            {
                var found = new List<KeyValuePair<string, PdfItem>>();
                CollectNames(Catalog.Elements.GetDictionary("/Names")?.Elements.GetDictionary("/Dests"), found, 0);
                PdfDictionary old = Catalog.Elements.GetDictionary("/Dests");
                if (old != null)
                {
                    foreach (string key in old.Elements.Keys) found.Add(new KeyValuePair<string, PdfItem>(key.TrimStart('/'), old.Elements[key]));
                }
                return found;
            }
        }

        private static void CollectNames(PdfDictionary node, List<KeyValuePair<string, PdfItem>> found, int depth)
        {
            if (node == null || depth > 32) return;
            PdfArray names = node.Elements.GetArray("/Names");
            if (names != null)
            {
                for (int index = 0; index + 1 < names.Elements.Count; index += 2)
                {
                    PdfItem key = CosObject.Resolve(names.Elements[index]);
                    found.Add(new KeyValuePair<string, PdfItem>(key is PdfString text ? text.Value : key?.ToString(), names.Elements[index + 1]));
                }
            }
            PdfArray kids = node.Elements.GetArray("/Kids");
            if (kids == null) return;
            for (int index = 0; index < kids.Elements.Count; index++)
                CollectNames(CosObject.Resolve(kids.Elements[index]) as PdfDictionary, found, depth + 1);
        }

        public int NamedDestinationCount => NamedDestinations.Count;

        public INamedDestination GetNamedDestination(int index)
        {
            KeyValuePair<string, PdfItem> item = NamedDestinations[index];
            return new NamedDestination(this, item.Key, item.Value);
        }

        /// <summary>
        /// Adds a named destination to the /Dests name tree (kept as one sorted leaf); an existing
        /// name is replaced only when replace is set.
        /// </summary>
        public INamedDestination AddNamedDestination(string name, int page, string actionType, int left, int right, int top, int bottom, int zoom, bool replace)
        {
            List<KeyValuePair<string, PdfItem>> all = NamedDestinations;
            int existing = all.FindIndex(item => item.Key == name);
            if (existing >= 0 && !replace) return new NamedDestination(this, name, all[existing].Value);
            PdfArray destination = Destination(Opened.Pages[page].Reference, actionType, left, top, right, bottom, zoom);
            if (existing >= 0) all.RemoveAt(existing);
            all.Add(new KeyValuePair<string, PdfItem>(name, destination));

            PdfDictionary names = Catalog.Elements.GetDictionary("/Names");
            if (names == null)
            {
                names = new PdfDictionary(Opened);
                Catalog.Elements["/Names"] = names;
            }
            var tree = new PdfDictionary(Opened);
            var leaf = new PdfArray(Opened);
            foreach (KeyValuePair<string, PdfItem> item in all.OrderBy(item => item.Key, StringComparer.Ordinal))
            {
                leaf.Elements.Add(new PdfString(item.Key));
                leaf.Elements.Add(item.Value);
            }
            tree.Elements["/Names"] = leaf;
            names.Elements["/Dests"] = tree;
            Catalog.Elements.Remove("/Dests");
            return new NamedDestination(this, name, destination);
        }

        /// <summary> The page (from 0) a named destination leads to, or -1. </summary>
        public int ResolveName(string name)
        {
            PdfArray view = GetNamedDestinationArray(name);
            return view == null || view.Elements.Count == 0 ? -1 : new CosObject(this, view.Elements[0]).GetPageIndexFromCosObj();
        }

        internal PdfArray GetNamedDestinationArray(string name)
        {
            foreach (KeyValuePair<string, PdfItem> item in NamedDestinations.Where(item => item.Key == name))
            {
                PdfItem view = CosObject.Resolve(item.Value);
                if (view is PdfDictionary dictionary) view = CosObject.Resolve(dictionary.Elements["/D"]);
                if (view is PdfArray array) return array;
            }
            return null;
        }
        #endregion

        #region Annotations
        /// <summary> Lists the annotations of all pages, in page order. </summary>
        public void InitializeAnnotations()
        {
            _annotations = new List<Annotation>();
            for (int index = 0; index < PageCount; index++)
            {
                var page = new Page(this, Opened.Pages[index], index);
                for (int item = 0; item < page.AnnotationCount; item++)
                {
                    if (page.GetAnnotation(item) is Annotation annotation) _annotations.Add(annotation);
                }
            }
        }

        public int AnnotationCount
        {
            get
            {
                if (_annotations == null) InitializeAnnotations();
                return _annotations.Count;
            }
        }

        public IAnnotation GetAnnotation(int index)
        {
            if (_annotations == null) InitializeAnnotations();
            return _annotations[index];
        }
        #endregion

        #region Information and metadata
        /// <summary> Sets an entry of the document information (Title, Author, Subject, Keywords, ...). </summary>
        public void SetInfo(string key, string value)
        {
            Opened.Info.Elements["/" + key] = new PdfString(value ?? string.Empty, PdfStringEncoding.Unicode);
        }

        public string GetDocInfoProperty(string key)
        {
            return Opened.Info.Elements.GetString("/" + key) ?? string.Empty;
        }

        /// <summary>
        /// Keeps the XML in an XMP packet of the program's own, in an rdf:Description per
        /// namespace (a second call for a namespace replaces it). PDFsharp writes the catalog's
        /// /Metadata itself on every save, so the packet is the private data of the program's
        /// page-piece entry (/PieceInfo /VELVOVO /Private).
        /// </summary>
        public void SetMetaData(string nameSpace, string xml)
        {
            XmlDocument packet = MetadataPacket();
            XmlElement rdf = (XmlElement)packet.GetElementsByTagName("RDF", RdfNamespace)[0];
            Description(rdf, nameSpace)?.ParentNode.RemoveChild(Description(rdf, nameSpace));
            XmlElement description = packet.CreateElement("rdf", "Description", RdfNamespace);
            description.SetAttribute("about", RdfNamespace, string.Empty);
            description.SetAttribute("xmlns:trs", nameSpace);
            description.InnerXml = xml ?? string.Empty;
            rdf.AppendChild(description);

            var stream = new PdfDictionary(Opened);
            Opened.Internals.AddObject(stream);
            stream.Elements.SetName("/Type", "/Metadata");
            stream.Elements.SetName("/Subtype", "/XML");
            stream.CreateStream(new UTF8Encoding(false).GetBytes("<?xpacket begin=\"\uFEFF\" id=\"W5M0MpCehiHzreSzNTczkc9d\"?>" + packet.DocumentElement.OuterXml + "<?xpacket end=\"w\"?>"));
            PdfDictionary pieces = Catalog.Elements.GetDictionary("/PieceInfo");
            if (pieces == null)
            {
                pieces = new PdfDictionary(Opened);
                Catalog.Elements["/PieceInfo"] = pieces;
            }
            var piece = new PdfDictionary(Opened);
            piece.Elements.SetDateTime("/LastModified", DateTime.Now);
            piece.Elements.SetReference("/Private", stream);
            pieces.Elements[PieceName] = piece;
        }

        public string GetMetaData(string nameSpace)
        {
            XmlElement rdf = (XmlElement)MetadataPacket().GetElementsByTagName("RDF", RdfNamespace)[0];
            return Description(rdf, nameSpace)?.InnerXml ?? string.Empty;
        }

        private static XmlElement Description(XmlElement rdf, string nameSpace)
        {
            return rdf.ChildNodes.OfType<XmlElement>().FirstOrDefault(element => element.GetAttribute("xmlns:trs") == nameSpace);
        }

        private XmlDocument MetadataPacket()
        {
            var packet = new XmlDocument();
            PdfDictionary stream = Catalog.Elements.GetDictionary("/PieceInfo")?.Elements.GetDictionary(PieceName)?.Elements.GetDictionary("/Private");
            try
            {
                if (stream?.Stream != null)
                {
                    string text = new UTF8Encoding(false).GetString(stream.Stream.UnfilteredValue);
                    int start = text.IndexOf("<x:xmpmeta", StringComparison.Ordinal);
                    if (start < 0) start = text.IndexOf("<rdf:RDF", StringComparison.Ordinal);
                    int end = text.LastIndexOf("<?xpacket end", StringComparison.Ordinal);
                    if (start >= 0) packet.LoadXml(end > start ? text.Substring(start, end - start) : text.Substring(start));
                }
            }
            catch (XmlException exception)
            {
                Log.Warn("The program's metadata packet of the document cannot be read; it is written anew.", exception);
                packet = new XmlDocument();
            }
            if (packet.GetElementsByTagName("RDF", RdfNamespace).Count == 0)
                packet.LoadXml($"<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"{RdfNamespace}\"/></x:xmpmeta>");
            return packet;
        }
        #endregion

        #region Security, thumbnails, fonts
        /// <summary> Whether the document is encrypted, so that changing it (any object, any operation) is restricted. </summary>
        public bool IsSecurityApplied(int objectType, int operation)
        {
            return Opened.SecuritySettings.IsEncrypted;
        }

        public void DeleteThumbs()
        {
            foreach (PdfPage page in Opened.Pages) page.Elements.Remove("/Thumb");
        }

        public void AddFontForStamp(string fontFamily)
        {
            Library.EnsureFonts();
        }

        public void PrepareFontMap()
        {
            Library.EnsureFonts();
        }

        public void ReleaseFontsForStamp()
        {
        }
        #endregion
    }
}
