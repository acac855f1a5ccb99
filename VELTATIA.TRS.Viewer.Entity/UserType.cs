using System;
using System.Linq;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Entity
{
    /// <summary>
    /// Type of user
    /// </summary>
    [DataContract]
    public enum UserType
    {
        /// <summary>
        /// Default type
        /// </summary>
        [EnumMember]
        Default = 0,
        /// <summary>
        /// User (was created on Atlas DB)
        /// </summary>
        [EnumMember]
        DBUser = 1,
        /// <summary>
        /// Local user (was created from user management in system)
        /// </summary>
        [EnumMember]
        LocalUser = 2,
        /// <summary>
        /// Was created on active directory
        /// </summary>
        [EnumMember]
        Windows = 3,
        /// <summary>
        /// Plugin User 
        /// </summary>
        [EnumMember]
        User = 4,
        /// <summary>
        /// Plugin Group.
        /// </summary>
        [EnumMember]
        Group = 5,
        [EnumMember]
        Domain = 6,
        [EnumMember]
        WindowAdUser = 7
    }
}
