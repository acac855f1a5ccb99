/*
 * Gates the folder management menu. HasPrivilege reads the logged-in user, resolves the ISM
 * product and checks one admin privilege in that user's combined DEFAULT privileges, while Run
 * does nothing beyond returning false. Any exception during the check is logged and becomes false.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.Common.Core.Logic;
using log4net;

namespace VELTATIA.TRS.API.Admin.Plugin.Business.Commands
{
    public class FolderManagementMenuCommand: BaseCommand, ICommand
    {
        public override async Task<bool> HasPrivilege()
        {
            try
            {
                IUser user = LoginService.Value.User;
                IProducts product = GetProducts().GetProductByName("ISM");
                // If the combined privileges are null or not a Privileges instance, the pattern
                // match fails and access is refused.
                if (!(user.GetCombinedPrivileges("DEFAULT", "", product.ID) is Privileges privilege))
                    return await Task.FromResult(false);

                return privilege.GetPrivilege(AdminPrivileges.AdmManageFolderMenu); 
            }
            catch (Exception e)
            {
                Log.Error("Failed to check privilege of current user for access menu folder management.", e);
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

        /// <summary>
        /// Name differs from the class name, and Name is the identifier this command exposes.
        /// </summary>
        public override string Name { get; } = "FolderManagementCommandService";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
