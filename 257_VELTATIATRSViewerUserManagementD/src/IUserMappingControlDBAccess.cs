using System.Collections.Generic;
using VELTATIA.TRS.Common.Security.Base;

namespace VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface
{
    public interface IUserMappingControlDBAccess
    {
        List<UserMapping> GetUserMappings(long userGroupKey);
    }
}
