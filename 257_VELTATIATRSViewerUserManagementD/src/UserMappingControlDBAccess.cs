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

        public UserMappingControlDBAccess(bool usingTransaction)
            : base(usingTransaction)
        {
        }

        public List<UserMapping> GetUserMappings(long userGroupKey)
        {
            const string sql = "SELECT UserMappingKey, UserKey, Dms, Volume, MappedUserName, EncryptedPassword FROM velvovo_usermapping WHERE UserKey = ? ORDER BY Dms, Volume";
            return _dbAccess.ExecuteQuery(sql, new List<DbParameter> { new DbParameter { Name = "UserKey", Value = userGroupKey } })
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
