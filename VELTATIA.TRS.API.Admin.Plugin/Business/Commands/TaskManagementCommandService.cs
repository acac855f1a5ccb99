/*
 * Decides access to task management by reading AdmManageTask from the current user's combined
 * DEFAULT privileges under the product named Administration, unlike the ISM lookups elsewhere. Run
 * returns false without acting.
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
    public class TaskManagementCommandService : BaseCommand, ICommand
    {
        public override async Task<bool> HasPrivilege()
        {
            try
            {
                IUser user = LoginService.Value.User;
                // If this lookup yields null, reading product.ID throws and the catch returns
                // false.
                IProducts product = GetProducts().GetProductByName("Administration");
                // A result that is not a Privileges instance denies access before AdmManageTask is
                // read.
                if (!(user.GetCombinedPrivileges("DEFAULT", "", product.ID) is Privileges privilege))
                    return await Task.FromResult(false);

                // Only the single AdmManageTask flag decides here, while UsersGroupsCommand
                // accepts this flag among others.
                return privilege.GetPrivilege(AdminPrivileges.AdmManageTask); 
            }
            catch (Exception e)
            {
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

        public override string Name { get; } = "TaskManagementCommandService";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
