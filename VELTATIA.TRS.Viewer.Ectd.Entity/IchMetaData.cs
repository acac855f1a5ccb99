/*
 * Collects metadata lists by kind: substance, product, indication, novel excipient and appendix,
 * plus generic Metadata lists for facility, container, descriptor and component. The constructor
 * creates every list empty, so callers may add or iterate without null checks. FindProductMetaData
 * searches only the product list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract(IsReference = true)]
    public class ICHMetaData
    {
        [DataMember]
        public List<SubstanceMetaData> SubstanceMDList { get; set; }
        [DataMember]
        public List<ProductMetaData> ProductMDList { get; set; }
        [DataMember]
        public List<IndicationMetaData> IndicationMDList { get; set; }
        [DataMember]
        public List<NovelExcipientMetaData> NovelExcipientMDList { get; set; }
        [DataMember]
        public List<AppendixMetadata> AppendixMDList { get; set; }
        [DataMember]
        public List<Metadata> FacilityMDList { get; set; }
        [DataMember]
        public List<Metadata> ContainerMDList { get; set; }
        [DataMember]
        public List<Metadata> DescriptorMDList { get; set; }
        [DataMember]
        public List<Metadata> ComponentMDList { set; get; }

        public ICHMetaData()
        {
            SubstanceMDList = new List<SubstanceMetaData>();
            ProductMDList = new List<ProductMetaData>();
            IndicationMDList = new List<IndicationMetaData>();
            NovelExcipientMDList = new List<NovelExcipientMetaData>();
            AppendixMDList = new List<AppendixMetadata>();
            FacilityMDList = new List<Metadata>();
            ContainerMDList = new List<Metadata>();
            DescriptorMDList = new List<Metadata>();
            ComponentMDList = new List<Metadata>();
        }

        /// <summary>
        /// Linear scan that returns the first product entry whose Product, DosageForm and
        /// Manufacturer all equal the arguments by string ==. It returns null when nothing matches
        /// or the list is empty, so callers must check the result.
        /// </summary>
        public ProductMetaData FindProductMetaData( string product, string dosageForm, string manufacturer)
        {
            foreach (var productMetaData in ProductMDList)
            {
                if (productMetaData.Product == product && productMetaData.DosageForm == dosageForm && productMetaData.Manufacturer==manufacturer)
                    return productMetaData;
            }
            return null;
        }
    }
}
