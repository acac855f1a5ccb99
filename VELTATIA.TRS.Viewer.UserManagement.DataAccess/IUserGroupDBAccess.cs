using System.Collections.Generic;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface
{
    public interface IUserGroupDBAccess
    {
        List<TrsVwrUser> GetUsers(bool includeInactive);

        /// <summary>Every user, inactive ones too; the deleted ones only when asked.</summary>
        List<TrsVwrUser> GetAllUsers(bool includeDeleted);

        /// <summary>The groups (not deleted) whose name holds the text; every group for an empty text.</summary>
        List<TrsVwrGroup> GetGroups(string nameContains);

        /// <summary>Adds the user or group row (with the user's encrypted passwords); the new key.</summary>
        long AddUserGroup(IUserGroup userGroup, string encryptedPasswords);

        /// <summary>
        /// Updates the user or group (not deleted) of that name and type; the user's passwords only
        /// when given. The number of rows updated.
        /// </summary>
        int UpdateUserGroup(IUserGroup userGroup, string encryptedPasswords);

        /// <summary>Marks the user or group deleted and drops its memberships; the number of rows marked.</summary>
        int DeleteUserGroup(long userGroupKey);

        /// <summary>Puts the user into the group unless it is there; the number of links added.</summary>
        int AddMember(long groupKey, long userKey);

        /// <summary>Takes the user out of the group; the number of links removed.</summary>
        int RemoveMember(long groupKey, long userKey);

        /// <summary>
        /// The active users holding a grant of one of the products; with isCombined also those whose
        /// active group holds one.
        /// </summary>
        List<TrsVwrUser> GetActiveUsersOfProducts(List<long> productKeys, bool isCombined);

        /// <summary>Whether the user or group, or (isCombined) one of its active groups, holds a grant of the product.</summary>
        bool HasProductGrant(long userGroupKey, long productKey, bool isCombined);

        IUserGroup GetUserGroup(long userGroupKey);

        List<TrsVwrGroup> GetGroupsOfUser(long userKey);

        List<TrsVwrUser> GetUsersOfGroup(long groupKey);

        List<UserPreference> GetUserPreferences(long userKey);

        /// <summary>Updates the user's preference of that name, or adds it; the stored row's key.</summary>
        long SaveUserPreference(UserPreference userPreference);
    }
}
