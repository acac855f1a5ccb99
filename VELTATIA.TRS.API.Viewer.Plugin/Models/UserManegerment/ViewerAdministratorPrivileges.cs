/*
 * Maps numeric keys to a bool granted flag for one user. Being an IDictionary, it can be backed by
 * any implementation and is null unless assigned.
 */
using System.Collections.Generic;
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.UserManegerment
{
    public class ViewerAdministratorPrivileges
    {
        public long UserId { get; set; }

        public IDictionary<long, bool> ViewerPrivileges { get; set; }
    }
}
