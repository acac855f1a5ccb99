/*
 * Classifies leaves as a data contract enum with fixed numbers 0 to 5.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    /// <summary>
    /// Explicit numbers keep stored values stable.
    /// </summary>
    [DataContract]
    public enum LeafTypes
    {
        [EnumMember]
        Document=0,

        [EnumMember]
        Study=1,

        [EnumMember]
        DocContent=2,

        [EnumMember]
        Label=3,

        [EnumMember]
        PlaceHolder=4,
        /// <summary>
        /// Leaf = 5 is last; add new members after it.
        /// </summary>
        [EnumMember]
        Leaf = 5
    }
}
