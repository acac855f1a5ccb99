using VELTATIA.TRS.Common.Security.Interface;
using log4net;
using System;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Command for Magaging remote file.
    /// </summary>
    public class FileManagerCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Gets Name for backend.
        /// </summary>
        public override string Name { get; } = "FileManagerCommandService";


        /// <summary>
        /// Initializes a new instance of the <see cref="FileManagerCommand"/> class.
        /// </summary>
        public FileManagerCommand() : base()
        {

        }

        /// <summary>
        /// Checks to see if the user has privilege to run this command.
        /// </summary>
        /// <returns>Status of whether access run with right or not</returns>
        public override async Task<bool> HasPrivilege()
        {
            // Any exception here, for instance a null user or product, is logged and turned into a
            // denial.
            try
            {
                IUser user = LoginService.Value.User;
                // Privileges are resolved against the product named "ISM", not against the user's
                // own product.
                VELTATIA.TRS.Common.Core.Interface.IProducts products = GetProducts().GetProductByName("ISM");
                var myPrivileges = user.GetCombinedPrivileges("DEFAULT", "", products.ID) as VELTATIA.TRS.Common.Security.Base.Privileges;
                if (myPrivileges == null)
                {
                    return await Task.FromResult(false);
                }

                // Managing remote files requires PowerAdministration, while downloading them needs
                // only AccessDownloadFile.
                return myPrivileges.GetPrivilege(VELTATIA.TRS.Common.Data.Interface.Enums.AdminPrivileges.PowerAdministration);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to check privilege of current user for access menu Remote File Manager.", ex);
                return await Task.FromResult(false);
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Runs the service.
        /// </summary>
        public override async Task<bool> Run()
        {
            return await Task.FromResult(false);
        }
    }
}
