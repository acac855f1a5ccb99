using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.Viewer.Utilities
{
    /// <summary>
    /// Reads the viewer's privilege values: a stored flag value as the Privileges of a flag enum,
    /// the viewer administration value without the bits no ViewerAdminPrivileges member defines,
    /// and the CTD modules ("M1" to "M5") a submission's module privilege opens.
    /// </summary>
    public static class PrivilegeHelper
    {
        private static readonly long ViewerAdminPrivilegeMask =
            Enum.GetValues(typeof(ViewerAdminPrivileges)).Cast<ViewerAdminPrivileges>().Aggregate(0L, (mask, flag) => mask | (long)flag);

        public static Privileges LoadPrivileges(Type type, long privilege)
        {
            return new Privileges(type, privilege);
        }

        /// <summary>
        /// Keeps only the bits of ViewerAdminPrivileges members, so a stored value with bits of
        /// other products' flags set (or -1 for "all") grants no undefined privilege.
        /// </summary>
        public static long PurifyVELVOVOAdminPrivilege(long privilege)
        {
            return privilege & ViewerAdminPrivilegeMask;
        }

        /// <summary>
        /// No module privilege (a submission not yet granted) opens no module.
        /// </summary>
        public static List<string> GetAccessModulePrivilege(ModulePrivilege modulePrivilege)
        {
            var modules = new List<string>();
            if (modulePrivilege == null)
            {
                return modules;
            }
            if (modulePrivilege.M1) modules.Add("M1");
            if (modulePrivilege.M2) modules.Add("M2");
            if (modulePrivilege.M3) modules.Add("M3");
            if (modulePrivilege.M4) modules.Add("M4");
            if (modulePrivilege.M5) modules.Add("M5");
            return modules;
        }
    }
}
