/*
 * Decides access to the Users And Groups Access tab by checking AdmManageUserGroupAccess in the
 * current user's combined DEFAULT privileges for the ISM product. HasPrivilege guards against a
 * missing LoginService, its Value or the user before any lookup, and Run returns false without
 * acting.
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
    public class UsersAndGroupsAccessCommand: BaseCommand, ICommand
    {
        public override async Task<bool> HasPrivilege()
        {
            try
            {
                // The checks run left to right, so each later access happens only once the earlier
                // one is non-null.
                if (LoginService == null || LoginService.Value == null || LoginService.Value.User == null)
                {
                    return await Task.FromResult(false);
                }

                IProducts product = GetProducts().GetProductByName("ISM");
                // The as-cast leaves privilege null for any result that is not a Privileges
                // instance, and the next check turns that into false.
                IPrivileges privilege = LoginService.Value.User.GetCombinedPrivileges("DEFAULT", "", product.ID) as Privileges;

                if (privilege == null)
                    return await Task.FromResult(false);

                return await Task.FromResult(privilege.GetPrivilege(AdminPrivileges.AdmManageUserGroupAccess));
            }
            catch (Exception e)
            {
                Log.Error("Failed to check privilege of current user for tab Users And Groups Access.", e);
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

        public override string Name { get; } = "UsersAndGroupsAccessCommandService";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
