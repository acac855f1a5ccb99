/*
 * Grants the password settings command through HasISMAdminPrivilege with
 * ISMCategory.ISMAdminsitration and VELVOVOAdminPrivileges.ViewPasswordSettings, rather than the
 * HasAdminPrivilege check used by most other commands.
 */
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Commands
{
    public class PasswordSettingCommand : BaseCommand, ICommand
    {
        public override string Name { get; } = "PasswordSettingsCommandService";

        /// <summary>
        /// The lookup runs synchronously and Task.FromResult only wraps the finished bool, so the
        /// await never yields.
        /// </summary>
        public override async Task<bool> HasPrivilege()
        {
            return await Task.FromResult(DIContainerAccess.Instance.ResolveFunc<IUserManagementService, bool>(e =>
                e.HasISMAdminPrivilege(LoginService.Value.User.ID,
                    (long)ISMCategory.ISMAdminsitration, true,
                    VELVOVOAdminPrivileges.ViewPasswordSettings)));
        }
    }
}
