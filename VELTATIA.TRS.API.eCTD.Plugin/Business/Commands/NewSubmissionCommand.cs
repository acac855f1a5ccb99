using System;
using GARVANEX.License.Interface;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using System.Threading.Tasks;
using log4net;
using System.Reflection;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Requires both the user-level Create privilege and either Grant or Own on the target
    /// application.
    /// </summary>
    public class NewSubmissionCommand : BaseCommand, ICommand, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency("eCTDXPress")]
        public Func<ILicense> License { get; set; }

        [Dependency]
        public Func<Application> GetApplication { get; set; }

        public override string Name
        {
            get { return "NewSubmissionCommandService"; }
        }

        public long ApplicationId { get; set; }

        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);
            // A missing application ID becomes 0, and the lookup result then decides.
            ApplicationId = (parameters.Length > 0) ? Convert.ToInt64(parameters[0]) : 0;
        }

        public override async Task<bool> HasPrivilege()
        {
            var result = false;
            try
            {
                var user = LoginService.Value.User;
                IPrivileges privilege = user.GetCombinedPrivileges("DEFAULT", "", user.ProductId);

                result = privilege?.GetPrivilege(AdminPrivileges.Create) ?? false;

                // Checked first, so the application is loaded only for users who may create.
                if (!result)
                {
                    return await Task.FromResult(false);
                }
                
                var application = await GetApplication().GetApplication(ApplicationId);

                IPrivileges privileges = application?.Privileges;

                // An application that is not found, or that has no privileges, disables the
                // command.
                if (privileges == null)
                {
                    return await Task.FromResult(false);
                }

                result = privileges.GetPrivilege(AccessPrivileges.Grant)
                    || privileges.GetPrivilege(AccessPrivileges.Own);
            }
            catch (Exception ex)
            {
                // Any failure in the user or application lookup is logged and treated as no
                // privilege.
                Log.Error("Failed to check privilege of current user per creating new application.", ex);
                result = false;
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
            // Drops the factories so this command holds no references after disposal.
            GetApplication = null;
            base.Dispose();
        }
    }
}
