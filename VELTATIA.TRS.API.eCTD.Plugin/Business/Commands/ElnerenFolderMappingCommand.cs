/*
 * Gates a command on an administrator privilege. HasPrivilege combines the logged-in user's
 * privileges for the DEFAULT scope and the user's product id, and allows the command only when
 * ADMIN_ENABLE_USER_PRIVILEGES is granted. Run only reports success.
 */
using System;
using System.Threading.Tasks;
using log4net;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    public class ElnerenFolderMappingCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override async Task<bool> HasPrivilege()
        {
            IPrivileges privileges = LoginService.Value.User.GetCombinedPrivileges("DEFAULT", "", LoginService.Value.User.ProductId);

            // A user with no combined privileges is refused outright.
            if (privileges == null)
            {

                return (false);

            }

            return await Task.FromResult(privileges.GetPrivilege(AdminPrivileges.ADMIN_ENABLE_USER_PRIVILEGES));
        }

        public override string Name => "ElnerenFolderMappingCommandService";
        

        public override async Task<bool> Run()
        {
            return await Task.FromResult(true);
        }
    }
}
