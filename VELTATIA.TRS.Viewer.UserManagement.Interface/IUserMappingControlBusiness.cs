using System.Collections.Generic;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Viewer.UserManagement.Interface
{
    /// <summary>The DMS accounts a viewer user or group is mapped to.</summary>
    public interface IUserMappingControlBusiness
    {
        List<UserMapping> GetUserMappings(long userGroupKey);

        /// <summary>The mappings of the user or group on volumes of that DMS driver.</summary>
        List<UserMapping> GetUserMappingsWithDmsDriver(long userGroupKey, string dmsDriver);

        UserMapping GetUserMappingByKey(long userMappingKey);

        bool DeleteUserMapping(long userMappingKey);

        /// <summary>
        /// Maps the user (or group) of user.ID to the DMS account on the volume, the password stored
        /// encrypted with the name the viewer decrypts it with; false when the account is not there.
        /// </summary>
        bool UpdateUserMapping(TrsVwrUser user, string dms, string volume, string userName, string password, string loggedinUserName);

        DmsCredential CreateDmsCredential(TrsVwrUser user);
    }
}
