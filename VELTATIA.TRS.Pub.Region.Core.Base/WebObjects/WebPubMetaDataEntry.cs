/*
 * Holds publication metadata as a tree of entries, each carrying a list of name/value items and a
 * list of nested entries of the same type.
 */
#region

using System.Collections.Generic;

#endregion

namespace VELTATIA.TRS.Pub.Region.Core.Base.WebObjects
{
    public class WebPubMetaData
    {
        public long metadataEntryKey { get; set; }
        public string metadataName { get; set; }
        public string metadataValue { get; set; }
        public string oldMetadataValue { set; get; }
        public string version { get; set; }
        public string description { get; set; }
        public long metadataKey { get; set; }
    }

    public class WebPubMetaDataEntry
    {
        public long MetaDataEntryKey { get; set; }
        public long PublicationKey { get; set; }
        public string MetadataEntryName { set; get; }
        public int status { set; get; }
        public long ParentEntryKey { get; set; }
        public List<WebPubMetaData> WebPubMetadata { get; set; }
        /// <summary>
        /// Because child entries use this same type, entries can nest to any depth.
        /// </summary>
        public List<WebPubMetaDataEntry> MetadataEntries { get; set; }

        /// <summary>
        /// A new entry starts with two empty lists, so items and child entries can be added without
        /// a null check.
        /// </summary>
        public WebPubMetaDataEntry()
        {
            WebPubMetadata = new List<WebPubMetaData>();
            MetadataEntries = new List<WebPubMetaDataEntry>();
        }
    }
}
