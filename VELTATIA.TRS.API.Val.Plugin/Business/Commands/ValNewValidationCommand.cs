/*
 * Decides whether the current user may open the New Validation menu. HasPrivilege guards the login
 * user, refreshes and reads the product 1 privileges, then reads the product 4 and Viewer
 * privileges. It grants access when any of six flags is set. Only a null product 1 set denies
 * access outright; missing product 4 or Viewer sets just count as false. Exceptions are logged and
 * become false, and Run reports false.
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
    /// Same checks as Change Priority, plus add options and unassociated submission access on
    /// product ID 4.
    /// </summary>
    public class ValNewValidationCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public override async Task<bool> HasPrivilege()
        {
            try
            {
                // The checks short-circuit, so no member of a null parent is read.
                if (LoginService == null || LoginService.Value == null || LoginService.Value.User == null)
                {
                    return await Task.FromResult<bool>(false);
                }

                var user = LoginService.Value.User;

                // Only product 1 is refreshed. Product 4 and Viewer privileges are read as they
                // stand.
                user.RefreshPrivileges(1);

                var viewDayPrivilege = user.GetCombinedPrivileges("DEFAULT", "", 1) as Privileges;

                // A null product 1 set returns false before product 4 or Viewer is consulted.
                if (viewDayPrivilege == null)
                {
                    return await Task.FromResult<bool>(false);
                }

                var viewDayCanChange = viewDayPrivilege.GetPrivilege(AdminPrivileges.RunOptions);
                var managerSlotCanChange = viewDayPrivilege.GetPrivilege(AdminPrivileges.ManageRemoteOptions);
                var accessRemoteSlot = viewDayPrivilege.GetPrivilege(AdminPrivileges.ManageOptions);
                // AddOptions is the one product 1 grant that Change Priority does not also check.
                var addJob = viewDayPrivilege.GetPrivilege(AdminPrivileges.AddOptions);

                // A missing privilege set for product 4 only drops that one grant; it does not
                // deny the whole check.
                var eCTDPrivilege = user.GetCombinedPrivileges("DEFAULT", "", 4) as Privileges;

                // Short-circuiting keeps GetPrivilege from being called on a null set.
                var accessUnassociatedECTD =  (eCTDPrivilege != null)
                                                && eCTDPrivilege.GetPrivilege(AdminPrivileges.AccessUnassocationECTD);

                var viewProduct = GetProducts().GetProductByName("Viewer");
                // The Viewer product is found by name. When it is absent, no privilege call is
                // made and the grant counts as false.
                var viewerPrivilege = (viewProduct == null) ? null : (user.GetCombinedPrivileges("DEFAULT", "", viewProduct.ID) as Privileges);

                var hasViewXMLPrivilege = (viewerPrivilege != null) && viewerPrivilege.GetPrivilege(AdminPrivileges.TrsView);

                // Any single flag grants access. For example, a user whose only grant is
                // AccessUnassocationECTD on product 4 passes.
                return await Task.FromResult<bool>(viewDayCanChange || managerSlotCanChange || accessRemoteSlot || addJob || accessUnassociatedECTD || hasViewXMLPrivilege);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to check privilege of current user for access menu New Validation.", ex);
                // Failures are logged and treated as no access.
                return await Task.FromResult<bool>(false);
            }
        }

        [SuppressMessage("Microsoft.Security",
        "CA2213:DisposableFieldsShouldBeDisposed",
        MessageId = "GARVANEXLicense", Justification = "Member owned by instance")]
        public override void Dispose()
        {
            base.Dispose();
        }

        public override async Task<bool> Run()
        {
            return await Task.FromResult<bool>(false);
        }

        /// <summary>
        /// This Name differs from the class name, so anything matching commands by Name must use
        /// this exact string.
        /// </summary>
        public override string Name { get; } = "ValNewValidationCommandService";
    }
}
