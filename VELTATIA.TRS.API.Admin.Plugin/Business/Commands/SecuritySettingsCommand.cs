/*
 * Grants access to Security Settings when the logged-in user is an administrator or holds
 * AdmManageSecuritySetting under ISM. A missing login service or user is rejected before any
 * product or privilege lookup, and Run returns false without acting.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.Common.Core.Logic;
using log4net;

namespace VELTATIA.TRS.API.Admin.Plugin.Business.Commands
{
    public class SecuritySettingsCommand: BaseCommand, ICommand
    {
        public override async Task<bool> HasPrivilege()
        {
            try
            {
                ILoginService loginService = LoginService.Value;
                if (loginService?.User == null || loginService.User == null)
                {
                    return await Task.FromResult(false);
                }

                IProducts product = GetProducts().GetProductByName("ISM");
                IPrivileges privilege = loginService.User.GetCombinedPrivileges("DEFAULT", "", product.ID) as Privileges;

                // This null check comes before the admin test, so an admin whose combined
                // privileges are not a Privileges instance is still refused.
                if (privilege == null)
                    return await Task.FromResult(false);

                // The cast assumes the user is a TrsUser; otherwise it throws and the catch
                // returns false. A true IsAdmin result skips the flag lookup.
                return await Task.FromResult(((TrsUser)loginService.User).IsAdmin() || privilege.GetPrivilege(AdminPrivileges.AdmManageSecuritySetting ));
            }
            catch (Exception e)
            {
                Log.Error("Failed to check privilege of current user for access menu Security Settings.", e);
                return await Task.FromResult(false);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public override async Task<bool> Run()
        {
            return await Task.FromResult(false);
        }

        public override string Name { get; } = "SecuritySettingsCommandService";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
