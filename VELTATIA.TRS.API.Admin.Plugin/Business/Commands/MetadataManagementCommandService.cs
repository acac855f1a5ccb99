/*
 * Checks whether the current user holds the AdmManageMetadataMapping privilege under the ISM
 * product, and Run returns false without acting. The user comes from LoginService.Value, the
 * product from GetProducts by name, and the privilege from the user's combined DEFAULT privileges
 * for that product ID.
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
    public class MetadataManagementCommandService : BaseCommand, ICommand
    {
        public override async Task<bool> HasPrivilege()
        {
            try
            {
                IUser user = LoginService.Value.User;
                IProducts product = GetProducts().GetProductByName("ISM");
                // A result that is null or of another IPrivileges type fails the pattern match and
                // yields false before any flag is read.
                if (!(user.GetCombinedPrivileges("DEFAULT", "", product.ID) is Privileges privilege))
                    return await Task.FromResult(false);

                return privilege.GetPrivilege(AdminPrivileges.AdmManageMetadataMapping); 
            }
            catch (Exception e)
            {
                Log.Error("Failed to check privilege of current user for access menu cluster management.", e);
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

        public override string Name { get; } = "MetadataManagementCommandService";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
