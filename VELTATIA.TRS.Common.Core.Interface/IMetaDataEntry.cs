using System;
using System.Collections.Generic;

using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Publication metadata entry; entries nest through ParentEntry and ChildEntries to form a
    /// tree.
    /// </summary>
    public interface IMetaDataEntry : INamedObject, IWCFObject<IpubMetadataentRy>
    {
        /// <summary>
        /// Groups entries by category.
        /// </summary>
        PublicationMetadataCategory Category { get; set; }
        IList<IMetaDataEntry> ChildEntries { get; set; }
        IMetaDataEntry ParentEntry { get; set; }

        /// <summary>
        /// Double, so entries can be placed between neighbours without renumbering.
        /// </summary>
        double SortOrder { get; set; }

        IPublication Publication { get; set; }

        // return all publication meta data attributes
        IList<IPublicationMetaData> MetaDataCollection { get; set; }

        /// <summary>
        /// Entry with the given id.
        /// </summary>
        IMetaDataEntry GetMetaDataEntry(long mdEntryId);

        // return all the leaf nodes
        String[] GetMetadataValue();

        // return all the leaf nodes with the specified name
        String[] GetMetadataValue(string metaname);

        // return all the leaf nodes with the specified name whichs parent node must be entryname
        String[] GetChildMetadataValue(string entryName);

        // return all the leaf nodes with the specified name whichs parent node must be entryname
        String[] GetChildMetadataValue(string entryName, string metaname);

        /// <summary>
        /// Deletes this entry.
        /// </summary>
        void DeleteEntry();
    }
}
