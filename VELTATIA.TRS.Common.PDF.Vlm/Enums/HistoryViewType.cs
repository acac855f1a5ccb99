/*
 * History view filters, with All as 0, then link, bookmark, annotation.
 */
namespace VELTATIA.TRS.Common.PDF.Vlm.Enums
{
    public enum HistoryViewType
    {
        All = 0,
        Link,
        Bookmark,
        Annotation
    }
}
