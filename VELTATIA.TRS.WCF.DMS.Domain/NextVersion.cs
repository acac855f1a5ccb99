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
        /// <summary>Keeps the version, but may replace the content of a document that is not new.</summary>
        [EnumMember]
        OverrideAndNewVersion = 4,
        /// <summary>Other names of Same: the first content of a new document, a rendition added to the current version, a replaced version.</summary>
        Initial = Same,
        None = Same,
        Current = Same,
        Replaced = Same,
        NewVersion = Same,
        /// <summary>Other names of Minor and Major.</summary>
        New = Minor,
        NextMinor = Minor,
        AsMajor = Major
    }
}
