using System.Collections.Generic;

namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// Request body for saving access privileges: the objects to grant on and the access
    /// privileges to grant.
    /// </summary>
    public class UpdateEctdAccessPrivilegesModel
    {
        public IList<GrantedObjectModel> GrantedObjects { get; set; }
        public IList<PrivilegeModel> AccessPrivileges { get; set; }
    }
}
