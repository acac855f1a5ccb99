/*
 * Attribute row for a hyperlink, linked to it through HyperlinkKey and the LmHyperlink property.
 * LmHyperlink in turn lists these rows in LmLinkattributes, which its constructor creates empty.
 * Status is nullable here, unlike the long flags Readonly, Sharelink, Isreconciled and Ismigrate.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace VELTATIA.TRS.Common.Data.Domain
{
    public class LmLinkattribute
    {
        public long LinkattributeKey { get; set; } // LinkattributeKey (Primary key)
        public long HyperlinkKey { get; set; } // HyperlinkKey
        public string Author { get; set; } // Author (length: 256)
        public string Owner { get; set; } // Owner (length: 256)
        public string Appcategory { get; set; } // appcategory (length: 64)
        public string Keyword { get; set; } // keyword (length: 256)
        public long? Status { get; set; } // Status
        public long Readonly { get; set; } // Readonly
        public long Sharelink { get; set; } // Sharelink
        public long Isreconciled { get; set; } // Isreconciled
        public long Ismigrate { get; set; } // Ismigrate

        public virtual LmHyperlink LmHyperlink { get; set; }

        public LmLinkattribute()
        {
        }
    }
}
