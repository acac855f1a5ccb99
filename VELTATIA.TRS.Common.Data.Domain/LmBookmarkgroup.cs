/*
 * Named bookmark group keyed by BookmarkgroupKey; bookmarks join it through
 * LmBookmarkrelationship.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace VELTATIA.TRS.Common.Data.Domain
{
    public class LmBookmarkgroup
    {
        public long BookmarkgroupKey { get; set; } // BookmarkGroupKey (Primary key)
        public string BookmarkgroupName { get; set; } // BookmarkGroupName (length: 256)
    }
}
