/*
 * Answers whether the signed-in user may remove a user group. It checks the login service, user,
 * "ISM" product and Privileges result for null one after another, and only when all are present
 * does it read the DeleteUserGroup flag. A missing piece leaves result at false, and an exception
 * is logged and also gives false.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Admin.Plugin.Business.Commands
{
    public class DeleteUserGroupCommandService : BaseCommand
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// This hard-coded Name matches the class name, but it will not follow a rename the way
        /// nameof would.
        /// </summary>
        public override string Name { get => "DeleteUserGroupCommandService"; }
        public DeleteUserGroupCommandService()
        {
        }

        public override async Task<bool> HasPrivilege()
        {
            // Stays false unless every lookup below succeeds, so each early exit or skipped branch
            // denies access.
            bool result = false;
            try
            {
                // Evaluation short-circuits left to right, so Value is read only when LoginService
                // is set, and User only when Value is set.
                if (this.LoginService == null || this.LoginService.Value == null || this.LoginService.Value.User == null)
                {
                    return await Task.FromResult(result);
                }

                var user = this.LoginService.Value.User;
                var ism = this.GetProducts().GetProductByName("ISM");
                // With this check a missing "ISM" product gives false without throwing, and the
                // catch is not reached.
                if (ism != null)
                {
                    var privilege = user.GetCombinedPrivileges("DEFAULT", "", ism.ID) as Privileges;
                    if (privilege != null)
                    {
                        result = privilege.GetPrivilege(AdminPrivileges.DeleteUserGroup);
                    }
                }

                return await Task.FromResult(result);
            }
            catch (Exception ex)
            {
                // Only unexpected failures from the lookups reach this point, because the expected
                // nulls are handled above.
                Log.Error("Failed to check privilege of current user for remove user group", ex);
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
