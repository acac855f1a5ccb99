/*
 * A list of metadata groups whose Add skips any group whose content matches one already held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [CollectionDataContract(Name = "IchMetadataGroupList", ItemName = "IchMetadataGroup", IsReference = true)]
    public class IchMetadataGroupList:List<IchMetadataGroup> 
    {
        /// <summary>
        /// This hides List.Add rather than overriding it, so the check is bypassed by calls through
        /// a base or interface reference and by AddRange or Insert. A group counts as existing when
        /// GroupName and count agree and every held entry has an entry with the same name and value
        /// in the new group.
        /// </summary>
        public new void Add(IchMetadataGroup metadataGroup)
        {
            bool alreadyExists = false;
            foreach (IchMetadataGroup existGroup in this)
            {
                if (existGroup.GroupName != metadataGroup.GroupName || existGroup.MetaList.Count != metadataGroup.MetaList.Count)
                    continue;
                
                bool same = true;
                foreach (Metadata existMetadata in existGroup.MetaList)
                {
                    if (!metadataGroup.MetaList.Any(metadata => metadata.Name == existMetadata.Name && metadata.Value == existMetadata.Value))
                    {
                        same = false;
                    }
                }
                if (!same)
                    continue;
                else
                    alreadyExists = true;
            }
            if (!alreadyExists)
                base.Add(metadataGroup);
        }
    }
}
