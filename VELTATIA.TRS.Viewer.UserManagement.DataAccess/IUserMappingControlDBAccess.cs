using System.Collections.Generic;
using VELTATIA.TRS.Common.Security.Base;

namespace VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface
{
    public interface IUserMappingControlDBAccess
    {
        List<UserMapping> GetUserMappings(long userGroupKey);

        /// <summary>The mapping with the key; null when there is none.</summary>
        UserMapping GetUserMappingByKey(long userMappingKey);

        /// <summary>The number of mappings removed.</summary>
        int DeleteUserMapping(long userMappingKey);

        /// <summary>
        /// Sets the mapped account of the user or group on the DMS volume: its mapping there is
        /// updated, or added when there is none. False when no row was written.
        /// </summary>
        bool SaveUserMapping(long userGroupKey, string dms, string volume, string mappedUserName, string encryptedPassword);
    }
}
