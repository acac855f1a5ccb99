/*
 * Content kinds numbered 1 to 3: link, bookmark, annotation.
 */
namespace VELTATIA.TRS.Common.PDF.Vlm.Enums
{
    public enum ContentType
    {
        TYPE_LINK = 1,
        TYPE_BOOKMARK = 2,
        TYPE_ANNOTATION = 3
    }
}
