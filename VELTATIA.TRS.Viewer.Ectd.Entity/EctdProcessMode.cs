/*
 * Defines the processing modes as a data contract enum. Every member carries EnumMember, and none
 * has an explicit number, so each value follows declaration order starting at Metadata = 0.
 */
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

        [EnumMember]
        Absolute,

        [EnumMember]
        All,

        [EnumMember]
        Checkout,

        [EnumMember]
        DocTOC,

        [EnumMember]
        FetchLeafInMemory,

        [EnumMember]
        Full,

        [EnumMember]
        GetFromCache,

        [EnumMember]
        GetFromCacheUpdateDB,

        [EnumMember]
        GetFromDbToCache,

        [EnumMember]
        GroundInformation,

        /// <summary>
        /// Information (15) is a separate member from Infomration (2), so the two are not
        /// interchangeable.
        /// </summary>
        [EnumMember]
        Information,

        [EnumMember]
        LoadXml,

        [EnumMember]
        NewDossier,

        [EnumMember]
        NodePage,

        [EnumMember]
        Normal,

        [EnumMember]
        ParseContent,

        [EnumMember]
        Partial,

        [EnumMember]
        RefreshCache,

        [EnumMember]
        Region,

        /// <summary>
        /// Regional (24) and Region (23) are distinct members with different values.
        /// </summary>
        [EnumMember]
        Regional,

        [EnumMember]
        RegionalWithoutAllLeafs,

        [EnumMember]
        RemoveFileData,

        [EnumMember]
        Search,

        [EnumMember]
        Submission,

        [EnumMember]
        SummaryTOC,

        [EnumMember]
        View,

        /// <summary>
        /// XmlDocumentBuild is 31; adding new members after it keeps every existing numeric value
        /// unchanged.
        /// </summary>
        [EnumMember]
        XmlDocumentBuild
    }
}
