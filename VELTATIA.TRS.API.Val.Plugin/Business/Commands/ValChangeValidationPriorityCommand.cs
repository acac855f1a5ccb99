/*
 * Decides whether the current user may open the Change Priority menu. HasPrivilege first rejects a
 * missing login service, value or user. It then reloads and reads the product 1 privileges and
 * looks up the Viewer product, and OR-s the four results together. A null privilege set for
 * product 1 denies access outright, even when the user has a Viewer grant. Exceptions are logged
 * and become false, and Run reports false.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using log4net;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using Unity;

namespace VELTATIA.TRS.API.Val.Plugin.Business.Commands
{
    /// <summary>
    /// Visible to users with run or manage options privileges on product ID 1, or with view
    /// privilege on the Viewer product.
    /// </summary>
    public class ValChangeValidationPriorityCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public override async Task<bool> HasPrivilege()
        {
            try
            {
                // The checks short-circuit from left to right, so each member is touched only
                // after its parent was found non-null.
                if (LoginService == null || LoginService.Value == null || LoginService.Value.User == null)
                {
                    return await Task.FromResult<bool>(false);
                }

                var user = LoginService.Value.User;

                // Privileges are reloaded for product 1 before they are read.
                user.RefreshPrivileges(1);

                // The as cast yields null when the combined result is not a Privileges object.
                var privilege = user.GetCombinedPrivileges("DEFAULT", "", 1) as Privileges;
                if (privilege == null)
                {
                    // Returning here skips the Viewer check entirely, so product 1 privileges gate
                    // the whole result.
                    return await Task.FromResult<bool>(false);
                }
                // Whatever the variable names say, these three read RunOptions,
                // ManageRemoteOptions and ManageOptions in that order.
                var viewDayCanChange = privilege.GetPrivilege(AdminPrivileges.RunOptions);
                var managerSlotCanChange = privilege.GetPrivilege(AdminPrivileges.ManageRemoteOptions);
                var accessRemoteSlot = privilege.GetPrivilege(AdminPrivileges.ManageOptions);

                var viewProduct = GetProducts().GetProductByName("Viewer");
                // A missing Viewer product only drops the view grant.
                privilege = (viewProduct == null) ? null : (user.GetCombinedPrivileges("DEFAULT", "", viewProduct.ID) as Privileges);
                var hasViewXMLPrivilege = (privilege != null) && privilege.GetPrivilege(AdminPrivileges.TrsView);

                // One true flag is enough. For example, a user with only TrsView on Viewer passes.
                return await Task.FromResult<bool>(viewDayCanChange || managerSlotCanChange || accessRemoteSlot || hasViewXMLPrivilege);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to check privilege of current user for access menu Change Priority.", ex);
                // Any failure during lookup or reading is treated as no access.
                return await Task.FromResult<bool>(false);
            }
        }

        [SuppressMessage("Microsoft.Security",
        "CA2213:DisposableFieldsShouldBeDisposed",
        MessageId = "GARVANEXLicense", Justification = "Member owned by instance")]
        public override void Dispose()
        {
            // No instance state is released here beyond what the base class handles.
            base.Dispose();
        }

        public override async Task<bool> Run()
        {
            return await Task.FromResult<bool>(false);
        }

        public override string Name { get; } = "ValChangeValidationPriorityCommand";
    }
}
