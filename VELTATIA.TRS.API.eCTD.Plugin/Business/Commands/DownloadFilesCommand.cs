using VELTATIA.TRS.Common.Security.Interface;
using log4net;
using System;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Command for download files in remote file manager.
    /// </summary>
    public class DownloadFilesCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Gets name of the command
        /// </summary>
        public override string Name => "DownloadFilesCommandService";

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadFilesCommand"/> class.
        /// </summary>
        public DownloadFilesCommand() : base()
        {

        }

        /// <summary>
        /// Checks to see if the user has privilege to run this command
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> HasPrivilege()
        {
            // Any exception here, for instance a null user or product, is logged and turned into a
            // denial instead of reaching the caller.
            try
            {
                IUser user = LoginService.Value.User;
                // Privileges are resolved against the product named "ISM", not against the user's
                // own product.
                VELTATIA.TRS.Common.Core.Interface.IProducts products = GetProducts().GetProductByName("ISM");
                var myPrivileges = user.GetCombinedPrivileges("DEFAULT", "", products.ID) as VELTATIA.TRS.Common.Security.Base.Privileges;
                // The cast gives null when there are no combined privileges or they are of another
                // concrete type. Both cases deny.
                if (myPrivileges == null)
                {
                    return await Task.FromResult(false);
                }

                return myPrivileges.GetPrivilege(VELTATIA.TRS.Common.Data.Interface.Enums.AdminPrivileges.AccessDownloadFile);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to check privilege of current user for download files in Remote File Manager.", ex);
                return await Task.FromResult(false);
            }
        }

        /// <summary>
        /// Releases all resources used by this service.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Runs the service
        /// </summary>
        public override async Task<bool> Run()
        {
            return await Task.FromResult(false);
        }
    }
}
