/*
 * Decides whether the current user may open the Remove Job menu. It reads the user's combined
 * "DEFAULT" privileges on the eCTDXPress product, found by name, and checks RemoveOptions alone. A
 * missing login user, a privilege set that is not Privileges, or an exception each give false. Run
 * does nothing and reports false.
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
    /// Only the remove options privilege on eCTDXPress grants this. If that product is missing,
    /// access is denied.
    /// </summary>
    public class ValRemoveJobCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public override async Task<bool> HasPrivilege()
        {
            try
            {
                // The checks short-circuit, so a null service, value or user is rejected before
                // any member is read from it.
                if (LoginService == null || LoginService.Value == null || LoginService.Value.User == null)
                {
                    return await Task.FromResult<bool>(false);
                }

                var user = LoginService.Value.User;

                var optProduct = GetProducts().GetProductByName("eCTDXPress");
                if (optProduct != null)
                {
                    // The as cast gives null for a result of any other type, and that null is
                    // rejected just below.
                    var optPrivilege = (user.GetCombinedPrivileges("DEFAULT", "", optProduct.ID) as Privileges);

                    if (optPrivilege == null)
                    {
                        return await Task.FromResult<bool>(false);
                    }

                    // No other privilege is consulted, so option managers without RemoveOptions
                    // are denied.
                    var removeJob = optPrivilege.GetPrivilege(AdminPrivileges.RemoveOptions);

                    return await Task.FromResult<bool>(removeJob);
                }

                // This path is reached only when no product named eCTDXPress exists.
                return await Task.FromResult<bool>(false);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to check privilege of current user for access menu Remove Job.", ex);
                // Any exception from lookup or privilege reading denies access.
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
        /// Name carries a Service suffix that the class name lacks.
        /// </summary>
        public override string Name { get; } = "ValRemoveJobCommandService";
    }
}
