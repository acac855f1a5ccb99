/*
 * Carries viewer access as a list of object access entries.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.UserManegerment
{
    public class ViewerAccessPrivileges
    {
        /// <summary>
        /// Not initialized, so it stays null until set.
        /// </summary>
        public List<ObjectAccess> ObjectAccesses { get; set; }
    }
}
