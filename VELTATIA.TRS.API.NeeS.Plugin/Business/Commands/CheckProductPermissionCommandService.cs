/*
 * Grants the command when the license service reports the current user as an active user for that
 * user's current product. An exception, including one from a missing license factory or login
 * service, is logged and gives false.
 */
using VELTATIA.TRS.Common.Data.Interface;
using System;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Core.Interface;
using log4net;
using System.Reflection;

namespace VELTATIA.TRS.API.NeeS.Plugin.Business.Commands
{
    public class CheckProductPermissionCommandService : BaseCommand, ICommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name
        {
            get
            {
                return "CheckProductPermissionCommandService";
            }
        }

        public override Task<bool> HasPrivilege()
        {
            bool hasPrivilege = false;
            try
            {
                var user = LoginService.Value.User;
                // The user's own ProductId is passed, which BaseCommand.Initialize sets to the Pub
                // product if it ran first.
                hasPrivilege = GetGARVANEXLicense.Invoke().IsActiveUser(user.ProductId, user.ID, true);
            }
            catch (Exception ex)
            {
                Log.Error("CheckProductPermissionCommandService throws exception", ex);
            }
            // The method is not async, so the result is wrapped in a completed task.
            return Task.FromResult(hasPrivilege);
        }

        public override void Dispose()
        {
            GetGARVANEXLicense = null;

            base.Dispose();
        }

        public override async Task<bool> Run()
        {
            return await Task.FromResult(false);
        }
    }
}
