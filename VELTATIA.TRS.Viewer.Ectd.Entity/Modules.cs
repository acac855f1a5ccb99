/*
 * Data-contract module numbers. Unknown is 0 and the default, so M1 through M5 take the values 1
 * to 5.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract]
    public enum Modules
    {
        [EnumMember]
        Unknown,

        [EnumMember]
        M1,

        [EnumMember]
        M2,

        [EnumMember]
        M3,

        [EnumMember]
        M4,

        [EnumMember]
        M5
    }
}
