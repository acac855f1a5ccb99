using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.Viewer.UserManagement.Interface
{
    /// <summary>
    /// The administration privilege flags of a user or group for a product (module); isCombined
    /// adds the flags the user holds through its groups.
    /// </summary>
    public interface IUserPrivilegesBusiness
    {
        long GetUserViewerAdminPrivileges(long userKey, long module, bool isCombined);

        long GetUserVELVOVOAdminPrivileges(long userKey, long module, bool isCombined);

        long GetVLMPrivileges(long userKey, long module, bool isCombined);

        bool SaveUserViewerAdminPrivileges(long userKey, long module, long privilegeFlag);

        bool SaveUserVELVOVOAdminPrivileges(long userKey, long module, long privilegeFlag);

        bool SaveVLMPrivileges(long userKey, long module, long privilegeFlag);

        bool HasAdminPrivilege(long userKey, long module, bool isCombined, ViewerAdminPrivileges privilege);

        bool HasISMAdminPrivilege(long userKey, long module, bool isCombined, VELVOVOAdminPrivileges privilege);
    }
}
