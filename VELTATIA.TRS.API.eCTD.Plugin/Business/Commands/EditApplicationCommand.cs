using System;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Security.Interface;
using log4net;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Command for update application
    /// </summary>
    public class EditApplicationCommand : BaseCommand
    {

        #region private fields
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        /// <summary>
        /// Gets or sets func license
        /// </summary>
        [global::Unity.Dependency("eCTDXPress")]
        public Func<GARVANEX.License.Interface.ILicense> License { get; set; }

        /// <summary>
        /// Gets or sets func get application
        /// </summary>
        [global::Unity.Dependency]
        public Func<Application> GetApplication { get; set; }

        /// <summary>
        /// Gets model name for back-end
        /// </summary>
        public override string Name => "EditApplicationCommandService";

        /// <summary>
        /// Gets or sets current application id
        /// </summary>
        public long ApplicationId { get; set; }

        /// <summary>
        /// Initialize the object with the given command parameters.
        /// </summary>
        /// <param name="parameters">Command parameters.</param>
        public override void Initialize(String[] parameters)
        {
            base.Initialize(parameters);
            // A missing first parameter leaves ApplicationId at 0. A null string converts to 0,
            // and non-numeric text throws out of Initialize because nothing here catches it.
            this.ApplicationId = parameters.Length > 0 ? Convert.ToInt64(parameters[0]) : 0;
        }

        /// <summary>
        /// Checks to see if the user has privilege to run this command
        /// </summary>
        /// <returns>boolean</returns>
        public override async Task<bool> HasPrivilege()
        {
            bool returnValue = false;
            try
            {
                IUser user = LoginService.Value.User;
                // Privileges come from the application itself, so the answer depends on the
                // ApplicationId set in Initialize.
                VELTATIA.TRS.Common.Security.Interface.IPrivileges appPrivileges =
                    (await this.GetApplication().GetApplication(ApplicationId, true))?.Privileges;

                // A missing application, or one without privileges, denies.
                if (appPrivileges == null)
                {
                    return await Task.FromResult(false);
                }

                // Either updating an existing application or just accessing it is enough to allow
                // the command.
                returnValue = appPrivileges.GetPrivilege(
                       VELTATIA.TRS.Common.Data.Interface.Enums.AccessPrivileges.Appl_UpdateExistingApp) ||
                   appPrivileges.GetPrivilege(VELTATIA.TRS.Common.Data.Interface.Enums.AccessPrivileges.Appl_AccessApp);
            }
            catch (Exception ex)
            {
                // Any exception is logged and becomes a denial.
                Log.Error("Failed to check privilege of current user per creating new application.", ex);
                returnValue = false;
            }
            return await Task.FromResult(returnValue);
        }

        /// <summary>
        /// Runs the service
        /// </summary>
        public override async Task<bool> Run()
        {
            return await Task.FromResult(true); // Default method do nothing basing on original logic
        }

        /// <summary>
        /// Releases all resources used by this service.
        /// </summary>
        public override void Dispose()
        {
            // Once the factories are null, a later HasPrivilege call throws NullReferenceException
            // inside the try, and the catch turns it into a denial.
            this.License = null;
            this.GetApplication = null;
            base.Dispose();
        }
    }
}
