/*
 * Lists active users and activated groups as name-to-ID DictionaryEntry pairs in ArrayLists, using
 * TrsUser and UserGroup objects obtained through Unity-injected factories. Both list methods run
 * synchronously and only wrap their result in a completed task. GetDisplayedName builds a display
 * string from a person's name parts.
 */
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;
using System;
using System.Collections;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.Core.Business
{
    public class UserBusiness
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger((System.Reflection.MethodBase.GetCurrentMethod().DeclaringType));
        #region Dependencies
        [Dependency]
        public Func<TrsUser> CreateTrsUser { get; set; }

        [Dependency]
        public Func<UserGroup> GetUserGroup { get; set; }

        UserGroup _isigroup;
        public UserGroup VELVOVOGroup
        {
            get
            {
                if (_isigroup == null && GetUserGroup != null)
                {
                    _isigroup = GetUserGroup();
                }
                return _isigroup;
            }
        }
        #endregion

        [Dependency]
        public Func<UserGroup> CreateUserGroup { get; set; }

        /// <summary>
        /// These two properties call their factory on every read and cache nothing, so GetUsers and
        /// GetGroups each work on whatever object the factory returns at that moment.
        /// </summary>
        private UserGroup velvoVoGroup { get { return CreateUserGroup(); } }

        private TrsUser velvoVoUser { get { return CreateTrsUser(); } }
        public async Task<ArrayList> GetUsers()
        {
            ArrayList allUsers = new ArrayList();
            string userName = string.Empty;

            // Only users that are not deleted (IsDeleted equals 0) and are activated are kept;
            // items that are not IUser or have no DataModel are skipped.
            var users = velvoVoUser.GetUsers(false);
            if (users != null)
            {
                foreach (ISecurityObject item in users)
                {
                    var user = item as IUser;
                    if (user != null && user.DataModel != null && user.DataModel.IsDeleted == 0 && user.IsActivated)
                    {
                        userName = user.Name;
                        if (userName.Length < 2)
                        {
                            userName = user.Name;
                        }
                        // Each entry pairs the user name as key with the security object's ID as
                        // value.
                        allUsers.Add(new DictionaryEntry(userName, item.ID));
                    }
                }
            }

            return await Task.FromResult(allUsers);
        }

        public async Task<ArrayList> GetGroups()
        {
            ArrayList allGroups = new ArrayList();

            var groups = velvoVoGroup.GetUserGroups();
            if (groups != null)
            {
                foreach (ISecurityObject item in groups)
                {
                    var isigroup = item as UserGroup;
                    // Only activated groups are added, keyed by name with the ID as value.
                    if (isigroup.IsActivated)
                    {
                        allGroups.Add(new DictionaryEntry(item.Name, item.ID));
                    }
                }
            }

            return await Task.FromResult(allGroups);
        }

        public string GetDisplayedName(string userName, string firstName, string lastName)
        {
            if (string.IsNullOrEmpty(firstName) && string.IsNullOrEmpty(lastName))
            {
                return userName;
            }
            // Example: First and Last give "First Last"; an empty first name with Last gives
            // "Last"; First with no last name gives "First " with a trailing space; when both are
            // empty, userName is returned.
            return String.Format(String.IsNullOrEmpty(firstName) ? "{1}" : "{0} {1}", firstName, lastName);
        }
    }
}
