/*
 * Grants the import-template command only to a logged-in user whose combined privileges include
 * the ImportTemplates admin right; running it does no work and reports true.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <inheritdoc />
    /// <summary>
    /// Import template command.
    /// </summary>
    public class ImportTemplateCommand : BaseCommand
    {

        /// <inheritdoc />
        public override string Name => "ImportTemplateCommandService";

        /// <inheritdoc />
        /// <summary>
        /// The has privilege.
        /// </summary>
        public override async Task<bool> HasPrivilege()
        {
            // A missing login service or user denies access before any privilege lookup is
            // attempted.
            var loginService = LoginService.Value;
            if (loginService == null || loginService.User == null || loginService.User == null)
            {
                return false;
            }
            var user = loginService.User;
            // Privileges are combined for the DEFAULT scope with an empty second argument and the
            // user's own product id; a null result denies access.
            var privileges = user.GetCombinedPrivileges("DEFAULT", string.Empty, user.ProductId);
            if (privileges == null)
            {
                return false;
            }

            return await Task.FromResult(privileges.GetPrivilege(AdminPrivileges.ImportTemplates));
        }

        /// <inheritdoc />
        /// <summary>
        /// Executes command.
        /// </summary>
        public override async Task<bool> Run()
        {
            return await Task.FromResult(true);
        }
    }
}
