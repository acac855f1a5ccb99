/*
 * Gates the recycle-bin command on one admin privilege. HasPrivilege takes the logged-in user's
 * combined privileges for the product named "ISM" and reads FORMAT_ACCESS from them. It returns
 * false when those privileges are not a Privileges object or when any step throws. Run does no
 * work and always reports false.
 */
using log4net;
using System;
using System.Reflection;
using System.Threading.Tasks;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    public class AccessRecycleBinCommand : BaseCommand, ICommand
    {
        public override string Name { get; } = "AccessRecycleBinCommandService";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override async Task<bool> HasPrivilege()
        {
            try
            {
                IUser user = LoginService.Value.User;
                IProducts EctdTemplates = GetProducts().GetProductByName("ISM");
                // The "as" cast gives null when the combined result is not a Privileges instance,
                // and the next check turns that into a denial.
                Privileges rb_enable_privileges = user.GetCombinedPrivileges("DEFAULT", "", EctdTemplates.ID) as Privileges;

                if (rb_enable_privileges == null)
                {
                    return await Task.FromResult(false);
                }
                return rb_enable_privileges.GetPrivilege(AdminPrivileges.FORMAT_ACCESS);
            }
            catch (Exception ex)
            {
                // Any failure here, such as a null user or product before its members are read, is
                // logged and treated as no privilege.
                Log.Error("Failed to check privilege of current user for access menu Remote File Manager.", ex);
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
