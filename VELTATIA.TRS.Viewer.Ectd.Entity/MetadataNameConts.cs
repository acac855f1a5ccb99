/*
 * Metadata element and attribute names, plus a metadata folder name, kept as shared string
 * constants.
 */
namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    public static class MetadataNameConts
    {
        public const string Substance = "substance";
        public const string Manufacturer = "manufacturer";
        public const string ProductName = "product-name";
        public const string DosageForm = "dosageform";
        public const string Excipient = "excipient";
        public const string NovelExcipient = "novel-excipient";
        public const string ViewerNovelExcipient = "viewer-novel-exci-m3-2-a-3";
        public const string Indication = "indication";
        public const string Country = "country";
        /// <summary>
        /// GalenicForm holds "name", so any lookup that uses it matches elements or attributes
        /// called name.
        /// </summary>
        public const string GalenicForm = "name";
        /// <summary>
        /// Includes the xml prefix, so it is the qualified attribute name.
        /// </summary>
        public const string XmlLang = "xml:lang";
        public const string Type = "type";

        public const string MetadataFolderName = "Appendix 32A Metadata Folder Name";
    }
}
