/*
 * Grants the Remote File Manager menu when the current user's combined privileges for the product
 * named "ISM" include PubExplorerAllowModifyPubExplorer, the same flag that
 * ModifyPublicationExplorerCommandService reads for the Pub product. No privilege refresh happens
 * before the read. Any exception is logged and gives false.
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
	/// Command service for Remote File Manager.
	/// </summary>
	public class FileManagerCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name { get; } = "FileManagerCommandService";

        /// <summary>
        /// Check user privilege to access menu Remote File Manager.
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> HasPrivilege()
        {
            try 
	        {
	        var user = LoginService.Value.User;
	        var ism = GetProducts.Invoke().GetProductByName("ISM");
	        // Null combined privileges, or a set that is not a Privileges instance, fail the match
	        // and return false.
	        if (user.GetCombinedPrivileges("DEFAULT", "", ism.ID) is Privileges privileges)
            	    {
                	return privileges.GetPrivilege(AdminPrivileges.PubExplorerAllowModifyPubExplorer); 
            	    }
            	    else
            	    {
                	return await Task.FromResult(false);
            	    }
	        }
	        catch (Exception ex)
	        {
		    Log.Error("Failed to check privilege of current user for access menu Remote File Manager.", ex);
		    return await Task.FromResult(false);
	        }
        }

        /// <summary>
        /// Only the base cleanup is needed; nothing else is held here.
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
