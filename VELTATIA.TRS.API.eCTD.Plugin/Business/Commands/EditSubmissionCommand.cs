using log4net;
using System;

using System.Threading.Tasks;

using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Command for update submission
    /// </summary>
    public class EditSubmissionCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Gets or sets func GetApplication
        /// </summary>
        [global::Unity.Dependency]
        public Func<Application> GetApplication { get; set; }

        /// <summary>
        /// Gets command name
        /// </summary>
        public override string Name => "EditSubmissionCommandService";

        /// <summary>
        /// Gets current application id
        /// </summary>
        protected long ApplicationId { get; set; }

        /// <summary>
        /// Initialize the object with the given command parameters.
        /// </summary>
        /// <param name="parameters">Command parameters.</param>
        public override void Initialize(String[] parameters)
        {
            base.Initialize(parameters);
            // A missing first parameter leaves ApplicationId at 0. A null string converts to 0,
            // and non-numeric text throws out of Initialize.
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
                // Privileges are read at application level, so every submission of the application
                // gets the same answer.
                VELTATIA.TRS.Common.Security.Interface.IPrivileges appPrivileges;
                using (Application application = this.GetApplication())
                {
                    appPrivileges = (await application.GetApplication(ApplicationId, true))?.Privileges;
                }

                // A missing application, or one without privileges, denies.
                if (appPrivileges == null)
                {
                    return await Task.FromResult(false);
                }

                // Either creating a new sequence or accessing created sequences is enough to allow
                // the command.
                returnValue = appPrivileges.GetPrivilege(
                    VELTATIA.TRS.Common.Data.Interface.Enums.AccessPrivileges.Sub_CreateNewSequence) ||
                    appPrivileges.GetPrivilege(VELTATIA.TRS.Common.Data.Interface.Enums.AccessPrivileges.Sub_AccessCreatedSequence);
            }
            catch (Exception ex)
            {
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
            // After disposal, HasPrivilege throws on the null factory inside the try and reports
            // false.
            this.GetApplication = null;
            base.Dispose();
        }
    }
}
