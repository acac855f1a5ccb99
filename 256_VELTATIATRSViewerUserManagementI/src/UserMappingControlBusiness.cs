using System.Collections.Generic;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.UserManagement.DataAccess.Interface;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Viewer.UserManagement.Logic
{
    /// <summary>
    /// The DMS accounts of a viewer user: the user's own mappings, and those of the user's enabled
    /// groups, make the credential the viewer opens the DMS volumes with.
    /// </summary>
    public class UserMappingControlBusiness : IUserMappingControlBusiness
    {
        private readonly IUserMappingControlDBAccess _dbAccess;

        public UserMappingControlBusiness(IUserMappingControlDBAccess dbAccess)
        {
            _dbAccess = dbAccess;
        }

        public List<UserMapping> GetUserMappings(long userGroupKey)
        {
            return _dbAccess.GetUserMappings(userGroupKey) ?? new List<UserMapping>();
        }

        public DmsCredential CreateDmsCredential(TrsVwrUser user)
        {
            return user == null ? null : DmsAccessUtil.CreateDmsCredential(GetUserMappings(user.ID), user);
        }
    }
}
