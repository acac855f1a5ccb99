/*
 * Upper-case key and name column strings for bookmark groups.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class LmBookmarkgroupColumn
    {
        public const string BookmarkGroupKey = "BOOKMARKGROUP_KEY";
        public const string BookmarkGroupName = "BOOKMARKGROUP_NAME";
    }
}
