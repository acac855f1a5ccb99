/*
 * Pairs a list of user access entries with one module access entry. UserAccesses and ModuleAccess
 * have the same three fields (type code, object key and user key) but are separate types.
 */
using System.Collections.Generic;
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.UserManegerment
{
    public class ModulePrivilege
    {
        /// <summary>
        /// Not initialised; null until assigned.
        /// </summary>
        public List<UserAccesses> UserAccesses { get; set; }

        public ModuleAccess ModuleAccess { get; set; }
    }
    public class UserAccesses
    {
        public int TypeCode { get; set; }

        public long ObjectKey { get; set; }

        public long UserKey { get; set; }

    }
    public class ModuleAccess
    {
        public int TypeCode { get; set; }

        public long ObjectKey { get; set; }

        public long UserKey { get; set; }
    }
}
