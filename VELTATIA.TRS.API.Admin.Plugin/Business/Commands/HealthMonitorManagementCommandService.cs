/*
 * Decides whether the current user may open the Health Monitor Management menu. HasPrivilege takes
 * the user from LoginService, finds the product named ISM and gets the user's combined privileges
 * for DEFAULT, an empty second argument and that product's ID. It then returns the
 * AdmManageHealthMonitorMenu flag, and Run only returns false.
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
    public class HealthMonitorManagementCommandService : BaseCommand, ICommand
    {
        public override async Task<bool> HasPrivilege()
        {
            try
            {
                IUser user = LoginService.Value.User;
                IProducts product = GetProducts().GetProductByName("ISM");
                if (!(user.GetCombinedPrivileges("DEFAULT", "", product.ID) is Privileges privilege))
                    return await Task.FromResult(false);

                return privilege.GetPrivilege(AdminPrivileges.AdmManageHealthMonitorMenu); 
            }
            catch (Exception e)
            {
                // A null user, or a null product from the lookup, throws on dereference and ends
                // up here, where the error is logged and access is denied.
                Log.Error("Failed to check privilege of current user for access menu Health Monitor Management.", e);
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

        public override string Name { get; } = "HealthMonitorManagementCommandService";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
