/*
 * Join row that pairs one link group with one hyperlink per row.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace VELTATIA.TRS.Common.Data.Domain
{
    public class LmLinkrelationship
    {
        public long LinkgroupKey { get; set; } // LinkgroupKey (Primary key)
        public long HyperlinkKey { get; set; } // HyperlinkKey
    }
}
