using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.UserManegerment
{
    public class ViewerGrantedAccess
    {
        public ObjectAccess ObjectAccess { get; set; }

        public ObjectAccess ModuleAccess { get; set; }

        /// <summary>
        /// Fully qualified because this namespace has its own ModulePrivilege class, which the
        /// compiler would pick over the imported one.
        /// </summary>
        public VELTATIA.TRS.Viewer.UserManagement.Entity.ModulePrivilege ModulePrivilege { get; set; }
    }
}
