using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    [DataContract]
    public enum NextVersion
    {
        [EnumMember]
        Same = 0,
        [EnumMember]
        Minor = 1,
        [EnumMember]
        Major = 2,
        [EnumMember]
        NoCheckin = 3,
        /// <summary>Other names of Minor and Same.</summary>
        MinorVersion = Minor,
        NoVersionChange = Same,
        Current = Same
    }
}
