using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;

namespace VELTATIA.TRS.Viewer.UserManagement.Logic
{
    /// <summary>The platform's users and groups as the viewer sees them, and the users' preferences.</summary>
    public class UserGroupBusiness : IUserGroupBusiness
    {
        private readonly IUserGroupDBAccess _userGroupDBAccess;

        public UserGroupBusiness(IUserGroupDBAccess userGroupDBAccess)
        {
            _userGroupDBAccess = userGroupDBAccess;
        }

        public IUserGroup GetUserGroup(long userGroupKey)
        {
            return _userGroupDBAccess.GetUserGroup(userGroupKey);
        }

        public List<TrsVwrGroup> GetGroupofUser(long userKey)
        {
            return _userGroupDBAccess.GetGroupsOfUser(userKey);
        }

        public List<TrsVwrUser> GetUserofGroup(long groupKey)
        {
            return _userGroupDBAccess.GetUsersOfGroup(groupKey);
        }

        public List<UserPreference> GetUserPreferences(long userKey)
        {
            return _userGroupDBAccess.GetUserPreferences(userKey);
        }

        public List<UserPreference> SaveUserPreferences(List<UserPreference> preferences)
        {
            foreach (var preference in preferences ?? Enumerable.Empty<UserPreference>())
            {
                preference.Id = string.IsNullOrEmpty(preference.ConfigName) ? 0 : _userGroupDBAccess.SaveUserPreference(preference);
            }
            return preferences;
        }
    }
}
