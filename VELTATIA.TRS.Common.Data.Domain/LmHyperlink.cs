using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace VELTATIA.TRS.Common.Data.Domain
{
    // Hyperlink
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EF.Reverse.POCO.Generator", "2.19.0.0")]
    public class LmHyperlink
    {
        public long HyperlinkKey { get; set; } // HyperlinkKey (Primary key)
        public long DocumentKey { get; set; } // DocumentKey
        public long SourcePg { get; set; } // SourcePg
        public long LinkrectL { get; set; } // LinkrectL
        public long LinkrectR { get; set; } // LinkrectR
        public long LinkrectT { get; set; } // LinkrectT
        public long LinkrectB { get; set; } // LinkrectB
        public long Width { get; set; } // Width
        public long Highlight { get; set; } // Highlight
        public long Style { get; set; } // Style
        public long Color { get; set; } // Color
        public string Linktext { get; set; } // linktext (length: 1024)
        public long ActionType { get; set; } // ActionType
        public long DestdocKey { get; set; } // DestdocKey
        public string Destdocname { get; set; } // DestDocName (length: 260)
        public long Destpagetype { get; set; } // destpagetype
        public long DestPg { get; set; } // DestPg
        public string Bookmarktitle { get; set; } // bookmarktitle (length: 255)
        public string Nameddest { get; set; } // nameddest (length: 255)
        public long Magnification { get; set; } // magnification
        public long Openinwindow { get; set; } // openinwindow
        public long Zoom { get; set; } // zoom
        public long DestrectL { get; set; } // destrectL
        public long DestrectR { get; set; } // destrectR
        public long DestrectT { get; set; } // destrectT
        public long DestrectB { get; set; } // destrectB
        public long Deleted { get; set; } // deleted

        // Reverse navigation

        /// <summary>
        /// Child LmLinkattributes where [LmLinkattribute].[HyperlinkKey] point to this entity
        /// </summary>
        public virtual ICollection<LmLinkattribute> LmLinkattributes { get; set; }

        public virtual VelvovoDmsrendition VelvovoDmsrendition { get; set; }

        public LmHyperlink()
        {
            LmLinkattributes = new System.Collections.Generic.List<LmLinkattribute>();
        }
    }
}
