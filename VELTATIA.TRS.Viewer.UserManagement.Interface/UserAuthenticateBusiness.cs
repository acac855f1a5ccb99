using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using Unity;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;

namespace VELTATIA.TRS.Viewer.UserManagement.Logic
{
    /// <summary>
    /// Checks a viewer user's credentials through the platform user's log-on (TrsUser.LogOn): the
    /// account must be there and active, and the password its current one, DES-encoded under the login
    /// name as the administration stores it. A refused log-on gives null.
    /// </summary>
    public class UserAuthenticateBusiness : IUserAuthenticateBusiness
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IAclEntryDBAccess _aclEntryDBAccess;

        [Dependency]
        public Func<TrsUser> CreateTrsUser { get; set; }

        public UserAuthenticateBusiness(IAclEntryDBAccess aclEntryDBAccess)
        {
            _aclEntryDBAccess = aclEntryDBAccess;
        }

        public TrsVwrUser VerifyUser(string userName, string password, string domain)
        {
            return VerifyUserWithEncrypt(userName, password, false);
        }

        /// <summary>
        /// With isEncrypt the password comes in its stored form; else as the user typed it.
        /// </summary>
        public TrsVwrUser VerifyUserWithEncrypt(string userName, string password, bool isEncrypt)
        {
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
            {
                return null;
            }
            try
            {
                var user = CreateTrsUser().LogOn(userName, new DesEncode(password, isEncrypt, userName));
                return DIContainerAccess.Instance.Resolve<IUserGroupDBAccess>(new List<object> { false }).GetUserGroup(user.ID) as TrsVwrUser;
            }
            catch (LogOnException ex)
            {
                Log.WarnFormat("User '{0}' not verified: {1}", userName, ex.Message);
                return null;
            }
        }
    }
}
