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

        DmsCredential CreateDmsCredential(TrsVwrUser user);
    }
}
