/*
 * Holds the settings of one publication: name, type key, volume size, master, cover and tab page
 * keys, and output and Toc locations. It also holds the XRef font, format string, pattern and
 * margin, the paper size, options and printer options, and a property key with its navigation
 * property.
 */
namespace VELTATIA.TRS.Common.Data.Domain
{
    public class IpubPublication
    {
        public long PublicationKey { get; set; }
        public string PublicationName { get; set; }
        public long? PublicationTypeKey { get; set; }
        public long? VolumeSize { get; set; }
        public long? MasterPageKey { get; set; }
        public long? CoverPageKey { get; set; }
        public long? TabKey { get; set; }
        public string OutPutLocation { get; set; }
        public string TocLocation { get; set; }
        public string XRefFont { get; set; }
        public string XRefFormatString { get; set; }
        public string XRefPattern { get; set; }
        public string XRefMargin { get; set; }
        public string PaperSize { get; set; }
        public string Options { get; set; }
        public int? IsDeleted { get; set; }
        public long? PropertyKey { get; set; }
        /// <summary>
        /// An int?, unlike CoverPageKey, which is a long?.
        /// </summary>
        public int? NodeCoverPageKey { get; set; }
        public string PrinterOptions { get; set; }

        public virtual VelvovoProperty VelvovoProperty { get; set; }

        public IpubPublication()
        {
            // Only IsDeleted is set to 0, and the rest stays null.
            IsDeleted = 0;
        }
    }
}
