/*
 * Answers user, group, grant, privilege and preference questions for the viewer. Every call
 * resolves a fresh data-access or business component from the DI container and delegates to it.
 * Data-access components are resolved with a single false argument, and each business component
 * gets a data-access instance built the same way, so nothing is cached or shared between calls.
 * The only logic of its own is name matching, the inactive status bit, the administrators group
 * name and the dossier check, which loads the dossier before asking the grant component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Viewer.Common.Service;
using VELTATIA.TRS.Viewer.Dossier.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;

namespace VELTATIA.TRS.Viewer.UserManagement.Service.Impl
{
    /// <summary>
    /// Service facade of the viewer's users, groups, grants and preferences: each operation
    /// resolves the business or data-access component it needs (non-transactional) and delegates.
    /// It serves the background jobs too, which run without a signed-in user, so it needs none.
    /// </summary>
    public class UserManagementService : BaseService, IUserManagementService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(UserManagementService));
        /// <summary>
        /// Compared with group names ignoring case in IsUserInAdminGroup, so "Administrators"
        /// matches too.
        /// </summary>
        private const string AdministratorsGroup = "ADMINISTRATORS";
        /// <summary>Status bit of an inactive account (velvovo_usergroup).</summary>
        private const int Inactive = 256;

        public List<TrsVwrUser> GetAllUser(bool includeInactive)
        {
            return GetUserGroupDBAccess().GetUsers(includeInactive);
        }

        public TrsVwrUser GetUserByName(string userName)
        {
            // Loads every user, inactive ones included, and takes the first whose name matches
            // ignoring case. The result is null when none match, and a null name matches only a
            // user whose Name is null.
            return GetUserGroupDBAccess().GetUsers(true).FirstOrDefault(u => string.Equals(u.Name, userName, StringComparison.OrdinalIgnoreCase));
        }

        public IUserGroup GetUserGroup(long userGroupKey)
        {
            return GetUserGroupBusiness().GetUserGroup(userGroupKey);
        }

        public List<TrsVwrGroup> GetGroupofUser(long userKey)
        {
            return GetUserGroupBusiness().GetGroupofUser(userKey);
        }

        public List<TrsVwrUser> GetUserofGroup(long groupKey)
        {
            return GetUserGroupBusiness().GetUserofGroup(groupKey);
        }

        public List<UserMapping> GetUserMappings(long userGroupKey)
        {
            // The mapping business component takes its data access as a constructor argument, so
            // that access is resolved first and handed over.
            var dbAccess = DIContainerAccess.Instance.Resolve<IUserMappingControlDBAccess>(new List<object> { false });
            return DIContainerAccess.Instance.Resolve<IUserMappingControlBusiness>(new List<object> { dbAccess }).GetUserMappings(userGroupKey);
        }

        /// <summary>An account that is not there counts as inactive.</summary>
        public bool IsDeActiveUser(long userKey)
        {
            // The user key is looked up as a user-group entry. Status is a bit set, so status 257
            // gives 257 & 256 = 256 and counts as inactive, while status 1 gives 0 and counts as
            // active.
            var user = GetUserGroup(userKey);
            return user == null || (user.Status & Inactive) != 0;
        }

        public bool IsUserInAdminGroup(long userKey)
        {
            // True when any of the user's groups has the administrators name in any letter case; a
            // user with no groups gets false.
            return GetGroupofUser(userKey).Any(g => string.Equals(g.Name, AdministratorsGroup, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The user's grants, with those of the user's groups, decide (dossier, then repository).</summary>
        public bool HasAccessRightToDossier(long userKey, long dossierKey)
        {
            // The dossier is read first because the grant check judges the dossier object, not its
            // key.
            var dossier = DIContainerAccess.Instance.Resolve<IDossierDBAccess>(new List<object> { false }).GetDossier(dossierKey);
            if (dossier == null)
            {
                Log.WarnFormat("Dossier {0} not found for the access check of user {1}", dossierKey, userKey);
                return false;
            }
            // One grant component first loads the user's grants over all object types and then
            // judges them against the dossier.
            var granted = GetGrantedObjectBusiness();
            return granted.HasAccessRight(granted.GetUserGrantedAccess(userKey, (long)ObjectType.All, true), userKey, dossier, ObjectType.Dossier, true);
        }

        public long GetUserViewerAdminPrivileges(long userKey, long module, bool isCombined)
        {
            return GetUserPrivilegesBusiness().GetUserViewerAdminPrivileges(userKey, module, isCombined);
        }

        public long GetUserVELVOVOAdminPrivileges(long userKey, long module, bool isCombined)
        {
            return GetUserPrivilegesBusiness().GetUserVELVOVOAdminPrivileges(userKey, module, isCombined);
        }

        public bool HasAdminPrivilege(long userKey, long module, bool isCombined, ViewerAdminPrivileges privilege)
        {
            return GetUserPrivilegesBusiness().HasAdminPrivilege(userKey, module, isCombined, privilege);
        }

        public bool HasISMAdminPrivilege(long userKey, long module, bool isCombined, VELVOVOAdminPrivileges privilege)
        {
            return GetUserPrivilegesBusiness().HasISMAdminPrivilege(userKey, module, isCombined, privilege);
        }

        public Privileges LoadPrivileges(Type privilegeType, long privilegeFlag)
        {
            // Built directly from the type and the flag; no database is read.
            return new Privileges(privilegeType, privilegeFlag);
        }

        public UserPreference GetUserPreference(long userKey, string configName)
        {
            // Reads all of the user's preferences and picks the first whose config name matches
            // ignoring case, or null.
            return GetUserPreferences(userKey).FirstOrDefault(p => string.Equals(p.ConfigName, configName, StringComparison.OrdinalIgnoreCase));
        }

        public List<UserPreference> GetUserPreferences(long userKey)
        {
            return GetUserGroupDBAccess().GetUserPreferences(userKey);
        }

        public long SaveUserPreference(UserPreference userPreference)
        {
            // The single preference is saved through the list call and the Id of the first saved
            // entry is returned; First throws if the business layer returns an empty list.
            return GetUserGroupBusiness().SaveUserPreferences(new List<UserPreference> { userPreference }).First().Id;
        }

        public void SaveViewerAccessPrivilege(long objectKey, ObjectType objectType, long userKey, long privilegeFlag)
        {
            // A false result is only logged, so callers cannot tell a save that did nothing from
            // one that worked.
            if (!GetGrantedObjectBusiness().SaveViewerAccessPrivilege(objectKey, objectType, userKey, privilegeFlag))
            {
                Log.WarnFormat("No privilege saved for user {0} on {1} {2}", userKey, objectType, objectKey);
            }
        }

        /// <summary>Removes every grant on the submission, and its module grants.</summary>
        public void RevokeSubmissionPrivileges(Submission submission)
        {
            // A null submission does nothing and raises no error.
            if (submission == null)
            {
                return;
            }
            // Revokes by submission key and object type, and also passes the module-privilege type
            // as an extra kind to remove. The count it returns is used only for the debug line.
            var removed = GetAclEntryDBAccess().RevokeUserGrantAccess(submission.SubmissionKey, ObjectType.Submission, (int)ObjectType.ModulePrivilege);
            if (Log.IsDebugEnabled) Log.DebugFormat("{0} grant(s) of submission {1} revoked", removed, submission.SubmissionKey);
        }

        private static IUserGroupDBAccess GetUserGroupDBAccess()
        {
            return DIContainerAccess.Instance.Resolve<IUserGroupDBAccess>(new List<object> { false });
        }

        private static IAclEntryDBAccess GetAclEntryDBAccess()
        {
            return DIContainerAccess.Instance.Resolve<IAclEntryDBAccess>(new List<object> { false });
        }

        private static IUserGroupBusiness GetUserGroupBusiness()
        {
            // Each business component gets its own newly resolved data access, so two calls never
            // share one.
            return DIContainerAccess.Instance.Resolve<IUserGroupBusiness>(new List<object> { GetUserGroupDBAccess() });
        }

        private static IUserPrivilegesBusiness GetUserPrivilegesBusiness()
        {
            return DIContainerAccess.Instance.Resolve<IUserPrivilegesBusiness>(new List<object> { GetAclEntryDBAccess() });
        }

        private static IGrantedObjectBusiness GetGrantedObjectBusiness()
        {
            return DIContainerAccess.Instance.Resolve<IGrantedObjectBusiness>(new List<object> { GetAclEntryDBAccess() });
        }
    }
}
