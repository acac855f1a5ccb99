/*
 * Declares what the program can do with an open PDF document. It covers opening or creating the
 * document and saving it in several ways, adding, fetching and deleting pages, and building link
 * actions and named destinations. It also covers reading annotations and setting document info,
 * metadata, magnification and stamp fonts. Pages, annotations and named destinations are reached
 * by integer index, and PageCount, AnnotationCount and NamedDestinationCount give how many there
 * are.
 */
using VELTATIA.TRS.Common.PDF.Interface.Enums;

namespace VELTATIA.TRS.Common.PDF.Interface
{
    /// <summary>
    /// Open PDF document of the PDF library.
    /// </summary>
    public interface IDocument
    {
        int PageCount { get; }
        int InitialView { get; set; }
        LayoutMode LayoutMode { get; set; }
        IBookmark Bookmark { get; }
        int NamedDestinationCount { get; }
        int AnnotationCount { get; }
        void Open(string path, out bool isReadOnly);
        void CreateNew();
        void Close();
        void Save();
        void Save(string path);
        void SaveAs(string path);
        void SaveExVersion(string path, int majorVersion, int minorVersion);
        /// <summary>
        /// Takes the same version pair as SaveExVersion plus a linearize flag.
        /// </summary>
        void SaveExLinearize(string path, int majorVersion, int minorVersion, bool linearize);
        void SaveEx(string path);
        void ProducePostScript(string path, int paperWidth, int paperHeight, string level);
        IPage GetPage(int index);
        IPage CreateNewPage(int width, int height, int index);
        void DeletePage(int index);
        IText CreateNewText();
        IAction CreateNoneAction();
        IAction CreateActionByPage(string actionType, int page, string fitType, int left, int top, int right, int bottom, int zoom, string file, int openInWindow);
        IAction CreateActionByName(string actionType, string name, string file, int openInWindow);
        IAction CreateActionByWebUri(string uri);
        INamedDestination GetNamedDestination(int index);
        /// <summary>
        /// The coordinates come in the order left, right, top, bottom, while CreateActionByPage
        /// takes left, top, right, bottom, so callers must match each order separately.
        /// </summary>
        INamedDestination AddNamedDestination(string name, int page, string actionType, int left, int right, int top, int bottom, int zoom, bool replace);
        void InsertPages(IDocument source, bool insertBookmarks, bool insertAnnotations, int sourceStartPage, int pageCount, int afterPage);
        int ResolveName(string name);
        IAnnotation GetAnnotation(int index);
        void InitializeAnnotations();
        void SetInfo(string key, string value);
        string GetDocInfoProperty(string key);
        void SetMagnification(string fitType, int zoom, int page);
        void SetMetaData(string nameSpace, string xml);
        string GetMetaData(string nameSpace);
        bool IsSecurityApplied(int objectType, int operation);
        void DeleteThumbs();
        void AddFontForStamp(string fontFamily);
        void PrepareFontMap();
        void ReleaseFontsForStamp();
    }
}
