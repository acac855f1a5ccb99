using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface
{
    /// <summary>The access control entries: privileges of users and groups on objects.</summary>
    public interface IAclEntryDBAccess
    {
        /// <summary>
        /// The entries of the user on objects of this type (every type when objectType is null);
        /// with isCombined also the entries of the groups the user belongs to.
        /// </summary>
        List<ObjectAccess> GetAclEntries(long userKey, long? objectType, bool isCombined);

        /// <summary>
        /// Sets the user's privilege on the object: the user's entry on it is updated, or added
        /// when there is none. False when no row was written.
        /// </summary>
        bool SaveAclEntry(long userKey, long objectKey, long objectType, long privilege);

        /// <summary>Sets the user's viewer administration privileges on the module (product key).</summary>
        bool SaveUserViewerAdminPrivileges(long userKey, long module, long privilegeFlag) => SaveAclEntry(userKey, module, (long)ObjectType.Administration, privilegeFlag);

        /// <summary>Removes the entry with the key; the number of entries removed.</summary>
        int DeleteAclEntry(long aclEntryKey);

        /// <summary>
        /// Removes every user's and group's grant of the kind on the object (a deleted submission,
        /// say). The number of entries removed.
        /// </summary>
        int RevokeUserGrantAccess(long objectKey, ObjectType objectType, int permissionType);
    }
}
