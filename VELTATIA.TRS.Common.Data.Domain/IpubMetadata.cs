/*
 * Holds one named metadata value with a sort order, linked to its metadata entry both by key and
 * by navigation property.
 */
namespace VELTATIA.TRS.Common.Data.Domain
{
    public class IpubMetadata
    {
        public long Metadatakey { get; set; }
        public string Metadataname { get; set; }
        public string Metadatavalue { get; set; }
        public long? Metadataentrykey { get; set; }
        public double? Sortorder { get; set; }
        public int? Isdeleted { get; set; }
        public int? IsHidden { get; set; }
        public virtual IpubMetadataentRy IpubMetadataentRy { get; set; }

        public IpubMetadata()
        {
            // Both flags start at 0 rather than null.
            Isdeleted = 0;
            IsHidden = 0;
        }
    }
}
