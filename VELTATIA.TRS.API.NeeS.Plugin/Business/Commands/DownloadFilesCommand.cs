/*
 * Grants the Remote File Manager download command when the current user's combined privileges for
 * the product named "ISM" include DownloadRemoteFiles. Unlike the Pub-based commands, no privilege
 * refresh is called before the read. Any exception is logged and gives false. Run does nothing and
 * reports false.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Base;
using System;
using System.Reflection;
using System.Threading.Tasks;
using log4net;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.Commands
{
    /// <summary>
	/// Command service for Download Files in Remote File Manager.
	/// </summary>
	public class DownloadFilesCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name { get; } = "DownloadFilesCommandService";

        /// <summary>
        /// Check user privilege to Download Files in Remote File Manager.
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> HasPrivilege()
        {
            try
            {
                var user = LoginService.Value.User;
                var ism = GetProducts.Invoke().GetProductByName("ISM");
                // The pattern match fails, and so returns false, when the combined privileges are
                // null or not a Privileges instance.
                if (user.GetCombinedPrivileges("DEFAULT", "", ism.ID) is Privileges privileges)
                {
                    return privileges.GetPrivilege(AdminPrivileges.DownloadRemoteFiles);
                }
                else
                {
                    return await Task.FromResult(false);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to check privilege of current user for download files in Remote File Manager.", ex);
                return await Task.FromResult(false);
            }
        }

        /// <summary>
        /// Only forwards to the base cleanup; this class holds no references of its own.
        /// </summary>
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
