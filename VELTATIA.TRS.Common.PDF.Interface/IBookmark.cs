namespace VELTATIA.TRS.Common.PDF.Interface
{
    /// <summary>
    /// Bookmark (outline item) of a PDF document.
    /// </summary>
    public interface IBookmark
    {
        string Text { get; set; }
        string Title { get; }
        int Color { get; set; }
        int Flags { get; set; }
        int Indent { get; }
        bool IsOpen { get; set; }
        bool HasChildren { get; }
        IBookmark FirstChild { get; }
        IBookmark Next { get; }
        IBookmark Parent { get; }
        IAction Action { get; set; }
        IBookmark AddNewChild(string title);
    }
}
