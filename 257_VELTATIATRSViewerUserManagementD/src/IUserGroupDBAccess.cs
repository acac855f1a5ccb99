using System.Collections.Generic;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface
{
    public interface IUserGroupDBAccess
    {
        List<TrsVwrUser> GetUsers(bool includeInactive);

        IUserGroup GetUserGroup(long userGroupKey);

        List<TrsVwrGroup> GetGroupsOfUser(long userKey);

        List<TrsVwrUser> GetUsersOfGroup(long groupKey);

        List<UserPreference> GetUserPreferences(long userKey);

        /// <summary>Updates the user's preference of that name, or adds it; the stored row's key.</summary>
        long SaveUserPreference(UserPreference userPreference);
    }
}
