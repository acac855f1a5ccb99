/*
 * One name and value pair of metadata with an unserialized sequence number; OrderMetadata gives
 * lists a stable display order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract(IsReference = true)]
    public class Metadata
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Value { get; set; }
        public string SequenceNumber { get; set; }

        /// <summary>
        /// Builds a rank list of the seven ICH names followed by every input name sorted with the
        /// default string comparer, then orders entries by the first position of their name; the
        /// sort is stable and returns a new list. Example: zeta, substance, alpha rank 9, 0 and 7,
        /// giving substance, alpha, zeta.
        /// </summary>
        public static List<Metadata> OrderMetadata(List<Metadata> metadataList)
        {
            List<Metadata> resultList = new List<Metadata>();
           // sort the metadata from ich standard to public
            List<string> listMetaData = new List<string>() { "substance", "manufacturer", "product-name", "dosageform", "excipient", "novel-excipient", "indication" };
            List<string> publicMetaDataList = metadataList.Select(item => item.Name).ToList();
            publicMetaDataList.Sort();//sort by string
            listMetaData.AddRange(publicMetaDataList);
            resultList = metadataList.OrderBy(x =>
            {
                int indexNo = listMetaData.IndexOf(x.Name);
                if (indexNo == -1)
                    indexNo = int.MaxValue ;//for old data compatible
                return indexNo;
            }).ToList();
            return resultList;
        }
    }
}
