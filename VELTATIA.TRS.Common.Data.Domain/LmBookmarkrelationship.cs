/*
 * Join row that pairs one bookmark group with one bookmark per row.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace VELTATIA.TRS.Common.Data.Domain
{
    public class LmBookmarkrelationship
    {
        public long BookmarkgroupKey { get; set; } // BookmarkGroupKey (Primary key)
        public long BookmarkKey { get; set; } // BookmarkKey
    }
}
