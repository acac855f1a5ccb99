using System;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain {

    /// <summary>
    /// Defines the comparison operators for specifying how an attribute should be compared with a value.
    /// </summary>
    [DataContract]
    public enum ComparisonOperator {
        /// <summary>
        /// =
        /// </summary>
        [EnumMember]
        Eq,
        /// <summary>
        /// &gt;
        /// </summary>
        [EnumMember]
        Gt,
        /// <summary>
        /// &gt;=
        /// </summary>
        [EnumMember]
        Ge,
        /// <summary>
        /// &lt;
        /// </summary>
        [EnumMember]
        Lt,
        /// <summary>
        /// &lt;=
        /// </summary>
        [EnumMember]
        Le,
        /// <summary>
        /// !
        /// </summary>
        [EnumMember]
        Ne,
        /// <summary>
        /// contains
        /// </summary>
        [EnumMember]
        Cnt,
        /// <summary>
        /// !contains
        /// </summary>
        [EnumMember]
        Ncnt
    }

    /// <summary>
    /// The way the objects and version should be retrived during a query.
    /// </summary>
    [DataContract]
    public enum DisplayMode
    {
        /// <summary>
        /// Only the current version, only its primary rendition.
        /// </summary>
        [EnumMember]
        ShowCurrentVersion,
        /// <summary>
        /// Current version with every rendition.
        /// </summary>
        [EnumMember]
        ShowCurrentVersionAndRenditions,
        /// <summary>
        /// Every version, primary rendition each.
        /// </summary>
        [EnumMember]
        ShowAllVersions,
        /// <summary>
        /// Every version with every rendition.
        /// </summary>
        [EnumMember]
        ShowAllVersionsAndRenditions,
        /// <summary>
        /// Current version, PDF rendition only.
        /// </summary>
        [EnumMember]
        ShowCurrentPdfRendition,
        /// <summary>
        /// Every version, PDF rendition only.
        /// </summary>
        [EnumMember]
        ShowAllPdfVersions
    };

    /// <summary>
    /// Defines the fields returned by DmsVolume.SearchDocuments, DmsVolume.SearchFolders and DmsVolume.GetDocuments
    /// </summary>
    [Flags, DataContract]
    public enum DmsDocumentInfoFields : uint {
        /// <summary>
        /// The values are bits meant to be combined, e.g. ObjectID | Name = 0x3. Object fields sit
        /// in the low word, document fields from 0x10000 up.
        /// </summary>
        [EnumMember]
        ObjectID = 0x00000001,
        [EnumMember]
        Name = 0x00000002,
        [EnumMember]
        CreationTime = 0x00000004,
        [EnumMember]
        LastWriteTime = 0x00000008,
        [EnumMember]
        FullNames = 0x00000010,
        [EnumMember]
        NativeType = 0x00000020,
        [EnumMember]
        Attributes = 0x00000040,
        [EnumMember]
        Volume = 0x00000080,
        [EnumMember]
        GlobalID = 0x00000100,
        [EnumMember]
        GlobalVersionID = 0x00000200,
        /// <summary>
        /// Document-specific fields start at bit 16, leaving the bits from 0x400 to 0x8000 unused.
        /// </summary>
        [EnumMember]
        ContentType = 0x00010000,
        [EnumMember]
        Length = 0x00020000,
        [EnumMember]
        InitialID = 0x00040000,
        [EnumMember]
        DosExtension = 0x00080000,
        [EnumMember]
        IsCompound = 0x00100000,
        [EnumMember]
        Labels = 0x00200000,
        /// <summary>
        /// Sets all 32 bits, so it also covers flags not yet defined; removing single flags from
        /// All still keeps those unused bits set.
        /// </summary>
        [EnumMember]
        All = 0xFFFFFFFF
    };
}
