/*
 * Bit flags that can be combined: ForceChangePassword (16) plus Deactivated (256) gives 272, and
 * None (0) means no flag is set.
 */
using System;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Entity
{
    [DataContract]
    [Flags]
    public enum SecurityStatus
    {
        [EnumMember]
        None = 0,
        [EnumMember]
        ForceChangePassword = 16,
        [EnumMember]
        PasswordNeverExpires = 32,
        [EnumMember]
        Deactivated = 256
    }
}
