/*
 * Declares the service through which callers reach user and group lookups, DMS user mappings,
 * preferences, access checks and administration privileges. Privilege sets travel as long bit
 * flags, tested with HasAdminPrivilege against single ViewerAdminPrivileges members, and
 * LoadPrivileges turns a flag value into a Privileges object for the given enum type.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.Viewer.UserManagement.Service.Contract
{
    public interface IUserManagementService
    {
        List<TrsVwrUser> GetAllUser(bool includeInactive);

        TrsVwrUser GetUserByName(string userName);

        IUserGroup GetUserGroup(long userGroupKey);

        List<TrsVwrGroup> GetGroupofUser(long userKey);

        List<TrsVwrUser> GetUserofGroup(long groupKey);

        List<UserMapping> GetUserMappings(long userGroupKey);

        bool IsDeActiveUser(long userKey);

        bool IsUserInAdminGroup(long userKey);

        bool HasAccessRightToDossier(long userKey, long dossierKey);

        long GetUserViewerAdminPrivileges(long userKey, long module, bool isCombined);

        long GetUserVELVOVOAdminPrivileges(long userKey, long module, bool isCombined);

        bool HasAdminPrivilege(long userKey, long module, bool isCombined, ViewerAdminPrivileges privilege);

        bool HasISMAdminPrivilege(long userKey, long module, bool isCombined, VELVOVOAdminPrivileges privilege);

        Privileges LoadPrivileges(System.Type privilegeType, long privilegeFlag);

        UserPreference GetUserPreference(long userKey, string configName);

        List<UserPreference> GetUserPreferences(long userKey);

        long SaveUserPreference(UserPreference userPreference);

        /// <summary>
        /// Declared void, so callers get no sign of whether the grant was saved, unlike
        /// GrantedObjectBusiness.SaveViewerAccessPrivilege, which returns bool.
        /// </summary>
        void SaveViewerAccessPrivilege(long objectKey, ObjectType objectType, long userKey, long privilegeFlag);

        void RevokeSubmissionPrivileges(Submission submission);
    }
}
