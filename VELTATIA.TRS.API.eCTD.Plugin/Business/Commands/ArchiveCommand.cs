/*
 * Decides whether the logged-in user may archive by reading the ArchiveSubmission flag from the
 * user's combined privileges for the user's current product, answering false when no privileges
 * object is found or the lookup throws.
 */
using log4net;
using System;
using System.Reflection;
using System.Threading.Tasks;

using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Queues an archive job; allowed to users whose eCTD privileges grant ArchiveSubmission.
    /// </summary>
    public class ArchiveCommand : BaseCommand, ICommand
    {
        public override string Name { get; } = "ArchiveCommandService";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override async Task<bool> HasPrivilege()
        {
            try
            {
                IUser user = LoginService.Value.User;
                // Initialize has switched the user to the eCTD product.
                Privileges privileges = user.GetCombinedPrivileges("DEFAULT", "", user.ProductId) as Privileges;
                // The "as" cast yields null for a privileges object of another type as well, so
                // that case is refused too.
                if (privileges == null)
                {
                    return await Task.FromResult(false);
                }
                return privileges.GetPrivilege(AdminPrivileges.ArchiveSubmission);
            }
            catch (Exception ex)
            {
                // A failure during the lookup is logged and reported as no privilege instead of
                // reaching the caller.
                Log.Error("Failed to check privilege of current user for archiving.", ex);
                return await Task.FromResult(false);
            }
        }
    }
}
