using System;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;
using log4net;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Command for update regional metadata
    /// </summary>
    public class EditRegionalMetadataCommand : BaseCommand
    {
        #region private fields
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion


        #region public methods and properties

        /// <summary>
        /// Gets or sets application logic
        /// </summary>
        [global::Unity.Dependency]
        public Lazy<Application> ApplicationLogic { get; set; }

        /// <summary>
        /// Gets or sets id of framework
        /// </summary>
        [global::Unity.Dependency]
        public Lazy<EctdFrameworkCommon> GetEctdFrameworkCommonFunc { get; set; }

        /// <summary>
        /// Gets command name
        /// </summary>
        public override string Name => "EditRegionalMetadataCommandService";

        /// <summary>
        /// Gets current application id
        /// </summary>
        protected long ApplicationId { get; set; }

        /// <summary>
        /// Gets current submission key
        /// </summary>
        protected long SubmissionKey { get; set; }

        /// <summary>
        /// Initialize the object with the given command parameters.
        /// </summary>
        /// <param name="parameters">Command parameters.</param>
        public override void Initialize(String[] parameters)
        {
            base.Initialize(parameters);

            // long.Parse throws on non-numeric or out-of-range text. Missing parameters default
            // the application id and submission key to 0.
            this.ApplicationId = parameters.Length > 0 ? long.Parse(parameters[0]) : 0;
            this.SubmissionKey = parameters.Length > 1 ? long.Parse(parameters[1]) : 0;
        }

        /// <summary>
        /// Checks to see if the user has privilege to run this command
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> HasPrivilege()
        {
            bool returnValue = false;
            try
            {
                // A null application or a non-SubmissionCollection result gives a null submission
                // through the null-conditional calls, and so a denial without any exception.
                var app = (await this.ApplicationLogic.Value.GetApplication(this.ApplicationId, true))?.Submissions
                    as VELTATIA.TRS.Common.Core.Logic.SubmissionCollection;
                var submission = app?.GetSubmission(this.SubmissionKey);

                // A null submission or a null privilege set counts as no privilege.
                returnValue = submission?.Privileges?.GetPrivilege(AccessPrivileges.Sub_CanModifyRegionalMetadata) ?? false;
                // Even with the privilege, the submission's regional configuration must pass
                // IsValidDTD, otherwise the command is denied.
                if (returnValue && !this.GetEctdFrameworkCommonFunc.Value.IsValidDTD(submission.RegionConfiguration))
                {
                    returnValue = false;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to check privilege of application {this.ApplicationId} and sequence {this.SubmissionKey}.", ex);
                returnValue = false;
            }
            return await Task.FromResult(returnValue);
        }
        #endregion public methods and properties

        /// <summary>
        /// Runs the service
        /// </summary>
        public override Task<bool> Run()
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
            // Only an Application that was actually created is disposed. Checking IsValueCreated
            // avoids building one just to dispose it.
            if (this.ApplicationLogic.IsValueCreated)
            {
                this.ApplicationLogic.Value.Dispose();
            }
            this.ApplicationLogic = null;
            base.Dispose();
        }
    }
}
