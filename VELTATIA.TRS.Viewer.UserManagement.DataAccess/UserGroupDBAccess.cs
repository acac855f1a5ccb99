/*
 * Reads and writes the platform's accounts in velvovo_usergroup, group memberships as
 * group-to-user links in velvovo_objecttree, product grants in velvovo_aclentry, and per-user
 * settings in vwr_userpreference. Every query is plain SQL with "?" marks, and each method builds
 * its parameter list in the same order as those marks, since the names in DbParameter never appear
 * in the SQL. Reads start from the shared SELECT and append " AND ..." conditions, and ToUser or
 * ToGroup turns each row into an entity. Writes return affected-row counts or new keys, with 0
 * meaning nothing was written.
 */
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
        private const int GROUP = 2;
        /// <summary>
        /// Tested with a bitwise AND, so other status bits don't matter: Status 257 gives 257 &amp;
        /// 256 = 256, which is inactive, while Status 1 gives 0, which is active.
        /// </summary>
        private const long INACTIVE = 256;
        /// <summary>The object type of a product grant in velvovo_aclentry (TRS_CLASS_PRODUCT).</summary>
        private const int PRODUCT = 17;
        /// <summary>
        /// Ends in "AND " so a holder condition from ProductGrantHolder must follow. A null or zero
        /// privilege counts as no grant. Its two marks take the object type and the product key, in
        /// that order.
        /// </summary>
        private const string PRODUCT_GRANT = "SELECT 1 FROM velvovo_aclentry a WHERE a.ObjectType = ? AND a.ProductKey = ? AND COALESCE(a.Privilege, 0) <> 0 AND ";
        /// <summary>
        /// Ends with the not-deleted filter, so callers can only append " AND ..." clauses.
        /// GetAllUsers rewrites this exact text, so changing it breaks that method.
        /// </summary>
        private const string SELECT = "SELECT UserKey, Type, UserName, Description, IsSystem, Status, FirstName, MiddleInitial, LastName, Email, Domain, UserCategory " +
                                      "FROM velvovo_usergroup WHERE COALESCE(IsDeleted, 0) = 0";

        public UserGroupDBAccess()
        {
        }

        /// <summary>
        /// DIContainerAccess resolves this type with the argument list { false } when called from
        /// BaseBusiness, and BuildOverrides matches that list to this constructor.
        /// </summary>
        public UserGroupDBAccess(bool usingTransaction)
            : base(usingTransaction)
        {
        }

        public List<TrsVwrUser> GetUsers(bool includeInactive)
        {
            // The status mark is added only for active-only reads, so the parameter list below
            // gets its second entry under the same condition.
            var sql = SELECT + " AND Type = ?" + (includeInactive ? string.Empty : " AND (COALESCE(Status, 0) & ?) = 0") + " ORDER BY UserName";
            var parameters = new List<DbParameter> { new DbParameter { Name = "Type", Value = USER } };
            if (!includeInactive) parameters.Add(new DbParameter { Name = "Status", Value = INACTIVE });
            return _dbAccess.ExecuteQuery(sql, parameters).Rows.Cast<DataRow>().Select(ToUser).ToList();
        }

        public List<TrsVwrUser> GetAllUsers(bool includeDeleted)
        {
            // Swapping the deleted filter for "WHERE 1 = 1" keeps the appended " AND Type = ?"
            // valid. Here inactive accounts are always returned.
            var sql = (includeDeleted ? SELECT.Replace(" WHERE COALESCE(IsDeleted, 0) = 0", " WHERE 1 = 1") : SELECT) + " AND Type = ? ORDER BY UserName";
            return _dbAccess.ExecuteQuery(sql, new List<DbParameter> { new DbParameter { Name = "Type", Value = USER } }).Rows.Cast<DataRow>().Select(ToUser).ToList();
        }

        public List<TrsVwrGroup> GetGroups(string nameContains)
        {
            var parameters = new List<DbParameter> { new DbParameter { Name = "Type", Value = GROUP } };
            var sql = SELECT + " AND Type = ?";
            // A null or empty text adds no name condition, so every group is returned.
            if (!string.IsNullOrEmpty(nameContains))
            {
                sql += " AND UserName ILIKE ?";
                // The backslash is escaped first, so the escapes added for % and _ aren't doubled.
                // ILIKE then matches the text literally and ignores case: "a_b" becomes "%a\_b%".
                parameters.Add(new DbParameter { Name = "UserName", Value = "%" + nameContains.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%" });
            }
            return _dbAccess.ExecuteQuery(sql + " ORDER BY UserName", parameters).Rows.Cast<DataRow>().Select(ToGroup).ToList();
        }

        public long AddUserGroup(IUserGroup userGroup, string encryptedPasswords)
        {
            // Anything that isn't a TrsVwrUser is stored as a group, with empty strings in the
            // user-only columns.
            var user = userGroup as TrsVwrUser;
            var parameters = new List<DbParameter>
            {
                new DbParameter { Name = "Type", Value = user == null ? GROUP : USER },
                new DbParameter { Name = "UserName", Value = userGroup.Name },
                new DbParameter { Name = "Description", Value = userGroup.Description ?? string.Empty },
                new DbParameter { Name = "IsSystem", Value = userGroup.IsSystem ? 1 : 0 },
                new DbParameter { Name = "Status", Value = (long)userGroup.Status },
                new DbParameter { Name = "EncryptedPassword", Value = encryptedPasswords ?? string.Empty },
                new DbParameter { Name = "FirstName", Value = user?.FirstName ?? string.Empty },
                new DbParameter { Name = "MiddleInitial", Value = user?.MiddleInitial ?? string.Empty },
                new DbParameter { Name = "LastName", Value = user?.LastName ?? string.Empty },
                new DbParameter { Name = "Email", Value = user?.Email ?? string.Empty },
                new DbParameter { Name = "Domain", Value = user?.Domain ?? string.Empty },
                new DbParameter { Name = "UserCategory", Value = UserCategory(user) }
            };
            var row = _dbAccess.ExecuteQuery("INSERT INTO velvovo_usergroup (Type, UserName, Description, IsSystem, Status, EncryptedPassword, FirstName, MiddleInitial, LastName, Email, Domain, UserCategory, IsDeleted) " +
                                             "VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, 0) RETURNING UserKey", parameters).Rows.Cast<DataRow>().FirstOrDefault();
            // Returns 0 when the insert returns no row.
            return row == null ? 0 : Util.Db2Long(row["UserKey"]);
        }

        public int UpdateUserGroup(IUserGroup userGroup, string encryptedPasswords)
        {
            // The row is found by type and case-insensitive name, not by key. So the name itself
            // can't be changed here, and "Bob" and "bob" hit the same account.
            var user = userGroup as TrsVwrUser;
            var sql = new System.Text.StringBuilder("UPDATE velvovo_usergroup SET Description = ?, IsSystem = ?, Status = ?");
            var parameters = new List<DbParameter>
            {
                new DbParameter { Name = "Description", Value = userGroup.Description ?? string.Empty },
                new DbParameter { Name = "IsSystem", Value = userGroup.IsSystem ? 1 : 0 },
                new DbParameter { Name = "Status", Value = (long)userGroup.Status }
            };
            // For a group only Description, IsSystem and Status are written, and
            // encryptedPasswords is ignored.
            if (user != null)
            {
                sql.Append(", FirstName = ?, MiddleInitial = ?, LastName = ?, Email = ?, Domain = ?, UserCategory = ?");
                parameters.Add(new DbParameter { Name = "FirstName", Value = user.FirstName ?? string.Empty });
                parameters.Add(new DbParameter { Name = "MiddleInitial", Value = user.MiddleInitial ?? string.Empty });
                parameters.Add(new DbParameter { Name = "LastName", Value = user.LastName ?? string.Empty });
                parameters.Add(new DbParameter { Name = "Email", Value = user.Email ?? string.Empty });
                parameters.Add(new DbParameter { Name = "Domain", Value = user.Domain ?? string.Empty });
                parameters.Add(new DbParameter { Name = "UserCategory", Value = UserCategory(user) });
                // Null leaves the stored password as it is. An empty string is written as given.
                if (encryptedPasswords != null)
                {
                    sql.Append(", EncryptedPassword = ?");
                    parameters.Add(new DbParameter { Name = "EncryptedPassword", Value = encryptedPasswords });
                }
            }
            // The WHERE marks come after all SET marks, so their parameters are added last.
            sql.Append(" WHERE COALESCE(IsDeleted, 0) = 0 AND Type = ? AND lower(UserName) = lower(?)");
            parameters.Add(new DbParameter { Name = "Type", Value = user == null ? GROUP : USER });
            parameters.Add(new DbParameter { Name = "UserName", Value = userGroup.Name });
            return _dbAccess.ExecuteNonQuery(sql.ToString(), parameters);
        }

        public int DeleteUserGroup(long userGroupKey)
        {
            var key = new List<DbParameter> { new DbParameter { Name = "UserKey", Value = userGroupKey } };
            // This is a soft delete. A second call finds no live row, returns 0 and skips the link
            // cleanup.
            var deleted = _dbAccess.ExecuteNonQuery("UPDATE velvovo_usergroup SET IsDeleted = 1 WHERE UserKey = ? AND COALESCE(IsDeleted, 0) = 0", key);
            if (deleted > 0)
            {
                // Removes group-to-user links where the key is either the parent (a deleted group)
                // or the child (a deleted user). Links of other types stay.
                _dbAccess.ExecuteNonQuery("DELETE FROM velvovo_objecttree WHERE (ParentKey = ? OR ChildKey = ?) AND ParentType = ? AND ChildType = ?", new List<DbParameter>
                {
                    new DbParameter { Name = "ParentKey", Value = userGroupKey },
                    new DbParameter { Name = "ChildKey", Value = userGroupKey },
                    new DbParameter { Name = "ParentType", Value = (long)GROUP },
                    new DbParameter { Name = "ChildType", Value = (long)USER }
                });
            }
            return deleted;
        }

        public int AddMember(long groupKey, long userKey)
        {
            var parameters = new List<DbParameter>
            {
                new DbParameter { Name = "ParentKey", Value = groupKey },
                new DbParameter { Name = "ParentType", Value = (long)GROUP },
                new DbParameter { Name = "ChildKey", Value = userKey },
                new DbParameter { Name = "ChildType", Value = (long)USER },
                new DbParameter { Name = "ParentKey2", Value = groupKey },
                new DbParameter { Name = "ChildKey2", Value = userKey }
            };
            // INSERT ... SELECT ... WHERE NOT EXISTS returns 0 when the link is already there, so
            // adding the same member twice is harmless. The existence check ignores the link
            // types. Each "?" needs its own entry, which is why the keys appear twice in the list.
            return _dbAccess.ExecuteNonQuery("INSERT INTO velvovo_objecttree (ParentKey, ParentType, ChildKey, ChildType, ObjectStatus) SELECT ?, ?, ?, ?, 0 " +
                                             "WHERE NOT EXISTS (SELECT 1 FROM velvovo_objecttree WHERE ParentKey = ? AND ChildKey = ?)", parameters);
        }

        public int RemoveMember(long groupKey, long userKey)
        {
            // No type filter, so any link between the two keys is removed.
            return _dbAccess.ExecuteNonQuery("DELETE FROM velvovo_objecttree WHERE ParentKey = ? AND ChildKey = ?", new List<DbParameter>
            {
                new DbParameter { Name = "ParentKey", Value = groupKey },
                new DbParameter { Name = "ChildKey", Value = userKey }
            });
        }

        /// <summary>
        /// Runs one query per product and merges the results. A null or empty list returns an empty
        /// list.
        /// </summary>
        public List<TrsVwrUser> GetActiveUsersOfProducts(List<long> productKeys, bool isCombined)
        {
            var users = new Dictionary<long, TrsVwrUser>();
            foreach (var productKey in productKeys ?? new List<long>())
            {
                // Built fresh for each product, because ProductGrantHolder appends that product's
                // parameters after Type and Status, matching the mark order of the SQL on the next
                // line.
                var parameters = new List<DbParameter> { new DbParameter { Name = "Type", Value = USER }, new DbParameter { Name = "Status", Value = INACTIVE } };
                // The holder is the outer query's column, so the EXISTS is correlated and adds no
                // mark of its own.
                var sql = SELECT + " AND Type = ? AND (COALESCE(Status, 0) & ?) = 0 AND EXISTS (" + PRODUCT_GRANT + ProductGrantHolder("velvovo_usergroup.UserKey", isCombined, parameters, productKey) + ") ORDER BY UserName";
                foreach (var user in _dbAccess.ExecuteQuery(sql, parameters).Rows.Cast<DataRow>().Select(ToUser))
                {
                    // Keyed by ID, so a user granted products 5 and 7 appears once. The last copy
                    // read wins.
                    users[user.ID] = user;
                }
            }
            // Sorted again because the per-product results arrive in separate ordered batches.
            return users.Values.OrderBy(u => u.Name).ToList();
        }

        public bool HasProductGrant(long userGroupKey, long productKey, bool isCombined)
        {
            var parameters = new List<DbParameter>();
            // Here the holder is a "?" mark. ProductGrantHolder first adds ObjectType and
            // ProductKey for the PRODUCT_GRANT marks, then the account key follows for "a.UserKey
            // = ?", and, when combined, once more for "t.ChildKey = ?".
            var sql = PRODUCT_GRANT + ProductGrantHolder("?", isCombined, parameters, productKey);
            parameters.Add(new DbParameter { Name = "UserKey", Value = userGroupKey });
            if (isCombined) parameters.Add(new DbParameter { Name = "ChildKey", Value = userGroupKey });
            // The account has a grant when any row is returned.
            return _dbAccess.ExecuteQuery(sql, parameters).Rows.Count > 0;
        }

        /// <summary>
        /// The condition on the grant's holder: the account itself, or (combined) an active group it
        /// belongs to. Adds the product parameters; a "?" holder takes its values after them.
        /// </summary>
        private static string ProductGrantHolder(string holder, bool isCombined, List<DbParameter> parameters, long productKey)
        {
            parameters.Add(new DbParameter { Name = "ObjectType", Value = PRODUCT });
            parameters.Add(new DbParameter { Name = "ProductKey", Value = productKey });
            // With holder "?" and isCombined, the result is "(a.UserKey = ? OR a.UserKey IN
            // (SELECT t.ParentKey ... WHERE t.ChildKey = ? ...))". The inactive bit is written
            // into the text as a literal, not as a mark.
            var condition = "(a.UserKey = " + holder;
            if (isCombined)
            {
                condition += " OR a.UserKey IN (SELECT t.ParentKey FROM velvovo_objecttree t JOIN velvovo_usergroup g ON g.UserKey = t.ParentKey " +
                             "WHERE t.ChildKey = " + holder + " AND COALESCE(g.IsDeleted, 0) = 0 AND (COALESCE(g.Status, 0) & " + INACTIVE + ") = 0)";
            }
            return condition + ")";
        }

        private static int UserCategory(TrsVwrUser user)
        {
            // Groups and non-Windows users get 0.
            return user != null && user.UserType == UserType.WindowAdUser ? (int)VELTATIA.TRS.Common.Security.Interface.UserType.Domain : 0;
        }

        /// <summary>The user or group with the key, as a TrsVwrUser or a TrsVwrGroup; null when there is none.</summary>
        public IUserGroup GetUserGroup(long userGroupKey)
        {
            var row = _dbAccess.ExecuteQuery(SELECT + " AND UserKey = ?", new List<DbParameter> { new DbParameter { Name = "UserKey", Value = userGroupKey } })
                .Rows.Cast<DataRow>().FirstOrDefault();
            if (row == null) return null;
            // Any type other than USER becomes a TrsVwrGroup.
            return Util.Db2Int(row["Type"]) == USER ? ToUser(row) : ToGroup(row);
        }

        /// <summary>The enabled groups the user belongs to (the user's parents in velvovo_objecttree).</summary>
        public List<TrsVwrGroup> GetGroupsOfUser(long userKey)
        {
            // Takes every non-user parent of the user's links. Group status isn't checked, so
            // inactive groups are returned as well. Deleted groups are not.
            var sql = SELECT + " AND Type <> ? AND UserKey IN (SELECT ParentKey FROM velvovo_objecttree WHERE ChildKey = ?) ORDER BY UserName";
            var parameters = new List<DbParameter> { new DbParameter { Name = "Type", Value = USER }, new DbParameter { Name = "ChildKey", Value = userKey } };
            return _dbAccess.ExecuteQuery(sql, parameters).Rows.Cast<DataRow>().Select(ToGroup).ToList();
        }

        /// <summary>The users of the group (its children in velvovo_objecttree).</summary>
        public List<TrsVwrUser> GetUsersOfGroup(long groupKey)
        {
            // Inactive users are included. Deleted ones are filtered out by SELECT.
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
            // Both statements use ConfigValue, UserKey and ConfigName in the same order, so one
            // parameter list serves both. The insert runs only when the update returned no row.
            var row = _dbAccess.ExecuteQuery("UPDATE vwr_userpreference SET ConfigValue = ? WHERE UserKey = ? AND ConfigName = ? RETURNING Id", parameters).Rows.Cast<DataRow>().FirstOrDefault()
                      ?? _dbAccess.ExecuteQuery("INSERT INTO vwr_userpreference (ConfigValue, UserKey, ConfigName) VALUES (?, ?, ?) RETURNING Id", parameters).Rows.Cast<DataRow>().FirstOrDefault();
            // Returns 0 when neither statement returned an Id.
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
            // Status is read as a long and narrowed to int, and the same is true for ToGroup.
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
