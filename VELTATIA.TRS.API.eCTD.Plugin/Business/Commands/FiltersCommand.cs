using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using log4net;
using System;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Command for update filter
    /// </summary>
    public class FiltersCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Gets or sets func GetGrantedEctdApplication
        /// </summary>
        [global::Unity.Dependency]
        public Func<VELTATIA.TRS.Common.Core.Interface.IGrantedEctdApplication> GetGrantedEctdApplication { get; set; }


        /// <summary>
        /// Checks to see if the user has privilege to run this command
        /// </summary>
        /// <returns>boolean</returns>
        public override async Task<bool> HasPrivilege()
        {
            // Access is allowed as soon as the user is granted to at least one application.
            if (this.CanAccessApps())
            {
                return await Task.FromResult(true);
            }

            return await Task.FromResult(false);
        }

        /// <summary>
        /// Gets command name
        /// </summary>
        public override string Name => "FiltersCommandService";

        /// <summary>
        /// Runs the service
        /// </summary>
        public override async Task<bool> Run()
        {
            return await Task.FromResult(true); // Default method do nothing basing on original logic
        }

        private bool CanAccessApps()
        {
            try
            {
                var loginService = this.LoginService;
                // A missing login service, login value or user denies before the
                // granted-application lookup runs.
                if (loginService == null || loginService.Value == null || loginService.Value.User == null)
                {
                    return false;
                }

                // An exception from this lookup is logged and becomes a denial.
                return this.GetGrantedEctdApplication().IsGrantedUserToAnyApplication(loginService.Value.User, true);
            }
            catch (Exception ex)
            {
                Log.Error("CanAccessApps throws error: ", ex);
                return false;
            }
        }
    }
}
