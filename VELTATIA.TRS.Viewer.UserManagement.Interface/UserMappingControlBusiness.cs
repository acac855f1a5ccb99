using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Viewer.UserManagement.Logic
{
    /// <summary>
    /// The DMS accounts of a viewer user: the user's own mappings, and those of the user's enabled
    /// groups, make the credential the viewer opens the DMS volumes with.
    /// </summary>
    public class UserMappingControlBusiness : IUserMappingControlBusiness
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IUserMappingControlDBAccess _dbAccess;

        public UserMappingControlBusiness(IUserMappingControlDBAccess dbAccess)
        {
            _dbAccess = dbAccess;
        }

        /// <summary>
        /// Each mapping carries its password decrypted with its owner's key (the 042 mapping
        /// would decrypt it with the DB algorithm setting and no key).
        /// </summary>
        public List<UserMapping> GetUserMappings(long userGroupKey)
        {
            var mappings = _dbAccess.GetUserMappings(userGroupKey) ?? new List<UserMapping>();
            var account = Account(userGroupKey);
            mappings.ForEach(m => DecryptPassword(m, account));
            return mappings;
        }

        public List<UserMapping> GetUserMappingsWithDmsDriver(long userGroupKey, string dmsDriver)
        {
            return GetUserMappings(userGroupKey).Where(m => string.Equals(m.DataModel.Dms, dmsDriver, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        public UserMapping GetUserMappingByKey(long userMappingKey)
        {
            var mapping = _dbAccess.GetUserMappingByKey(userMappingKey);
            if (mapping != null) DecryptPassword(mapping, Account(mapping.DataModel.UserKey));
            return mapping;
        }

        public bool DeleteUserMapping(long userMappingKey)
        {
            return _dbAccess.DeleteUserMapping(userMappingKey) > 0;
        }

        public bool UpdateUserMapping(TrsVwrUser user, string dms, string volume, string userName, string password, string loggedinUserName)
        {
            if (user == null || string.IsNullOrEmpty(dms) || string.IsNullOrEmpty(volume))
            {
                return false;
            }
            var account = Account(user.ID);
            if (account == null)
            {
                Log.WarnFormat("No mapping saved by {0}: account {1} is not there", loggedinUserName, user.ID);
                return false;
            }
            var saved = _dbAccess.SaveUserMapping(account.ID, dms, volume, userName, new DesEncode(password ?? string.Empty, false, PasswordKey(account)).EncryptValue);
            if (Log.IsInfoEnabled) Log.InfoFormat("{0} mapped account {1} on {2}/{3}: {4}", loggedinUserName, account.ID, dms, volume, saved);
            return saved;
        }

        public DmsCredential CreateDmsCredential(TrsVwrUser user)
        {
            return user == null ? null : DmsAccessUtil.CreateDmsCredential(GetUserMappings(user.ID), user);
        }

        private static IUserGroup Account(long userGroupKey)
        {
            return DIContainerAccess.Instance.Resolve<IUserGroupDBAccess>(new List<object> { false }).GetUserGroup(userGroupKey);
        }

        /// <summary>A mapping read back carries its password decrypted with its owner's key.</summary>
        private static void DecryptPassword(UserMapping mapping, IUserGroup account)
        {
            mapping.UserPassword = new DesEncode(mapping.DataModel.EncryptedPassword, true, PasswordKey(account));
        }

        /// <summary>
        /// The viewer encrypts a user's mapping with the user's full name (a Windows user's login
        /// name), a group's with the group's name.
        /// </summary>
        private static string PasswordKey(IUserGroup account)
        {
            var owner = account as TrsVwrUser;
            return owner == null ? account.Name : owner.UserType == UserType.WindowAdUser ? owner.Name : owner.FullName;
        }
    }
}
