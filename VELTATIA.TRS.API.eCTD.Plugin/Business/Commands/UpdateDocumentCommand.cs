/*
 * Grants a document-update command when the user holds the UPDATE access privilege on the target
 * submission. Initialize reads the application, submission and node ids by position. HasPrivilege
 * loads a simple application through EctdApplication and matches the submission by ID. An
 * exception here is logged and rethrown rather than turned into false. Run only reports success.
 */
using System;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using log4net;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    public class UpdateDocumentCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [global::Unity.Dependency] public Func<IEctdApplication> GetEctdApplicationService { get; set; }
        protected long ApplicationId { get; set; }

        private long SubmissionId { get; set; }

        private long NodeID { get; set; }

        public override string Name => "UpdateDocumentCommandService";

        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);
            ApplicationId = parameters.Length != 0 ? Convert.ToInt64(parameters[0]) : 0;
            SubmissionId = parameters.Length > 1 ? Convert.ToInt64(parameters[1]) : 0;
            // Missing positions default to 0. For example, {"4"} gives ApplicationId 4 and
            // SubmissionId 0.
            NodeID = parameters.Length > 2 ? Convert.ToInt64(parameters[2]) : 0;
        }

        public override async Task<bool> HasPrivilege()
        {
            try
            {
                // If the service is not an EctdApplication, the as-cast yields null and the next
                // call throws, which is logged and rethrown.
                var application = GetEctdApplicationService() as EctdApplication;
                var ectdApp = application.LoadSimpleApp(ApplicationId, false);

                var submission = ectdApp.Submissions.Cast<ISubmission>()
                    .FirstOrDefault(x => x.ID == SubmissionId);

                // No submission with SubmissionId in the loaded application means no right to
                // update.
                if (submission == null)
                {
                    return await Task.FromResult(false);
                }
              
                var submissionPrivileges = submission.Privileges;

                // A null privileges object and a missing UPDATE right both refuse.
                if (submissionPrivileges == null || !submissionPrivileges.GetPrivilege(AccessPrivileges.UPDATE))
                {
                    return false;
                }
              
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("UpdateDocumentCommandService",ex);

                throw ex;
            }
        }

        public override async Task<bool> Run()
        {
            return await Task.FromResult(true);
        }
    }
}
