/*
 * Answers whether the signed-in user may download files. It reads the DownloadFiles flag from the
 * combined privileges the user holds on the product named "ISM". A missing product, a missing user
 * or a null result each give false, either directly or through the catch.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Admin.Plugin.Business.Commands
{
    public class DownloadFilesCommand : BaseCommand
    {
        /// <summary>
        /// The logger is named after this class through reflection on the current method's
        /// declaring type.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// This string does not match the class name, so any code that finds this command by Name
        /// must use this text.
        /// </summary>
        public override string Name { get => "DownloadFilesCommandService"; }
        public DownloadFilesCommand()
        {
        }

        public override async Task<bool> HasPrivilege()
        {
            try
            {
                var user = this.LoginService.Value.User;
                var ism = this.GetProducts().GetProductByName("ISM");
                // If GetProductByName returned null, ism.ID throws here and the catch handles it.
                var privilege = user.GetCombinedPrivileges("DEFAULT", "", ism.ID) as Privileges;
                if (privilege == null)
                {
                    return await Task.FromResult(false);
                }
                return privilege.GetPrivilege(AdminPrivileges.DownloadFiles);
            }
            catch (Exception ex)
            {
                // Logs the exception and denies access and does not rethrow it.
                Log.Error("Failed to check privilege of current user for download files in Remote File Manager.", ex);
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
