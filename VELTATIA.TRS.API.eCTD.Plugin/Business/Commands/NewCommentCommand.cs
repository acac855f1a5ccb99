using System;
using System.Reflection;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Logging;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using log4net;
using Unity;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
using IPrimarySubmissionLogic =
    VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands.IPrimarySubmissionLogic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Enabled unless the submission's region package supplies primary-submission logic and that
    /// logic rejects the submission.
    /// </summary>
    public class NewCommentCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Lazy<ITrsApplication> TrsApplication { get; set; }

        [Dependency]
        public Func<VELTATIA.TRS.Common.Core.Interface.ISubmission> CreateSubmission { get; set; }

        public override string Name => "NewCommentCommandService";

        public override async Task<bool> Run()
        {
            return await Task.FromResult(true);
        }

        public override async Task<bool> HasPrivilege()
        {
            try
            {
                var currentSubmission = CreateSubmission();
                currentSubmission = currentSubmission.GetSubmission(SubmissionId);
                // A submission that cannot be found falls through and leaves the command enabled.
                if (currentSubmission != null)
                {
                    var mefPackage = (IClientMefPackage)this.TrsApplication.Value.FindRegionMefPackage(currentSubmission.Region,
                        currentSubmission.Version);
                    IPrimarySubmissionLogic primarySubmissionLogic = mefPackage.EctdPrimarySubmissionLogic;
                    // Consume only when there is an implementation otherwise Default to true
                    if (primarySubmissionLogic != null)
                    {
                        // Without primary-submission logic for the region, the command defaults to
                        // enabled.
                        return primarySubmissionLogic.IsPrimarySubmission(currentSubmission);
                    }
                }

                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and rethrown, so callers see the failure instead of
                // getting false.
                Log.Error("NewCommentCommand throws exception", ex);
                throw;
            }
        }

        private long SubmissionId { get; set; }

        public override void Initialize(string[] parameters)
        {
            // Only the first parameter is read. Null parameters leave SubmissionId at 0, while an
            // empty array throws on the index.
            if (parameters != null)
                SubmissionId = Convert.ToInt64(parameters[0]);
        }
    }
}
