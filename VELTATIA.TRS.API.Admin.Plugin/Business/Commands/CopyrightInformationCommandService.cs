using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Admin.Plugin.Business.Commands
{
    public class CopyrightInformationCommandService : BaseCommand
    {
        /// <summary>
        /// Reflection on the current method gives the declaring type, so the logger is named after
        /// this class.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// nameof ties Name to the class name, so renaming the class also changes the Name that
        /// callers see.
        /// </summary>
        public override string Name { get => nameof(CopyrightInformationCommandService); }
        public CopyrightInformationCommandService()
        {
        }

        public override async Task<bool> HasPrivilege()
        {
            try
            {
                var user = this.LoginService.Value.User;
                var ism = this.GetProducts().GetProductByName("ISM");
                // The fixed "DEFAULT" and empty-string arguments are the same for every command
                // here, and only the product ID varies. The as cast gives null instead of throwing
                // when the result is not a Privileges instance.
                var privilege = user.GetCombinedPrivileges("DEFAULT", "", ism.ID) as Privileges;
                if (privilege == null)
                {
                    return await Task.FromResult(false);
                }
                return privilege.GetPrivilege(AdminPrivileges.CopyrightInformation);
            }
            catch (Exception ex)
            {
                // The exception is logged here and not rethrown, so a caller cannot tell a failure
                // from a plain denial.
                Log.Error("Failed to check privilege of current user for access menu Copyright Information.", ex);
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
