using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.Viewer.UserManagement.Interface
{
    public interface IUserGroupBusiness
    {
        IUserGroup GetUserGroup(long userGroupKey);

        /// <summary>Every user, inactive ones too; the deleted ones only when asked.</summary>
        List<TrsVwrUser> GetAllUser(bool includeDeletedUsers);

        List<TrsVwrGroup> GetAllGroup();

        /// <summary>The user (not deleted) of that login name; null when there is none.</summary>
        TrsVwrUser GetUserbyName(string userName);

        /// <summary>The groups whose name holds the text.</summary>
        List<TrsVwrGroup> SearchGroupbyName(string groupName);

        /// <summary>The new user's key; 0 when the name is empty or taken.</summary>
        long AddUser(TrsVwrUser user);

        /// <summary>Updates the user of that login name; false when there is none.</summary>
        bool UpdateUser(TrsVwrUser user);

        /// <summary>The new group's key; 0 when the name is empty or taken.</summary>
        long AddGroup(TrsVwrGroup group);

        /// <summary>Updates the group of that name; false when there is none.</summary>
        bool UpdateGroup(TrsVwrGroup group);

        /// <summary>Removes the account when it is a user (ObjectType.User) or group (ObjectType.Group) as told.</summary>
        bool RemoveUserGroupByKeyAndUserType(long userGroupKey, ObjectType userType);

        /// <summary>Removes the user or group; a system account or one that is not there is not removed.</summary>
        bool RemoveUserGroup(long userGroupKey);

        bool AddGroup2User(long userKey, List<long> groupKeys);

        bool AddUser2Group(long groupKey, List<long> userKeys);

        bool RemoveGroupFromUser(long userKey, List<long> groupKeys);

        bool RemoveUserFromGroup(long groupKey, List<long> userKeys);

        bool IsUserInAdminGroup(long userKey);

        /// <summary>The active users granted the viewer (and, when included, ISM).</summary>
        List<TrsVwrUser> GetActiveUsers(bool isIncludedISM, bool isCombined);

        /// <summary>The active users granted the product (and, when included, ISM).</summary>
        List<TrsVwrUser> GetActiveUsersByProductKey(bool isIncludedISM, bool isCombined, int productKey);

        /// <summary>A user that is there, not deleted and not inactive.</summary>
        bool IsActiveUser(long userKey);

        /// <summary>An active user granted the product, by its own grant or an active group's.</summary>
        bool IsActiveUserByProductKey(long userKey, int productKey);

        bool IsActiveGroup(long groupKey);

        bool IsActiveGroupByProductKey(long groupKey, int productKey);

        List<TrsVwrGroup> GetGroupofUser(long userKey);

        List<TrsVwrUser> GetUserofGroup(long groupKey);

        List<UserPreference> GetUserPreferences(long userKey);

        /// <summary>The user's preference of that name; null when there is none.</summary>
        UserPreference GetUserPreferencesByconfigName(long userKey, string configName);

        /// <summary>Saves each preference; the returned ones carry their stored Id (0 or less when not saved).</summary>
        List<UserPreference> SaveUserPreferences(List<UserPreference> preferences);
    }
}
