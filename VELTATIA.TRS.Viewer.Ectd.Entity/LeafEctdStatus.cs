/*
 * Data-contract leaf statuses with implicit values 0 to 6 in declaration order, so Unlocked is the
 * default.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract]
    public enum LeafEctdStatus
    {
        [EnumMember]
        Unlocked,

        [EnumMember]
        Locked,

        [EnumMember]
        Compiled,

        [EnumMember]
        Finalized,

        [EnumMember]
        Archived,

        [EnumMember]
        Current,

        [EnumMember]
        Amendment
    }
}
