using System;
using System.Reflection;
using GARVANEX.License.Interface;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using System.Threading.Tasks;
using log4net;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Available when the user's combined privileges, fetched with "DEFAULT" and an empty string
    /// for the user's product, grant AdminPrivileges.Create.
    /// </summary>
    public class NewApplicationCommand : BaseCommand, ICommand, IDisposable
    {
        [Dependency("eCTDXPress")]
        public Func<ILicense> License { get; set; }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name
        {
            get { return "NewApplicationCommandService"; }
        }

        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);
        }

        public override async Task<bool> HasPrivilege()
        {
            var result = false;
            try
            {
                var user = LoginService.Value.User;
                IPrivileges privilege = user.GetCombinedPrivileges("DEFAULT", "", user.ProductId);

                // A null privilege set counts as no privilege.
                result = privilege?.GetPrivilege(AdminPrivileges.Create) ?? false;
            }
            catch (Exception ex)
            {
                // Any exception is logged and leaves result false, so a failure hides the command
                // instead of propagating.
                Log.Error("Failed to check privilege of current user per creating new application.", ex);
            }

            return await Task.FromResult(result);
        }

        public override async Task<bool> Run()
        {
            return await Task.FromResult(true);
        }

        public override void Dispose()
        {
            License = null;
            base.Dispose();
        }
    }
}
