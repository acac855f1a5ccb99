/*
 * Decides whether the current user may use the import wizard by reading the CanCreateJobs admin
 * right from the user's combined privileges; Run returns false, and Initialize and Dispose only
 * defer to the base class.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using log4net;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <inheritdoc />
    /// <summary>
    /// Import wizard command.
    /// </summary>
    public class ImportWizardCommand : BaseCommand
    {
        private static readonly ILog Log =
           LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <inheritdoc />
        public override string Name => "ImportCommandService";

        /// <inheritdoc />
        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);
        }

        /// <inheritdoc />
        /// <summary>
        /// The has privilege.
        /// </summary>
        public override async Task<bool> HasPrivilege()
        {
            try
            {
                // Any exception here, for instance from a missing user, is logged below and turned
                // into a denial.
                var user = LoginService.Value.User;
                // Because of the cast, a privileges object of another type counts as null and
                // denies access just as no privileges at all would.
                var privileges = user.GetCombinedPrivileges("DEFAULT", string.Empty, user.ProductId) as Privileges;
                if (privileges == null)
                {
                    return await Task.FromResult(false);
                }
                else
                {
                    return privileges.GetPrivilege(AdminPrivileges.CanCreateJobs);
                }
            }
            catch (Exception ex)
            {
                // The cause is logged before returning false, so a denial that came from a failure
                // can be told apart from a missing right.
                Log.Error("Failed to check privilege of current user per creating job of import wizard.", ex);
                return await Task.FromResult(false);
            }
        }

        /// <inheritdoc />
        public override void Dispose()
        {
            base.Dispose();
        }

        /// <inheritdoc />
        /// <summary>
        /// Executes command.
        /// </summary>
        public override async Task<bool> Run()
        {
            return await Task.FromResult(false);
        }
    }
}
