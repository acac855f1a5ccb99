using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    /// <summary>
    /// Values travel over WCF, so renaming a member breaks clients; Infomration must stay spelled
    /// as is.
    /// </summary>
    [DataContract]
    public enum EctdProcessMode
    {
        [EnumMember]
        Metadata,

        [EnumMember]
        MetadataAndContent,

        [EnumMember]
        Infomration,

        [EnumMember]
        GetLeaf,

        [EnumMember]
        KeyReferences,

    }
}
