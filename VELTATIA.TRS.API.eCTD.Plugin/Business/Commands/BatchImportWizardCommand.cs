/*
 * Gates the batch import wizard on the current user's combined default-scope privileges for their
 * product. HasPrivilege is the only member with logic, and Run always reports false.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Base;
using log4net;
using System.Reflection;
using System;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    public class BatchImportWizardCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name { get; } = "BatchImportCommandService";
        public override async Task<bool> HasPrivilege()
        {
            try
            {
                var currentUser = LoginService.Value.User;
                // If the combined privileges are not a Privileges instance, including null, the
                // check denies access instead of throwing.
                if (currentUser.GetCombinedPrivileges("DEFAULT", "", currentUser.ProductId) is not Privileges
                    privilege) return await Task.FromResult(false);

                return privilege.GetPrivilege(AdminPrivileges.ExportPrivilege);
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing login user, is logged and turned into a denial
                // rather than propagating.
                Log.Error("Failed to check privilege of current user per creating job of batch import wizard.", ex);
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
