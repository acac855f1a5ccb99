/*
 * Wraps one list of Metadata as a group. The list is kept in OrderMetadata order, GroupName
 * derives a kind from the first entry after that ordering, and Match tests whether another list
 * holds the same name and value pairs. IchMetadataGroupList and MetadataFolder use the same
 * ordered MetaList.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract(IsReference = true)]
    public class IchMetadataGroup
    {
        /// <summary>
        /// An empty list gives None before GetGroupName runs.
        /// </summary>
        public IchMetaGroupName GroupName
        {
            get {
                if (MetaList == null || MetaList.Count == 0)
                {
                    return IchMetaGroupName.None;
                }
                return GetGroupName();
            }
        }

        [DataMember]
        public List<Metadata> MetaList {
            get {
                _metaList = Metadata.OrderMetadata(_metaList);
                return _metaList; 
            }
            set { _metaList = value; } 
        }
        private List<Metadata> _metaList = new List<Metadata>();

        public IchMetadataGroup()
        {
            MetaList = new List<Metadata>();
        }

        /// <summary>
        /// Because MetaList is sorted, the first entry is the lowest-ranked ICH name present. A
        /// group holding product-name and substance yields Substance, while one whose first name is
        /// manufacturer or dosageform falls to the default case and yields None.
        /// </summary>
        private IchMetaGroupName GetGroupName()
        {
            IchMetaGroupName metaGroupName = IchMetaGroupName.None;
            Metadata firstMetadata = MetaList.FirstOrDefault(); ;
            {
                if (firstMetadata != null)
                {
                    switch (firstMetadata.Name)
                    {
                        case "substance":
                            metaGroupName = IchMetaGroupName.Substance;
                            break;
                        case "excipient":
                            metaGroupName = IchMetaGroupName.Excipient;
                            break;
                        case "product-name":
                            metaGroupName = IchMetaGroupName.Product;
                            break;
                        case "indication":
                            metaGroupName = IchMetaGroupName.Indication;
                            break;
                        case "novel-excipient":
                            metaGroupName = IchMetaGroupName.NovelExcipient;
                            break;
                        default:
                            break;
                    }
                }
            }
            return metaGroupName;
        }

        /// <summary>
        /// Returns true only when the counts are equal and each entry here has some source entry
        /// with the same Name and Value. Entries are not paired one to one, so a=1, a=1 matches
        /// a=1, b=2. sourceList must not be null.
        /// </summary>
        public bool Match(List<Metadata> sourceList)
        {
            bool isMatch = MetaList.Count == sourceList.Count;
            if (!isMatch)
                return false;
            var unMatchItems = MetaList.Where(tempMetadata => !sourceList.Any(sourceMeta => sourceMeta.Name == tempMetadata.Name &&sourceMeta.Value==tempMetadata.Value ));
            if ( unMatchItems.Count() > 0)
                isMatch = false;
            return isMatch;
        }
    }
}
