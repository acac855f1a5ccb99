/*
 * A data-contract record of eleven string ICH metadata fields, each a DataMember, which Dossier
 * carries in its IchMetadata property. Unlike the empty collections in IchMetaDataInfoModel, every
 * field here defaults to null, so readers must expect null for any unset value.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    [DataContract]
    public class IchMetadata
    {
        [DataMember]
        public string Substance { get; set; }
        [DataMember]
        public string Manufacturer { get; set; }
        [DataMember]
        public string Product { get; set; }
        [DataMember]
        public string DosageForm { get; set; }
        [DataMember]
        public string Excipient { get; set; }
        [DataMember]
        public string Indication { get; set; }
        [DataMember]
        public string NovelExcipient { get; set; }
        [DataMember]
        public string Container { get; set; }
        [DataMember]
        public string Facility { get; set; }
        [DataMember]
        public string Component { get; set; }
        [DataMember]
        public string Descriptor { get; set; }
    }
}
