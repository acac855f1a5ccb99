/*
 * Decides whether the current user holds a qualifying privilege on the ISM, eCTDXPress or Viewer
 * product. Each product is looked up by name, and the user's combined "DEFAULT" privileges for
 * that product ID are read. HasPrivilege carries one flag through three guarded blocks, and each
 * later block runs only while the flag is still false. Run does no work and reports false. Dispose
 * clears the license reference before base disposal.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using log4net;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Utility.Helper;
using Unity;

namespace VELTATIA.TRS.API.Val.Plugin.Business.Commands
{
    /// <summary>
    /// Grants access when any of three products gives a qualifying privilege, checked in order and
    /// stopping at the first match.
    /// </summary>
    public class CheckProductPermissionCommandService : BaseCommand
    {
        /// <summary>
        /// The logger is keyed to the declaring type, so entries carry this class name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name
        {
            get
            {
                // The fixed name matches the class name.
                return "CheckProductPermissionCommandService";
            }
        }

        public override Task<bool> HasPrivilege()
        {
            bool rVal = false;
            try
            {
                var user = LoginService.Value.User;
                // ISM is checked first and grants access only through AccessGARVANEX.
                var product = GetProducts().GetProductByName("ISM");
                if (product != null)
                {
                    // A product that is missing, or privileges that are not Privileges, simply
                    // leave the result false and the next product is tried.
                    Privileges priv = user.GetCombinedPrivileges("DEFAULT", "", product.ID) as Privileges;
                    if (priv != null)
                    {
                        rVal = priv.GetPrivilege(AdminPrivileges.AccessGARVANEX);
                    }
                }

                // This block is reached only when ISM gave nothing.
                if (!rVal)
                {
                    var optProduct = GetProducts().GetProductByName("eCTDXPress");
                    if (optProduct != null)
                    {
                        Privileges priv = user.GetCombinedPrivileges("DEFAULT", "", optProduct.ID) as Privileges;
                        if (priv != null)
                        {
                            // Any one of the four option privileges is enough. Because ||
                            // short-circuits, the remaining flags are not read once one is true.
                            rVal = priv.GetPrivilege(AdminPrivileges.RunOptions) ||
                                   priv.GetPrivilege(AdminPrivileges.ManageOptions) ||
                                   priv.GetPrivilege(AdminPrivileges.ManageRemoteOptions) ||
                                   priv.GetPrivilege(AdminPrivileges.AddOptions);
                        }
                    }
                }

                if (!rVal)
                {
                    var viewerProuct = GetProducts().GetProductByName("Viewer");
                    if (viewerProuct != null)
                    {
                        Privileges priv = user.GetCombinedPrivileges("DEFAULT", "", viewerProuct.ID) as Privileges;
                        if (priv != null)
                        {
                            // Viewer is the last fallback, and only TrsView counts.
                            rVal = priv.GetPrivilege(AdminPrivileges.TrsView);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // An exception always ends with false being returned. The flag only becomes true
                // after a whole assignment completes, and every later block is then skipped, so
                // nothing after that point can throw.
                Log.Error("CheckProductPermissionCommandService throws exception", ex);
            }

            // The method is not async, so the synchronous result is wrapped in a completed task.
            return Task.FromResult(rVal);
        }

        [SuppressMessage("Microsoft.Security",
        "CA2213:DisposableFieldsShouldBeDisposed",
        MessageId = "GARVANEXLicense", Justification = "Member owned by instance")]
        public override void Dispose()
        {
            // The license reference is cleared before base.Dispose runs.
            GetGARVANEXLicense = null;

            base.Dispose();
        }

        public override async Task<bool> Run()
        {
            // Run performs no action and always reports false.
            return await Task.FromResult<bool>(false);
        }
    }
}
