/*
 * Grants the document audit trail command on the same ViewAdministration privilege in the
 * administration admin category that AuditTrailCommand checks, as reported by the user management
 * service.
 */
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;
using VELTATIA.TRS.Viewer.UserManagement.Service.Contract;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Commands
{
    public class DocumentAuditTrailCommandService : BaseCommand, ICommand
    {
        /// <summary>
        /// This is expression-bodied, so the literal is returned on each read rather than stored
        /// once; the value equals the class name.
        /// </summary>
        public override string Name => "DocumentAuditTrailCommandService";

        public override async Task<bool> HasPrivilege()
        {
            return await Task.FromResult(DIContainerAccess.Instance.ResolveFunc<IUserManagementService, bool>(e =>
                e.HasAdminPrivilege(LoginService.Value.User.ID,
                    (long)AdminCategory.Administration, true,
                    ViewerAdminPrivileges.ViewAdministration)));
        }
    }
}
