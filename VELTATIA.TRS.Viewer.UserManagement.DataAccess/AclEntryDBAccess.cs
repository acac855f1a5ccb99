/*
 * Reads and changes access-control entries that tie a user or group key to an object key, object
 * type and privilege. Reads can add the entries of the groups above the user and can filter by
 * object type. Saving updates an existing entry first and inserts only when none matched. Deletes
 * go either by entry key or by object.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.Utilities;
using DbParameter = VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter;

namespace VELTATIA.TRS.Viewer.UserManagement.DataAccess
{
    /// <summary>
    /// Reads velvovo_aclentry. A user's groups are the parents of the user in velvovo_objecttree.
    /// </summary>
    public class AclEntryDBAccess : GeneralDBAccess, IAclEntryDBAccess
    {
        public AclEntryDBAccess()
        {
        }

        public AclEntryDBAccess(bool usingTransaction)
            : base(usingTransaction)
        {
        }

        public List<ObjectAccess> GetAclEntries(long userKey, long? objectType, bool isCombined)
        {
            // The opening parenthesis closes after the optional group clause, so AND ObjectType
            // applies to the user's rows and the groups' rows alike. Without it, AND would bind
            // only to the group test.
            var sql = new StringBuilder("SELECT AclEntryKey, UserKey, ObjectKey, ObjectType, Privilege, ProductKey FROM velvovo_aclentry WHERE (UserKey = ?");
            var parameters = new List<DbParameter> { new DbParameter { Name = "UserKey", Value = userKey } };
            if (isCombined)
            {
                // Example: userKey 42, combined, objectType 3 gives WHERE (UserKey = ? OR UserKey
                // IN (SELECT ParentKey ... ChildKey = ?)) AND ObjectType = ?, bound to 42, 42, 3.
                // Group rows come back with the group's key as UserKey.
                sql.Append(" OR UserKey IN (SELECT ParentKey FROM velvovo_objecttree WHERE ChildKey = ?)");
                parameters.Add(new DbParameter { Name = "ChildKey", Value = userKey });
            }
            sql.Append(")");
            if (objectType.HasValue)
            {
                sql.Append(" AND ObjectType = ?");
                parameters.Add(new DbParameter { Name = "ObjectType", Value = objectType.Value });
            }
            return _dbAccess.ExecuteQuery(sql.ToString(), parameters).Rows.Cast<DataRow>().Select(row => new ObjectAccess
            {
                Key = Util.Db2Long(row["AclEntryKey"]),
                UserKey = Util.Db2Long(row["UserKey"]),
                ObjectKey = Util.Db2Long(row["ObjectKey"]),
                TypeCode = Util.Db2Long(row["ObjectType"]),
                Privilege = Util.Db2Long(row["Privilege"]),
                ProductKey = Util.Db2Long(row["ProductKey"])
            }).ToList();
        }

        public bool SaveAclEntry(long userKey, long objectKey, long objectType, long privilege)
        {
            // One list serves both statements, because the UPDATE's placeholders (Privilege, then
            // the three keys) and the INSERT's column list share this order.
            var parameters = new List<DbParameter>
            {
                new DbParameter { Name = "Privilege", Value = privilege },
                new DbParameter { Name = "UserKey", Value = userKey },
                new DbParameter { Name = "ObjectKey", Value = objectKey },
                new DbParameter { Name = "ObjectType", Value = objectType }
            };
            // Every row with that user, object and type gets the new privilege. Only when no such
            // row exists is a new one inserted, and that insert sets no ProductKey.
            if (_dbAccess.ExecuteNonQuery("UPDATE velvovo_aclentry SET Privilege = ? WHERE UserKey = ? AND ObjectKey = ? AND ObjectType = ?", parameters) > 0)
            {
                return true;
            }
            return _dbAccess.ExecuteNonQuery("INSERT INTO velvovo_aclentry (Privilege, UserKey, ObjectKey, ObjectType) VALUES (?, ?, ?, ?)", parameters) > 0;
        }

        public int DeleteAclEntry(long aclEntryKey)
        {
            // Returns the number of rows removed, which is 0 for an unknown key.
            return _dbAccess.ExecuteNonQuery("DELETE FROM velvovo_aclentry WHERE AclEntryKey = ?", new List<DbParameter> { new DbParameter { Name = "AclEntryKey", Value = aclEntryKey } });
        }

        public int RevokeUserGrantAccess(long objectKey, ObjectType objectType, int permissionType)
        {
            // The kind names the object type its grants are stored under (PermissionType's values are object types).
            var parameters = new List<DbParameter>
            {
                new DbParameter { Name = "ObjectKey", Value = objectKey },
                new DbParameter { Name = "ObjectType", Value = (long)objectType },
                new DbParameter { Name = "PermissionType", Value = (long)permissionType }
            };
            // Removes the entries of every user on that object under either type value. For
            // example, objectKey 100 with type 5 and permissionType 7 deletes all rows with
            // ObjectKey 100 and ObjectType 5 or 7.
            return _dbAccess.ExecuteNonQuery("DELETE FROM velvovo_aclentry WHERE ObjectKey = ? AND (ObjectType = ? OR ObjectType = ?)", parameters);
        }
    }
}
