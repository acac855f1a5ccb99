using System;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using log4net;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Enabled when the submission exists, its region configuration has a valid DTD, and the
    /// delete-all logic allows it for the submission's name.
    /// </summary>
    public class PlaceholderSubmissionDeleteCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public override string Name { get; } = "PlaceholderSubmissionDeleteCommandService";

        [Dependency]
        public Lazy<Application> GetApplication { get; set; }

        [Dependency]
        public Lazy<PlaceholderDeleteAllLogic> GetPlaceholderDeleteAll { get; set; }

        [Dependency]
        public Lazy<EctdFrameworkCommon> GetEctdFrameworkCommonFunc { get; set; }

        public override async Task<bool> HasPrivilege()
        {
            try
            {
                // Fewer than two parameters or a non-numeric value throw here, and the catch turns
                // that into false.
                long applicationKey = long.Parse(Parameters[0]);
                long subKey = long.Parse(Parameters[1]);

                IEctdApplication ectdApplication = await GetApplication.Value.GetApplication(applicationKey);
                var submissions = (ectdApplication.Submissions as VELTATIA.TRS.Common.Core.Logic.SubmissionCollection);
                ISubmission ectdsubmission = submissions.GetSubmission(subKey);
                if (ectdsubmission == null)
                {
                    return await Task.FromResult(false);
                }

                bool isEnabled = false;

                // The DTD check comes first, so an invalid DTD disables the command without
                // consulting the delete-all logic.
                if (!GetEctdFrameworkCommonFunc.Value.IsValidDTD(ectdsubmission.RegionConfiguration))
                {
                    isEnabled = false;
                }
                else
                {
                    // Looked up by submission name, not by key.
                    isEnabled = GetPlaceholderDeleteAll.Value.IsEnabledDeleteSubmissionPlaceholdersCommand(ectdApplication, ectdsubmission.Name);
                }


                return await Task.FromResult(isEnabled);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to check privilege of current user per Placeholder Submission Delete.", ex);
                return await Task.FromResult(false);
            }
        }

        public override Task<bool> Run()
        {
            // Disposes the application business only if the Lazy already built it, so none is
            // constructed just to be disposed.
            if (GetApplication.IsValueCreated)
            {
                GetApplication.Value.Dispose();
            }

            // After Run the dependencies are null, so HasPrivilege and
            // RunDeleteSubmissionPlaceholdersCommand must not be called on this instance again.
            GetApplication = null;
            GetEctdFrameworkCommonFunc = null;
            GetPlaceholderDeleteAll = null;
            return Task.FromResult(false);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Delegates to the delete-all logic and passes both message strings through unchanged.
        /// </summary>
        public async Task<PlaceholderDeleteAllResult> RunDeleteSubmissionPlaceholdersCommand(long applicationKey, long submissionId, string infoMessage, string errorMessage)
        {
            return await GetPlaceholderDeleteAll.Value.DeleteSubmissionPlaceholdersCommand(applicationKey, submissionId, infoMessage, errorMessage);
        }
    }
}
