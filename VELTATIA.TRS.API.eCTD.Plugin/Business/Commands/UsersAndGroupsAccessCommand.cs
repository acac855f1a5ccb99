/*
 * Decides whether the logged-in user may use the Users And Groups Access tab. It checks the user's
 * combined privileges for the ISM product for the users-and-groups access admin privilege. Run
 * does no work and reports false.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    public class UsersAndGroupsAccessCommand : BaseCommand
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public UsersAndGroupsAccessCommand()
        {
        }

        public override string Name { get; } = "UsersAndGroupsAccessCommandService";

        public override async Task<bool> HasPrivilege()
        {
            try
            {
                // If the login service, its value or its user is missing, the method returns false
                // before any product lookup.
                if (LoginService == null || LoginService.Value == null || LoginService.Value.User == null)
                {
                    return await Task.FromResult(false);
                }

                IProducts enterpriseService = GetProducts().GetProductByName("ISM");

                // The as-cast yields null when the combined privileges are not a Privileges
                // instance, and the next check turns that into a denial.
                var userPrivileges = LoginService.Value.User.GetCombinedPrivileges("DEFAULT", string.Empty, enterpriseService.ID) as Privileges;
                if (userPrivileges == null)
                {
                    return await Task.FromResult(false);
                }

                return await Task.FromResult(userPrivileges.GetPrivilege(AdminPrivileges.TRSAdmin_MN_Users_and_groups_access));
            }
            catch (Exception ex)
            {
                // Any exception is logged and counted as no privilege rather than passed to the
                // caller. A null ISM product, for example, throws when its ID is read.
                Log.Error("Failed to check privilege of current user for tab Users And Groups Access.", ex);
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
    }
}
