using System;
using System.Collections.Generic;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    /// <summary>
    /// Add common logic here and add to ClientRegionalMetadata setup in service adapter    
    /// </summary>
    public class CommonLogic : CommonLogicBase
    {
        [Dependency]
        public Func<IMetaDataEntry> CreateMetaDataEntry { get; set; }

        [Dependency]
        public Func<IPublicationMetaData> GetPublicationMetaData { get; set; }

        /// <summary>
        /// Adds a metadata entry named entryName below parentEntry (a root entry when there is no
        /// parent), holding one metadata per name and value in their order, and saves it with its
        /// metadata. The entry takes its parent's category (regional for a root) and goes after the
        /// parent's other children.
        /// </summary>
        public IMetaDataEntry AddNewRegionalMetadata(IMetaDataEntry parentEntry, string entryName, IDictionary<string, string> metadataValues, IPublication publication)
        {
            IMetaDataEntry entry = CreateMetaDataEntry();
            entry.Publication = publication;
            entry.ParentEntry = parentEntry;
            entry.Category = parentEntry != null ? parentEntry.Category : PublicationMetadataCategory.REGIONAL;
            entry.Name = entryName;
            entry.SortOrder = parentEntry != null ? parentEntry.ChildEntries.Count + 1 : 1;

            entry.MetaDataCollection = new List<IPublicationMetaData>();
            long order = 1;
            foreach (var pair in metadataValues)
            {
                IPublicationMetaData md = GetPublicationMetaData();
                md.Name = pair.Key;
                md.Value = pair.Value;
                md.SortOrder = order++;
                entry.MetaDataCollection.Add(md);
            }

            // The entry row is inserted first; its metadata rows follow with the new key.
            entry.InsertDb();

            if (parentEntry != null)
                parentEntry.ChildEntries.Add(entry);
            if (entry.Category == PublicationMetadataCategory.REGIONAL && publication != null)
                publication.RegionalMetaDataEntries.Add(entry);
            return entry;
        }

        /// <summary>
        /// Saves newValue as the value of md; a value that differs only in letter case is not
        /// saved. Without md, a new metadata named dataName is added to mdEntry at the given order.
        /// </summary>
        public void SaveMetadata(IPublicationMetaData md, IMetaDataEntry mdEntry, string newValue, string dataName, long order)
        {
            if (md != null)
            {
                if (string.Compare(md.Value, newValue, StringComparison.OrdinalIgnoreCase) == 0)
                    return;

                md.Value = newValue;
                md.UpdateDb();
            }
            else
            {
                md = GetPublicationMetaData();
                md.MetaDataEntry = mdEntry;
                md.Name = dataName;
                md.Value = newValue;
                md.SortOrder = order;
                md.InsertDb();

                mdEntry.MetaDataCollection.Add(md);
            }
        }
    }
}
