/*
 * Folder fields as single bits in a uint, serialized as a data contract, so callers combine fields
 * with bitwise OR and test each one with AND.
 */
using System;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    [DataContract]
    [Flags]
    public enum DmsFolderInfoFields : uint
    {
        [EnumMember]
        ObjectID = 1,
        [EnumMember]
        Name = 2,
        [EnumMember]
        CreationTime = 4,
        [EnumMember]
        LastWriteTime = 8,
        [EnumMember]
        FullNames = 16,
        [EnumMember]
        NativeType = 32,
        [EnumMember]
        Attributes = 64,
        [EnumMember]
        Volume = 128,
        /// <summary>
        /// The values jump from bit 7 (128) to bit 27, so bits 8 to 26 name no field.
        /// </summary>
        [EnumMember]
        ParentObjectID = 134217728,
        [EnumMember]
        HasVersions = 268435456,
        [EnumMember]
        HasCurrentVersions = 536870912,
        [EnumMember]
        HasFolders = 1073741824,
        [EnumMember]
        FolderInfos = 2147483648,
        /// <summary>
        /// All sets every one of the 32 bits, including those that no member names.
        /// </summary>
        [EnumMember]
        All = 4294967295,
    }
}
