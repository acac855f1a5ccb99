using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Admin.Plugin.Business.Commands
{
    /// <summary>
    /// Permission check for adding or modifying users and groups: either the create or the modify
    /// users privilege of the ISM product is enough.
    /// </summary>
    public class AddModifyUserGroupCommandService : BaseCommand
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name { get => "AddModifyUserGroupCommandService"; }

        public override async Task<bool> HasPrivilege()
        {
            bool result = false;
            try
            {
                if (this.LoginService == null || this.LoginService.Value == null || this.LoginService.Value.User == null)
                {
                    return await Task.FromResult(result);
                }

                var user = this.LoginService.Value.User;
                var ism = this.GetProducts().GetProductByName("ISM");
                if (ism != null && user.GetCombinedPrivileges("DEFAULT", "", ism.ID) is Privileges privilege)
                {
                    result = privilege.GetPrivilege(AdminPrivileges.AdministratorCreateUsers) ||
                             privilege.GetPrivilege(AdminPrivileges.AdministratorModifyUsers);
                }

                return await Task.FromResult(result);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to check privilege of current user for add or modify user group", ex);
                return await Task.FromResult(false);
            }
        }

        public override async Task<bool> Run()
        {
            // Always false; adding or modifying is done by the profile logic, not by this command.
            return await Task.FromResult(false);
        }
    }
}
