/*
 * Wraps IUserGroupDBAccess with the checks the viewer needs before reading or changing users,
 * groups, memberships and preferences. Reads mostly pass through, some filtered in memory by name
 * ignoring case. Every write runs inside Commit, which, when the DB access is an IDbTransaction,
 * asks it to handle the transaction after the work and to roll back and rethrow if the work
 * throws. Membership changes share ChangeMembers, which checks the kind of every account before
 * linking; the product checks combine activation state with a product grant.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.Viewer.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;

namespace VELTATIA.TRS.Viewer.UserManagement.Logic
{
    /// <summary>
    /// The platform's users and groups as the viewer sees them, and the users' preferences. Names are
    /// unique a kind (user or group), in any case; a system account is never removed. Writes made
    /// through a transactional DB access are committed at the end of each call.
    /// </summary>
    public class UserGroupBusiness : IUserGroupBusiness
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Matched ignoring case against the names of the user's groups.
        /// </summary>
        private const string AdministratorsGroup = "ADMINISTRATORS";
        /// <summary>The viewer's and ISM's keys in velvovo_products.</summary>
        private const int ViewerProduct = 6, IsmProduct = 4;
        /// <summary>
        /// Written to UserGroupType by AddUser and AddGroup.
        /// </summary>
        private const int UserKind = 1, GroupKind = 2;

        private readonly IUserGroupDBAccess _userGroupDBAccess;

        public UserGroupBusiness(IUserGroupDBAccess userGroupDBAccess)
        {
            _userGroupDBAccess = userGroupDBAccess;
        }

        public IUserGroup GetUserGroup(long userGroupKey)
        {
            return _userGroupDBAccess.GetUserGroup(userGroupKey);
        }

        public List<TrsVwrUser> GetAllUser(bool includeDeletedUsers)
        {
            return _userGroupDBAccess.GetAllUsers(includeDeletedUsers);
        }

        public List<TrsVwrGroup> GetAllGroup()
        {
            return _userGroupDBAccess.GetGroups(null);
        }

        public TrsVwrUser GetUserbyName(string userName)
        {
            // Loads the users (passing true) and compares names ignoring case in memory; a null or
            // empty name gives null without a query.
            return string.IsNullOrEmpty(userName) ? null : _userGroupDBAccess.GetUsers(true).FirstOrDefault(u => string.Equals(u.Name, userName, StringComparison.OrdinalIgnoreCase));
        }

        public List<TrsVwrGroup> SearchGroupbyName(string groupName)
        {
            // An empty name returns nothing rather than every group, unlike GetAllGroup, which
            // passes null.
            return string.IsNullOrEmpty(groupName) ? new List<TrsVwrGroup>() : _userGroupDBAccess.GetGroups(groupName);
        }

        public long AddUser(TrsVwrUser user)
        {
            // The name check ignores case, so "Editor" is refused when "EDITOR" exists; 0 means no
            // account was added.
            if (user == null || string.IsNullOrWhiteSpace(user.Name) || GetUserbyName(user.Name) != null)
            {
                Log.WarnFormat("User '{0}' not added: no name, or the name is taken", user?.Name);
                return 0;
            }
            user.UserGroupType = UserKind;
            // Passwords are joined with commas into one string; a null list passes null, an empty
            // list an empty string.
            return Commit(() => _userGroupDBAccess.AddUserGroup(user, user.Passwords == null ? null : string.Join(",", user.Passwords)));
        }

        public bool UpdateUser(TrsVwrUser user)
        {
            if (user == null || string.IsNullOrWhiteSpace(user.Name))
            {
                return false;
            }
            // An empty password list passes null here, unlike AddUser; no name uniqueness check is
            // made on update.
            return Commit(() => _userGroupDBAccess.UpdateUserGroup(user, user.Passwords == null || user.Passwords.Count == 0 ? null : string.Join(",", user.Passwords))) > 0;
        }

        public long AddGroup(TrsVwrGroup group)
        {
            // Group names are checked for uniqueness ignoring case, as user names are.
            if (group == null || string.IsNullOrWhiteSpace(group.Name) || FindGroup(group.Name) != null)
            {
                Log.WarnFormat("Group '{0}' not added: no name, or the name is taken", group?.Name);
                return 0;
            }
            group.UserGroupType = GroupKind;
            return Commit(() => _userGroupDBAccess.AddUserGroup(group, null));
        }

        public bool UpdateGroup(TrsVwrGroup group)
        {
            if (group == null || string.IsNullOrWhiteSpace(group.Name))
            {
                return false;
            }
            return Commit(() => _userGroupDBAccess.UpdateUserGroup(group, null)) > 0;
        }

        public bool RemoveUserGroupByKeyAndUserType(long userGroupKey, ObjectType userType)
        {
            return Commit(() =>
            {
                var account = _userGroupDBAccess.GetUserGroup(userGroupKey);
                // A mismatched kind, or a type other than User or Group, returns false without
                // deleting.
                var isKind = userType == ObjectType.User ? account is TrsVwrUser : userType == ObjectType.Group && account is TrsVwrGroup;
                // RemoveUserGroup runs its own Commit nested in this one, so the transaction
                // handler is called after the inner work and again after the outer.
                return isKind && RemoveUserGroup(userGroupKey);
            });
        }

        public bool RemoveUserGroup(long userGroupKey)
        {
            return Commit(() =>
            {
                var account = _userGroupDBAccess.GetUserGroup(userGroupKey);
                // An unknown key returns false rather than throwing, and a system account is never
                // deleted.
                if (account == null || account.IsSystem)
                {
                    Log.WarnFormat("Account {0} not removed: it is not there or is a system account", userGroupKey);
                    return false;
                }
                return _userGroupDBAccess.DeleteUserGroup(userGroupKey) > 0;
            });
        }

        public bool AddGroup2User(long userKey, List<long> groupKeys)
        {
            // The lambda takes (other, account); here the other is the group, matching
            // AddMember(group, user).
            return ChangeMembers(groupKeys, userKey, true, (group, user) => _userGroupDBAccess.AddMember(group, user));
        }

        public bool AddUser2Group(long groupKey, List<long> userKeys)
        {
            // Here the other is the user, so the arguments are swapped back into (group, user)
            // order.
            return ChangeMembers(userKeys, groupKey, false, (user, group) => _userGroupDBAccess.AddMember(group, user));
        }

        public bool RemoveGroupFromUser(long userKey, List<long> groupKeys)
        {
            return ChangeMembers(groupKeys, userKey, true, (group, user) => _userGroupDBAccess.RemoveMember(group, user));
        }

        public bool RemoveUserFromGroup(long groupKey, List<long> userKeys)
        {
            return ChangeMembers(userKeys, groupKey, false, (user, group) => _userGroupDBAccess.RemoveMember(group, user));
        }

        public bool IsUserInAdminGroup(long userKey)
        {
            return _userGroupDBAccess.GetGroupsOfUser(userKey).Any(g => string.Equals(g.Name, AdministratorsGroup, StringComparison.OrdinalIgnoreCase));
        }

        public List<TrsVwrUser> GetActiveUsers(bool isIncludedISM, bool isCombined)
        {
            return GetActiveUsersByProductKey(isIncludedISM, isCombined, ViewerProduct);
        }

        public List<TrsVwrUser> GetActiveUsersByProductKey(bool isIncludedISM, bool isCombined, int productKey)
        {
            var products = new List<long> { productKey };
            // ISM is added once: asking for the ISM product itself with the flag set does not list
            // it twice.
            if (isIncludedISM && productKey != IsmProduct)
            {
                products.Add(IsmProduct);
            }
            return _userGroupDBAccess.GetActiveUsersOfProducts(products, isCombined);
        }

        public bool IsActiveUser(long userKey)
        {
            // A group key or an unknown key fails the pattern match and gives false.
            return _userGroupDBAccess.GetUserGroup(userKey) is TrsVwrUser user && user.IsActivated;
        }

        public bool IsActiveUserByProductKey(long userKey, int productKey)
        {
            return IsActiveUser(userKey) && _userGroupDBAccess.HasProductGrant(userKey, productKey, true);
        }

        public bool IsActiveGroup(long groupKey)
        {
            // Status bit 256 marks a group inactive; other bits are ignored. Example: Status 257
            // is inactive, Status 1 active.
            return _userGroupDBAccess.GetUserGroup(groupKey) is TrsVwrGroup group && (group.Status & 256) == 0;
        }

        public bool IsActiveGroupByProductKey(long groupKey, int productKey)
        {
            return IsActiveGroup(groupKey) && _userGroupDBAccess.HasProductGrant(groupKey, productKey, false);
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

        public UserPreference GetUserPreferencesByconfigName(long userKey, string configName)
        {
            // Loads all preferences and matches configName ignoring case; null when none matches.
            return GetUserPreferences(userKey).FirstOrDefault(p => string.Equals(p.ConfigName, configName, StringComparison.OrdinalIgnoreCase));
        }

        public List<UserPreference> SaveUserPreferences(List<UserPreference> preferences)
        {
            foreach (var preference in preferences ?? Enumerable.Empty<UserPreference>())
            {
                // A preference without ConfigName is not saved and gets Id 0; the others get the
                // Id the DB access returns, set on the same objects.
                preference.Id = string.IsNullOrEmpty(preference.ConfigName) ? 0 : _userGroupDBAccess.SaveUserPreference(preference);
            }
            // Returns the input list itself, null when null came in.
            return preferences;
        }

        private TrsVwrGroup FindGroup(string name)
        {
            return _userGroupDBAccess.GetGroups(name).FirstOrDefault(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Links (or unlinks) the account with each of the others: a user with groups, a group with
        /// users. Only existing accounts of the right kinds are linked; false when any was not.
        /// </summary>
        private bool ChangeMembers(List<long> otherKeys, long accountKey, bool accountIsUser, Func<long, long, int> change)
        {
            return Commit(() =>
            {
                var account = _userGroupDBAccess.GetUserGroup(accountKey);
                // A null or empty key list, or an account of the wrong kind, returns false before
                // anything changes.
                if (otherKeys == null || otherKeys.Count == 0 || (accountIsUser ? !(account is TrsVwrUser) : !(account is TrsVwrGroup)))
                {
                    return false;
                }
                var all = true;
                // Distinct keeps a key listed twice from being changed twice.
                foreach (var otherKey in otherKeys.Distinct())
                {
                    var other = _userGroupDBAccess.GetUserGroup(otherKey);
                    // An unknown key or one of the wrong kind is logged and skipped; the others
                    // still change, and the result is false.
                    if (accountIsUser ? !(other is TrsVwrGroup) : !(other is TrsVwrUser))
                    {
                        Log.WarnFormat("Account {0} is not a {1}; not linked with {2}", otherKey, accountIsUser ? "group" : "user", accountKey);
                        all = false;
                        continue;
                    }
                    // The int the change returns is ignored, so a change that touched no row still
                    // counts as success.
                    change(otherKey, accountKey);
                }
                return all;
            });
        }

        private T Commit<T>(Func<T> work)
        {
            // A DB access that is not an IDbTransaction runs the work with no commit or rollback.
            var transaction = _userGroupDBAccess as IDbTransaction;
            try
            {
                var result = work();
                // Runs whenever work returns, so a false result is still handed to
                // HandleTransaction.
                transaction?.HandleTransaction();
                return result;
            }
            catch
            {
                // The exception is rethrown unchanged after the rollback.
                transaction?.Rollback();
                throw;
            }
        }
    }
}
