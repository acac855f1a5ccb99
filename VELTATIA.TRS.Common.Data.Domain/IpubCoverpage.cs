/*
 * Describes a cover page by an optional rendition key and master page key and type.
 */
namespace VELTATIA.TRS.Common.Data.Domain
{
    public class IpubCoverpage
    {
        public long CoverPageKey { get; set; }
        public long? DmsRenditionKey { get; set; }
        public long? MasterPageKey { get; set; }
        public long? MasterPageType { get; set; }
        public long? CountAsPage { get; set; }
        public int? Isdeleted { get; set; }

        public IpubCoverpage()
        {
            // CountAsPage and Isdeleted start at 0 rather than null, while the other nullable keys
            // stay null.
            CountAsPage = 0;
            Isdeleted = 0;
        }
    }
}
