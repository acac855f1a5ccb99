/*
 * Checks whether the logged-in user may use publisher attribute mapping by reading the
 * PubAttributeMappingMenu flag from the user's combined DEFAULT privileges. Unlike the ISM-scoped
 * commands, no product lookup is made, so no product ID is passed. Run does nothing and returns
 * false.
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
    public class PubAttributeMappingCommand: BaseCommand, ICommand
    {
        public override async Task<bool> HasPrivilege()
        {
            try
            {
                IUser user = LoginService.Value.User;
                // Only a Privileges instance is accepted, and anything else, including null,
                // denies access.
                if (!(user.GetCombinedPrivileges("DEFAULT", "") is Privileges privilege))
                    return await Task.FromResult(false);

                return privilege.GetPrivilege(AdminPrivileges.PubAttributeMappingMenu); 
            }
            catch (Exception e)
            {
                // Any exception, for example from a null user, is logged and mapped to false.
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

        public override string Name { get; } = "PubAttributeMappingCommandService";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
