/*
 * Grants the dossier classification command only when the user management service confirms the
 * logged-in user's ManageDossierClassification privilege in the administration admin category.
 */
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Commands
{
    public class DossiserClassificationCommand : BaseCommand, ICommand
    {
        /// <summary>
        /// The spelling of this value differs from the class name, so this literal, not the class
        /// name, is what Name reports.
        /// </summary>
        public override string Name { get; } = "DossierClassificationCommandService";

        public override async Task<bool> HasPrivilege()
        {
            return await Task.FromResult(DIContainerAccess.Instance.ResolveFunc<IUserManagementService, bool>(e =>
                 e.HasAdminPrivilege(LoginService.Value.User.ID,
                   (long)AdminCategory.Administration, true,
                    ViewerAdminPrivileges.ManageDossierClassification)));
        }
    }
}
