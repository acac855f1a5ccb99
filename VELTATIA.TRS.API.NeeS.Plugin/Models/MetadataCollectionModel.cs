/*
 * Copies a metadata entry's keys, name, category and visible metadata into a read-only model when
 * it is constructed.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    /// <summary>
    /// A publication's metadata entry with its metadata, in their sort order.
    /// </summary>
    public class MetadataCollectionModel : IMetadataCollection
    {
        public MetadataCollectionModel(IMetaDataEntry entry)
        {
            EntryKey = entry.ID;
            // An entry with no parent gets 0 as its parent key.
            ParentEntryKey = entry.ParentEntry?.ID ?? 0;
            Name = entry.Name;
            Category = entry.Category.ToString();
            // A null collection leaves Metadata empty, not null.
            if (entry.MetaDataCollection != null)
            {
                foreach (IPublicationMetaData metadata in entry.MetaDataCollection)
                {
                    // Hidden items are dropped. A repeated name keeps the last value, so items
                    // "Title"="A" then "Title"="B" give "B".
                    if (!metadata.IsHidden)
                        Metadata[metadata.Name] = metadata.Value;
                }
            }
        }

        public long EntryKey { get; }
        public long ParentEntryKey { get; }
        public string Name { get; }
        public string Category { get; }
        public IDictionary<string, string> Metadata { get; } = new Dictionary<string, string>();
    }
}
