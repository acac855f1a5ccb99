/*
 * Two flag sets, serialized as data contracts, select how file and folder names are compared for
 * duplicates. None is the empty set.
 */
using System;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    [DataContract]
    [Flags]
    public enum FileNameDuplicationCheck
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Name = 1,
        [EnumMember]
        NameAndContentType = 2,
        [EnumMember]
        CaseInsensitive = 4,
        [EnumMember]
        IncludeFolder = 8,
        /// <summary>
        /// AllCheck is 2|4|8, so it leaves out the Name bit (1), and testing it for Name finds that
        /// bit unset.
        /// </summary>
        [EnumMember]
        AllCheck = 14
    }

    [DataContract]
    [Flags]
    public enum FolderNameDuplicationCheck
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        Name = 1,
        [EnumMember]
        NameAndContentType = 2,
        [EnumMember]
        CaseInsensitive = 4,
        [EnumMember]
        IncludeFile = 8,
        [EnumMember]
        AllCheck = 14
    }
}
