/*
 * Decides whether the current user may open the Table Archive menu. HasPrivilege takes the user
 * from LoginService, resolves the ISM product by name, and reads AdmManageTableArchiveMenu from
 * the user's combined DEFAULT privileges for that product ID. Run does nothing but return false.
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
    public class TableArchiveCommandService: BaseCommand, ICommand
    {
        public override async Task<bool> HasPrivilege()
        {
            try
            {
                IUser user = LoginService.Value.User;
                IProducts product = GetProducts().GetProductByName("ISM");
                // A null or non-Privileges result fails the pattern match and denies access.
                if (!(user.GetCombinedPrivileges("DEFAULT", "", product.ID) is Privileges privilege))
                    return await Task.FromResult(false);

                return privilege.GetPrivilege(AdminPrivileges.AdmManageTableArchiveMenu); 
            }
            catch (Exception e)
            {
                // A null user or product throws on dereference, and the error is logged and
                // becomes false.
                Log.Error("Failed to check privilege of current user for access menu Table Archive.", e);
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

        public override string Name { get; } = "TableArchiveCommandService";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
