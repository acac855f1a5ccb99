/*
 * Lets the current user into status management when either AdmManageStatusMenu or
 * AdmManageGroupStatusMenu is set in the user's combined DEFAULT privileges. Unlike most commands
 * here, the product comes from the user's own ProductId rather than a lookup of ISM. Run returns
 * false without acting.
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
    public class StatusManagementCommand: BaseCommand, ICommand
    {
        public override async Task<bool> HasPrivilege()
        {
            try
            {
                IUser user = LoginService.Value.User;
                // A null user throws here, and the catch logs it and returns false.
                IPrivileges privilege = user.GetCombinedPrivileges("DEFAULT", "", user.ProductId) as Privileges;
                if (privilege == null)
                    return await Task.FromResult(false);

                // Either flag suffices, so AdmManageStatusMenu false with AdmManageGroupStatusMenu
                // true gives true.
                return privilege.GetPrivilege(AdminPrivileges.AdmManageStatusMenu) || privilege.GetPrivilege(AdminPrivileges.AdmManageGroupStatusMenu); 
            }
            catch (Exception e)
            {
                Log.Error("Failed to check privilege of current user for access menu status management.", e);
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

        public override string Name { get; } = "StatusManagementCommandService";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
