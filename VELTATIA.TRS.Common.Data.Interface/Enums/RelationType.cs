namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    /// <summary>
    /// Kind of a leaf relation row: the number is stored in the relation type column
    /// (a virtual link is type 1, a bookmark 2, as in LMContentType; a virtual bookmark is kept as a bookmark).
    /// </summary>
    public enum RelationType
    {
        VirtualLink = 1,
        Bookmark = 2,
        VirtualBookmark = Bookmark
    }
}
