/*
 * Opens the Users And Groups menu when the current user holds any of AdmManageTask,
 * AdmManageUserGroupAccess or AdmManageGroups under the ISM product. Unlike the sibling commands,
 * a missing product or a non-Privileges result falls through to the default false instead of
 * throwing or returning early. Run returns false without acting.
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
    public class UsersGroupsCommand : BaseCommand, ICommand
    {
        public override async Task<bool> HasPrivilege()
        {
            // Starts false and changes only when every lookup succeeds, so each unmatched path
            // returns false.
            bool accessMenu = false;
            try
            {
                if (LoginService == null || LoginService.Value == null || LoginService.Value.User == null)
                {
                    return await Task.FromResult(accessMenu);
                }

                IUser user = LoginService.Value.User;
                IProducts product = GetProducts().GetProductByName("ISM");
                // A null product skips the privilege check entirely rather than throwing on
                // product.ID.
                if (product != null)
                {
                    if (user.GetCombinedPrivileges("DEFAULT", "", product.ID) is Privileges privilege)
                    {
                        // Flags are tested in order and the test stops at the first true one, so a
                        // user with only AdmManageGroups passes after two false checks.
                        accessMenu = privilege.GetPrivilege(AdminPrivileges.AdmManageTask) ||
                                     privilege.GetPrivilege(AdminPrivileges.AdmManageUserGroupAccess) ||
                                     privilege.GetPrivilege(AdminPrivileges.AdmManageGroups);
                    }
                }

                return await Task.FromResult(accessMenu);
            }
            catch (Exception e)
            {
                Log.Error("Failed to check privilege of current user for access menu Users And Groups.", e);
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

        public override string Name { get; } = "UsersGroupsCommandService";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
