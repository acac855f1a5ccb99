/*
 * Join columns pairing bookmark group keys with bookmark keys.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class LmBookmarkrelationshipColumn
    {
        public const string BookmarkGroupKey = "BOOKMARKGROUP_KEY";
        public const string BookmarkKey = "BOOKMARK_KEY";
    }
}
