/*
 * Attribute row for a bookmark, linked to it through BookmarkKey and the LmBookmark property.
 * Status, Shared, Isreconciled and Ismigrate are long values, not bools. The lengths noted in the
 * comments are not enforced by this class.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace VELTATIA.TRS.Common.Data.Domain
{
    public class LmBookmarkattribute
    {
        public long AttributeKey { get; set; } // AttributeKey (Primary key)
        public long BookmarkKey { get; set; } // BookmarkKey
        public string Author { get; set; } // Author (length: 256)
        public string Owner { get; set; } // Owner (length: 256)
        public string Appcategory { get; set; } // appcategory (length: 64)
        public string Keyword { get; set; } // keyword (length: 256)
        public long Status { get; set; } // Status
        public long Shared { get; set; } // Shared
        public long Isreconciled { get; set; } // Isreconciled
        public long Ismigrate { get; set; } // Ismigrate

        public virtual LmBookmark LmBookmark { get; set; }

        public LmBookmarkattribute()
        {
        }
    }
}
