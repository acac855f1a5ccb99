/*
 * Gates the security settings command service. HasPrivilege reads the signed-in user from
 * LoginService and looks up the ISM product through the injected GetProducts factory. It grants
 * access to administrators or to users whose combined privileges on that product hold the
 * security-setting right.
 */
using log4net;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Commands
{
    public class SecuritySettingsCommand : BaseCommand, ICommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name { get; } = "SecuritySettingsCommandService";

        [Dependency]
        public Func<IProducts> GetProducts { get; set; }

        /// <summary>
        /// Allowed for an administrator, or a user whose combined ISM privileges hold the right to
        /// manage the security settings (the platform's security settings right).
        /// </summary>
        public override async Task<bool> HasPrivilege()
        {
            try
            {
                var user = LoginService.Value?.User;
                // A missing login value or user denies access before the product list is read.
                if (user == null)
                {
                    return await Task.FromResult(false);
                }

                var product = GetProducts().GetProductByName("ISM");
                // When no ISM product is found, privileges stay null, so only IsAdmin can grant
                // access.
                var privileges = product == null ? null : user.GetCombinedPrivileges("DEFAULT", "", product.ID);
                return await Task.FromResult(user.IsAdmin() || (privileges != null && privileges.GetPrivilege(AdminPrivileges.AdmManageSecuritySetting)));
            }
            catch (Exception e)
            {
                // Any failure, including one from GetProducts or the privilege lookup, is logged
                // and treated as a denial.
                Log.Error("Failed to check the security settings privilege of the current user.", e);
                return await Task.FromResult(false);
            }
        }
    }
}
