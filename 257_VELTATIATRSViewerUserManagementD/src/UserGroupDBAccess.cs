using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.Utilities;
using DbParameter = VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter;

namespace VELTATIA.TRS.Viewer.UserManagement.DataAccess
{
    /// <summary>
    /// The platform's users and groups (velvovo_usergroup: Type 1 a user, 2 a group). A deleted
    /// account is never read; an account whose status has the inactive bit (256) counts as inactive.
    /// A Windows (domain) account is a WindowAdUser.
    /// </summary>
    public class UserGroupDBAccess : GeneralDBAccess, IUserGroupDBAccess
    {
        private const int USER = 1;
        private const long INACTIVE = 256;
        private const string SELECT = "SELECT UserKey, Type, UserName, Description, IsSystem, Status, FirstName, MiddleInitial, LastName, Email, Domain, UserCategory " +
                                      "FROM velvovo_usergroup WHERE COALESCE(IsDeleted, 0) = 0";

        public UserGroupDBAccess()
        {
        }

        public UserGroupDBAccess(bool usingTransaction)
            : base(usingTransaction)
        {
        }

        public List<TrsVwrUser> GetUsers(bool includeInactive)
        {
            var sql = SELECT + " AND Type = ?" + (includeInactive ? string.Empty : " AND (COALESCE(Status, 0) & ?) = 0") + " ORDER BY UserName";
            var parameters = new List<DbParameter> { new DbParameter { Name = "Type", Value = USER } };
            if (!includeInactive) parameters.Add(new DbParameter { Name = "Status", Value = INACTIVE });
            return _dbAccess.ExecuteQuery(sql, parameters).Rows.Cast<DataRow>().Select(ToUser).ToList();
        }

        /// <summary>The user or group with the key, as a TrsVwrUser or a TrsVwrGroup; null when there is none.</summary>
        public IUserGroup GetUserGroup(long userGroupKey)
        {
            var row = _dbAccess.ExecuteQuery(SELECT + " AND UserKey = ?", new List<DbParameter> { new DbParameter { Name = "UserKey", Value = userGroupKey } })
                .Rows.Cast<DataRow>().FirstOrDefault();
            if (row == null) return null;
            return Util.Db2Int(row["Type"]) == USER ? ToUser(row) : ToGroup(row);
        }

        /// <summary>The enabled groups the user belongs to (the user's parents in velvovo_objecttree).</summary>
        public List<TrsVwrGroup> GetGroupsOfUser(long userKey)
        {
            var sql = SELECT + " AND Type <> ? AND UserKey IN (SELECT ParentKey FROM velvovo_objecttree WHERE ChildKey = ?) ORDER BY UserName";
            var parameters = new List<DbParameter> { new DbParameter { Name = "Type", Value = USER }, new DbParameter { Name = "ChildKey", Value = userKey } };
            return _dbAccess.ExecuteQuery(sql, parameters).Rows.Cast<DataRow>().Select(ToGroup).ToList();
        }

        /// <summary>The users of the group (its children in velvovo_objecttree).</summary>
        public List<TrsVwrUser> GetUsersOfGroup(long groupKey)
        {
            var sql = SELECT + " AND Type = ? AND UserKey IN (SELECT ChildKey FROM velvovo_objecttree WHERE ParentKey = ?) ORDER BY UserName";
            var parameters = new List<DbParameter> { new DbParameter { Name = "Type", Value = USER }, new DbParameter { Name = "ParentKey", Value = groupKey } };
            return _dbAccess.ExecuteQuery(sql, parameters).Rows.Cast<DataRow>().Select(ToUser).ToList();
        }

        public List<UserPreference> GetUserPreferences(long userKey)
        {
            return _dbAccess.ExecuteQuery("SELECT Id, UserKey, ConfigName, ConfigValue FROM vwr_userpreference WHERE UserKey = ? ORDER BY ConfigName",
                    new List<DbParameter> { new DbParameter { Name = "UserKey", Value = userKey } })
                .Rows.Cast<DataRow>().Select(row => new UserPreference
                {
                    Id = Util.Db2Long(row["Id"]),
                    UserKey = Util.Db2Long(row["UserKey"]),
                    ConfigName = Util.Db2String(row["ConfigName"]),
                    ConfigValue = Util.Db2String(row["ConfigValue"])
                }).ToList();
        }

        public long SaveUserPreference(UserPreference userPreference)
        {
            var parameters = new List<DbParameter>
            {
                new DbParameter { Name = "ConfigValue", Value = userPreference.ConfigValue },
                new DbParameter { Name = "UserKey", Value = userPreference.UserKey },
                new DbParameter { Name = "ConfigName", Value = userPreference.ConfigName }
            };
            var row = _dbAccess.ExecuteQuery("UPDATE vwr_userpreference SET ConfigValue = ? WHERE UserKey = ? AND ConfigName = ? RETURNING Id", parameters).Rows.Cast<DataRow>().FirstOrDefault()
                      ?? _dbAccess.ExecuteQuery("INSERT INTO vwr_userpreference (ConfigValue, UserKey, ConfigName) VALUES (?, ?, ?) RETURNING Id", parameters).Rows.Cast<DataRow>().FirstOrDefault();
            return row == null ? 0 : Util.Db2Long(row["Id"]);
        }

        private static TrsVwrGroup ToGroup(DataRow row)
        {
            return new TrsVwrGroup
            {
                ID = Util.Db2Long(row["UserKey"]),
                Name = Util.Db2String(row["UserName"]),
                Description = Util.Db2String(row["Description"]),
                IsSystem = Util.Db2Bool(row["IsSystem"]),
                Status = (int)Util.Db2Long(row["Status"]),
                UserGroupType = Util.Db2Int(row["Type"])
            };
        }

        private static TrsVwrUser ToUser(DataRow row)
        {
            return new TrsVwrUser
            {
                ID = Util.Db2Long(row["UserKey"]),
                Name = Util.Db2String(row["UserName"]),
                Description = Util.Db2String(row["Description"]),
                IsSystem = Util.Db2Bool(row["IsSystem"]),
                Status = (int)Util.Db2Long(row["Status"]),
                UserGroupType = Util.Db2Int(row["Type"]),
                FirstName = Util.Db2String(row["FirstName"]),
                MiddleInitial = Util.Db2String(row["MiddleInitial"]),
                LastName = Util.Db2String(row["LastName"]),
                Email = Util.Db2String(row["Email"]),
                Domain = Util.Db2String(row["Domain"]),
                // UserCategory holds the platform account kind; a Windows (domain) account is 1.
                UserType = Util.Db2Int(row["UserCategory"]) == (int)VELTATIA.TRS.Common.Security.Interface.UserType.Domain ? UserType.WindowAdUser : UserType.Default
            };
        }
    }
}
