using System.Collections.Generic;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface
{
    public interface IUserGroupDBAccess
    {
        List<TrsVwrUser> GetUsers(bool includeInactive);

        IUserGroup GetUserGroup(long userGroupKey);
    }
}
