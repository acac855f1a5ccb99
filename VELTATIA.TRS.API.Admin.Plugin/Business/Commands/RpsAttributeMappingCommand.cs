/*
 * Decides whether the current user may manage Rps attribute mapping by reading
 * RpsAttrMappingMenuManageAdmin from the user's combined DEFAULT privileges. No product is
 * resolved, and Run returns false without acting. Failures at any step are logged and treated as
 * no access.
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
    public class RpsAttributeMappingCommand: BaseCommand, ICommand
    {
        public override async Task<bool> HasPrivilege()
        {
            try
            {
                IUser user = LoginService.Value.User;
                // The two-argument overload is used, so no product ID narrows the lookup, and a
                // non-Privileges result denies access.
                if (!(user.GetCombinedPrivileges("DEFAULT", "") is Privileges privilege))
                    return await Task.FromResult(false);

                return privilege.GetPrivilege(AdminPrivileges.RpsAttrMappingMenuManageAdmin); 
            }
            catch (Exception e)
            {
                // Exceptions, such as the one from a null user, are logged and treated as no
                // access.
                Log.Error("Failed to check privilege of current user for Publisher attribute mapping.", e);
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

        public override string Name { get; } = "RpsAttributeMappingCommandService";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
