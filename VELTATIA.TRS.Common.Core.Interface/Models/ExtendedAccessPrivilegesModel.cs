/*
 * Holds extended access entries in two arrays, one for leaf members and one for folder members,
 * each pairing a string key with an ExtendedAccessValueEnum value.
 */
using VELTATIA.TRS.Common.Core.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Interface.Models
{
    public class ExtendedAccessPrivilegesModel
    {
        public ExtendedAccessMemberModel[] LeafMember { get; set; }
        public ExtendedAccessMemberModel[] FolderMember { get; set; }
    }
    public class ExtendedAccessMemberModel
    {
        public string Key { get; set; }
        public ExtendedAccessValueEnum Value { get; set; } // 'show' | 'hide'
    }
}
