/*
 * Grants the repository settings command only when the user management service confirms the
 * logged-in user's ManageRepositorySettings privilege in the administration admin category.
 */
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Commands
{
    public class ManageRepositoryCommand : BaseCommand, ICommand
    {
        /// <summary>
        /// The Name value is "RepositorySettingsCommandService" rather than one matching the class
        /// name, so Name reports this literal.
        /// </summary>
        public override string Name { get; } = "RepositorySettingsCommandService";

        public override async Task<bool> HasPrivilege()
        {
            return await Task.FromResult(DIContainerAccess.Instance.ResolveFunc<IUserManagementService, bool>(e =>
                e.HasAdminPrivilege(LoginService.Value.User.ID,
                    (long)AdminCategory.Administration, true,
                    ViewerAdminPrivileges.ManageRepositorySettings)));
        }
    }
}
