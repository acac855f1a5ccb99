using System.Collections.Generic;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.Viewer.UserManagement.Interface
{
    public interface IUserGroupBusiness
    {
        IUserGroup GetUserGroup(long userGroupKey);

        List<TrsVwrGroup> GetGroupofUser(long userKey);

        List<TrsVwrUser> GetUserofGroup(long groupKey);

        List<UserPreference> GetUserPreferences(long userKey);

        /// <summary>Saves each preference; the returned ones carry their stored Id (0 or less when not saved).</summary>
        List<UserPreference> SaveUserPreferences(List<UserPreference> preferences);
    }
}
