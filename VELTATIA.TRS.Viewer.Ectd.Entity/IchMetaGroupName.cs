/*
 * Data-contract ICH metadata groups with fixed values 0 to 5. None is 5, so an unset value reads
 * as Substance.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract]
    public enum IchMetaGroupName
    {
        [EnumMember]
        Substance = 0,

        [EnumMember]
        Product = 1,

        [EnumMember]
        Excipient = 2,

        [EnumMember]
        Indication = 3,

        [EnumMember]
        NovelExcipient = 4,
        
        [EnumMember]
        None=5

    }
}
