using System.Linq;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;

namespace VELTATIA.TRS.Viewer.UserManagement.Logic
{
    /// <summary>
    /// Administration privileges are ACL entries on the module (product key) under an object type
    /// a kind: the viewer's (Administration; the VLM privileges are the viewer's of the VLM
    /// section's module) and the platform's (its product type, 17, the rows the platform's own
    /// administration reads). A user's flags combined with those of the user's groups are the
    /// bitwise OR of all of them.
    /// </summary>
    public class UserPrivilegesBusiness : IUserPrivilegesBusiness
    {
        private const long ViewerAdmin = (long)ObjectType.Administration, PlatformAdmin = 17;
        private readonly IAclEntryDBAccess _aclEntryDBAccess;

        public UserPrivilegesBusiness(IAclEntryDBAccess aclEntryDBAccess)
        {
            _aclEntryDBAccess = aclEntryDBAccess;
        }

        public long GetUserViewerAdminPrivileges(long userKey, long module, bool isCombined)
        {
            return GetFlags(userKey, module, ViewerAdmin, isCombined);
        }

        public long GetUserVELVOVOAdminPrivileges(long userKey, long module, bool isCombined)
        {
            return GetFlags(userKey, module, PlatformAdmin, isCombined);
        }

        public long GetVLMPrivileges(long userKey, long module, bool isCombined)
        {
            return GetUserViewerAdminPrivileges(userKey, module, isCombined);
        }

        public bool SaveUserViewerAdminPrivileges(long userKey, long module, long privilegeFlag)
        {
            return _aclEntryDBAccess.SaveUserViewerAdminPrivileges(userKey, module, privilegeFlag);
        }

        public bool SaveUserVELVOVOAdminPrivileges(long userKey, long module, long privilegeFlag)
        {
            return _aclEntryDBAccess.SaveAclEntry(userKey, module, PlatformAdmin, privilegeFlag);
        }

        public bool SaveVLMPrivileges(long userKey, long module, long privilegeFlag)
        {
            return SaveUserViewerAdminPrivileges(userKey, module, privilegeFlag);
        }

        /// <summary>True when the user holds every flag of the privilege.</summary>
        public bool HasAdminPrivilege(long userKey, long module, bool isCombined, ViewerAdminPrivileges privilege)
        {
            return privilege != ViewerAdminPrivileges.None && (GetUserViewerAdminPrivileges(userKey, module, isCombined) & (long)privilege) == (long)privilege;
        }

        public bool HasISMAdminPrivilege(long userKey, long module, bool isCombined, VELVOVOAdminPrivileges privilege)
        {
            return privilege != VELVOVOAdminPrivileges.None && (GetUserVELVOVOAdminPrivileges(userKey, module, isCombined) & (long)privilege) == (long)privilege;
        }

        private long GetFlags(long userKey, long module, long objectType, bool isCombined)
        {
            return (_aclEntryDBAccess.GetAclEntries(userKey, objectType, isCombined) ?? new System.Collections.Generic.List<ObjectAccess>())
                .Where(a => a.ObjectKey == module)
                .Aggregate(0L, (flags, a) => flags | a.Privilege);
        }
    }
}
