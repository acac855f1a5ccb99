/*
 * Grants the command when the license service registered as "ISM" reports the logged-in user as
 * active for their product. Run always succeeds, and Dispose drops the license factory before base
 * cleanup.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using log4net;
using System.Reflection;
using Unity;
using System;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    public class CheckProductPermissionCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        public override string Name => "CheckProductPermissionCommandService";

        [Dependency("ISM")]
        public Func<ICSCLicense> GetGARVANEXLicense { get; set; }

        public override Task<bool> HasPrivilege()
        {
            // Starts as false, so any failure below, from a null user to a throwing license call,
            // leaves the answer as a denial.
            var hasLicense = false;
            try
            {
                var loginService = LoginService.Value;
                var currentUser = loginService.User;
                hasLicense = GetGARVANEXLicense().IsActiveUser(currentUser.ProductId, currentUser.ID, true);
            }
            catch (Exception ex)
            {
                Log.Error("CheckProductPermissionCommand throws exception", ex);
            }

            return Task.FromResult(hasLicense);
        }

        public override async Task<bool> Run()
        {
            return await Task.FromResult(true);
        }

        public override void Dispose()
        {
            // Once the factory is cleared, a later HasPrivilege throws inside its try, and that is
            // answered with false rather than an unhandled error.
            GetGARVANEXLicense = null;
            base.Dispose();
        }
    }
}
