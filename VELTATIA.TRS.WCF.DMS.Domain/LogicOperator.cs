/*
 * Data-contract enum of three values, each marked as a serializable member.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    [DataContract]
    public enum LogicOperator
    {
        [EnumMember]
        And,
        [EnumMember]
        Or,
        [EnumMember]
        None
    }
}
