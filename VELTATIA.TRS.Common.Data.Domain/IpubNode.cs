/*
 * Describes one node of a publication. It has a type, number, title and short title, an optional
 * parent node key and a double sort order. It also carries volume, bookmark, split,
 * start-of-volume, Toc omission, sheet color, scaling and output-mapping settings, most of them
 * stored as nullable longs.
 */
namespace VELTATIA.TRS.Common.Data.Domain
{
    public class IpubNode
    {
        public long NodeKey { get; set; }
        public long? Type { get; set; }
        public string NodeNumber { get; set; }
        public string NodeTitle { get; set; }
        /// <summary>
        /// Nullable, so a node may have no parent key.
        /// </summary>
        public long? ParentNodeKey { get; set; }
        public double? SortOrder { get; set; }
        public long? PublicationKey { get; set; }
        public long? VolumeKey { get; set; }
        public long? BookMarkOptions { get; set; }
        public long? IsSplitDocument { get; set; }
        public long? IsStartOfVolume { get; set; }
        public long? OmitFromToc { get; set; }
        public long? SheetColor { get; set; }
        public long? ReferenceObjectKey { get; set; }
        public long? IsScaleDown { get; set; }
        public string ShortTitle { get; set; }
        public string OutputMapping { get; set; }
        public int? Isdeleted { get; set; }
        public long? HybridOutputFileKey { get; set; }
        public long? Metadataentrykey { get; set; }

        public IpubNode()
        {
            // Only Isdeleted is given a default, so every other nullable setting starts as null.
            Isdeleted = 0;
        }
    }
}
