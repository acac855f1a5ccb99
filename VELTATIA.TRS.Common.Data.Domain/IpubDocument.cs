/*
 * Describes one document by rendition, master page and Toc node keys, with split, page range,
 * bookmark type, output PDF version and merge target settings.
 */
namespace VELTATIA.TRS.Common.Data.Domain
{
    public class IpubDocument
    {
        public long DocumentKey { get; set; }
        public long? DmsRenditionKey { get; set; }
        public long? MasterPageKey { get; set; }
        public long? MasterPageType { get; set; }
        public long? TocNodeKey { get; set; }
        public long? IsSplit { get; set; }
        /// <summary>
        /// StartPage and EndPage are both nullable, and the class sets neither.
        /// </summary>
        public long? StartPage { get; set; }
        public long? EndPage { get; set; }
        public int? IsDeleted { get; set; }
        public int? Bookmarktype { get; set; }
        public string Outputpdfversion { get; set; }
        public int? Mergetarget { get; set; }

        public IpubDocument()
        {
            // Only IsSplit and IsDeleted get a default of 0, so every other nullable field starts
            // as null.
            IsSplit = 0;
            IsDeleted = 0;
        }
    }
}
