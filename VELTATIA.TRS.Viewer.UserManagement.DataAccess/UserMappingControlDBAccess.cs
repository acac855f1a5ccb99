/*
 * Reads, deletes and saves rows of velvovo_usermapping, each tying a user or group key to one DMS
 * and volume with a mapped user name and an encrypted password. Both lookups go through Read,
 * which appends a condition with one positional parameter to a fixed SELECT and maps each row to a
 * UserMapping wrapping a VelvovoUsermapping. SaveUserMapping tries an UPDATE keyed on user, DMS
 * and volume first and inserts only when no row changed, so together the two statements act as an
 * upsert. All statements run through the inherited _dbAccess.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Viewer.DataAccess;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.Utilities;
using DbParameter = VELTATIA.TRS.Viewer.DataAccess.Interface.DbParameter;

namespace VELTATIA.TRS.Viewer.UserManagement.DataAccess
{
    /// <summary>
    /// The DMS accounts a user or group is mapped to, in velvovo_usermapping (one row a DMS volume:
    /// the mapped user name and the password encrypted with the user's or group's name).
    /// </summary>
    public class UserMappingControlDBAccess : GeneralDBAccess, IUserMappingControlDBAccess
    {
        public UserMappingControlDBAccess()
        {
        }

        /// <summary>
        /// usingTransaction is handed to GeneralDBAccess unchanged; this class keeps no state of
        /// its own.
        /// </summary>
        public UserMappingControlDBAccess(bool usingTransaction)
            : base(usingTransaction)
        {
        }

        public List<UserMapping> GetUserMappings(long userGroupKey)
        {
            // The ORDER BY rides inside the condition string after the single placeholder, so rows
            // come sorted by DMS, then volume; an unknown key gives an empty list.
            return Read("UserKey = ? ORDER BY Dms, Volume", userGroupKey);
        }

        public UserMapping GetUserMappingByKey(long userMappingKey)
        {
            // Read always returns a list, so FirstOrDefault yields null when no row has the key.
            return Read("UserMappingKey = ?", userMappingKey).FirstOrDefault();
        }

        public int DeleteUserMapping(long userMappingKey)
        {
            // Returns the number of deleted rows, 0 when the key is not there.
            return _dbAccess.ExecuteNonQuery("DELETE FROM velvovo_usermapping WHERE UserMappingKey = ?", new List<DbParameter> { new DbParameter { Name = "UserMappingKey", Value = userMappingKey } });
        }

        public bool SaveUserMapping(long userGroupKey, string dms, string volume, string mappedUserName, string encryptedPassword)
        {
            // One parameter list serves both statements: its order (name, password, then user,
            // DMS, volume) matches the positional ? markers of the UPDATE's SET and WHERE and of
            // the INSERT's column list alike, so reordering it breaks both.
            var parameters = new List<DbParameter>
            {
                new DbParameter { Name = "MappedUserName", Value = mappedUserName },
                new DbParameter { Name = "EncryptedPassword", Value = encryptedPassword },
                new DbParameter { Name = "UserKey", Value = userGroupKey },
                new DbParameter { Name = "Dms", Value = dms },
                new DbParameter { Name = "Volume", Value = volume }
            };
            // A changed row means a mapping for this user, DMS and volume already existed, so no
            // insert follows.
            if (_dbAccess.ExecuteNonQuery("UPDATE velvovo_usermapping SET MappedUserName = ?, EncryptedPassword = ? WHERE UserKey = ? AND Dms = ? AND Volume = ?", parameters) > 0)
            {
                return true;
            }
            // Reached only when the UPDATE touched no row; true when the insert added one.
            return _dbAccess.ExecuteNonQuery("INSERT INTO velvovo_usermapping (MappedUserName, EncryptedPassword, UserKey, Dms, Volume) VALUES (?, ?, ?, ?, ?)", parameters) > 0;
        }

        private List<UserMapping> Read(string condition, long key)
        {
            // The condition is concatenated into the SQL text; the only callers pass fixed
            // literals, and the key itself travels as a parameter.
            var sql = "SELECT UserMappingKey, UserKey, Dms, Volume, MappedUserName, EncryptedPassword FROM velvovo_usermapping WHERE " + condition;
            // The parameter name "Key" names no column; binding goes by position to the single ?
            // in the condition.
            return _dbAccess.ExecuteQuery(sql, new List<DbParameter> { new DbParameter { Name = "Key", Value = key } })
                .Rows.Cast<DataRow>()
                .Select(row => new UserMapping
                {
                    DataModel = new VelvovoUsermapping
                    {
                        UserMappingKey = Util.Db2Long(row["UserMappingKey"]),
                        UserKey = Util.Db2Long(row["UserKey"]),
                        Dms = Util.Db2String(row["Dms"]),
                        Volume = Util.Db2String(row["Volume"]),
                        MappedUserName = Util.Db2String(row["MappedUserName"]),
                        EncryptedPassword = Util.Db2String(row["EncryptedPassword"])
                    }
                }).ToList();
        }
    }
}
