using log4net;
using System;

using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Command for FavoritesManagement
    /// </summary>
    public class FavoritesManagementCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        ///  Checks to see if the user has privilege to run this command
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> HasPrivilege()
        {
            bool returnValue = false;
            try
            {
                // Privileges are resolved against the user's own ProductId. Null privileges count
                // as a denial, and after an exception returnValue stays false.
                returnValue = this.LoginService.Value.User.GetCombinedPrivileges("DEFAULT",
                    "", this.LoginService.Value.User.ProductId)?.GetPrivilege(
                        VELTATIA.TRS.Common.Data.Interface.Enums.AdminPrivileges.AccessCopySavedInformation) ?? false;
            }
            catch (Exception ex)
            {
                Log.Error("FavoritesManagementCommand throws exception", ex);
            }
            return await Task.FromResult(returnValue);
        }

        /// <summary>
        /// Gets name of the command
        /// </summary>
        public override string Name => "FavoritesManagementCommandService";

        /// <summary>
        /// Runs the service
        /// </summary>
        public override async Task<bool> Run()
        {
            return await Task.FromResult(true);
        }
    }
}
