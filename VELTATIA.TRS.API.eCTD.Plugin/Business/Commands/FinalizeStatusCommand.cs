using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Security.Base;
using System;
using System.Linq;
using System.Threading.Tasks;
using Unity;
using IPrimarySubmissionLogic = VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands.IPrimarySubmissionLogic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <inheritdoc />
    /// <summary>
    /// FinalizeStatus command.
    /// </summary>
    public class FinalizeStatusCommand : BaseCommand
    {

        /// <summary>
        /// Get the application.
        /// </summary>
        /// <value>
        /// The application.
        /// </value>
        [Dependency]
        public Lazy<Application> GetApplication { get; set; }

        /// <summary>
        /// Gets or sets the trs application.
        /// </summary>
        /// <value>
        /// The trs application.
        /// </value>
        [Dependency]
        public Lazy<ITrsApplication> TrsApplication { get; set; }

        /// <summary>
        /// Gets or sets the application explorer function.
        /// </summary>
        /// <value>
        /// The application explorer.
        /// </value>
        [Dependency]
        public Func<ApplicationExplorer> ApplicationExplorer { get; set; }

        /// <summary>
        /// Gets or sets the submission status function.
        /// </summary>
        /// <value>
        /// The submission status function.
        /// </value>
        [Dependency]
        public Func<SubmissionStatus> SubmissionStatusBusiness { get; set; }

        /// <inheritdoc />
        public override string Name => "FinalizeStatusCommandService";

        /// <summary>
        /// Gets or sets the application key.
        /// </summary>
        /// <value>
        /// The application key.
        /// </value>
        protected long ApplicationKey { get; set; }

        /// <summary>
        /// Gets or sets the submission key.
        /// </summary>
        /// <value>
        /// The submission key.
        /// </value>
        protected long SubmissionKey { get; set; }

        /// <summary>
        /// Gets or sets the leaf ids.
        /// </summary>
        /// <value>
        /// The leaf ids.
        /// </value>
        protected long[] LeafIds { get; set; }

        /// <inheritdoc />
        /// <summary>
        /// Initializes the specified parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public override void Initialize(string[] parameters)
        {
            // Parameters are positional: application key, then submission key, then any number of
            // leaf ids.
            base.Initialize(parameters);
            // A missing key stays 0, which HasPrivilege rejects. A non-numeric or out-of-range
            // value throws from Convert.ToInt64 and is not caught here.
            ApplicationKey = parameters.Length > 0
               ? Convert.ToInt64(parameters[0])
               : default(long);
            SubmissionKey = parameters.Length > 1
                ? Convert.ToInt64(parameters[1])
                : default(long);
            // With two parameters or fewer, LeafIds stays null, and HasPrivilege then returns
            // false.
            if (parameters.Length > 2)
            {
                LeafIds = parameters.Skip(2).Select(l => Convert.ToInt64(l)).ToArray();
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Service has privilege.
        /// </summary>
        /// <returns>The privilege.</returns>
        public override async Task<bool> HasPrivilege()
        {
            // Zero or negative keys are refused before any lookup, including the 0 that missing
            // parameters produce.
            if (ApplicationKey <= 0 || SubmissionKey <= 0)
            {
                return await Task.FromResult(false);
            }
            var application = await GetApplication.Value.GetApplication(ApplicationKey, true);
            if (application == null)
            {
                return await Task.FromResult(false);
            }

            var submission = (application.Submissions as SubmissionCollection).GetSubmission(SubmissionKey);
            if (submission == null)
            {
                return false;
            }

            // A submission whose Privileges is not the Privileges type is refused.
            if (!(submission.Privileges is Privileges))
            {
                return false;
            }

            var clientPackage = (TrsApplication.Value.FindRegionMefPackage(submission.Region, submission.Version) as VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage);

            // The primary-submission rule applies only when the region package supplies that
            // logic. Without it, this check is skipped.
            if (clientPackage.EctdPrimarySubmissionLogic is IPrimarySubmissionLogic primarySubmissionLogic &&
                primarySubmissionLogic.IsPrimarySubmission(submission) == false)
            {
                return false;
            }

            if (LeafIds == null)
            {
                return false;
            }

            // One leaf that passes finalized-status validation is enough to grant the command. The
            // validation reason is discarded.
            foreach (var leafId in LeafIds)
            {
                var reason = string.Empty;
                var node = ApplicationExplorer.Invoke()
                    .GetEctdNode(ApplicationKey, submission.ID, leafId);
                if (node != null && SubmissionStatusBusiness.Invoke().ValidateFinalizedStatus(node, submission, ref reason))
                {
                    return true;
                }
            }

            return false;
        }

        /// <inheritdoc />
        public override Task<bool> Run()
        {
            // Run does no work and always reports success.
            return Task.FromResult(true);
        }
    }
}
