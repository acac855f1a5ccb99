/*
 * Decides whether a command is shown for one submission of an application, depending on whether
 * that submission's region configuration requires ELNEREN. Initialize reads the application and
 * submission ids from the parameter array, and IsVisible later uses them to load the application,
 * find the submission and ask EctdFrameworkCommon, so Initialize has to run first. HasPrivilege
 * grants without any check. Any exception during the visibility check is logged and becomes false
 * instead of propagating.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GARVANEX.License.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using log4net;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    public class ELNERENCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #region Dependency_Inject

        [global::Unity.Dependency] public Lazy<ITrsApplication> GetTrsApplicationFunc { get; set; }

        [global::Unity.Dependency] public Func<IServiceHelper> GetServiceHelperFunc { get; set; }

        [global::Unity.Dependency("eCTDXPress")]
        public Func<ILicense> License { get; set; }

        [global::Unity.Dependency] public Lazy<Application> GetApplicationFunc { get; set; }

        [global::Unity.Dependency] public Lazy<EctdFrameworkCommon> GetFrameworkCommon { get; set; }

        #endregion

        protected long ApplicationId { get; set; }

        private long SubmissionId { get; set; }

        public override string Name => "ElnerenCommandService";

        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);
            try
            {
                // Missing positions default to 0. For example, {"12"} gives ApplicationId 12 and
                // SubmissionId 0, so IsVisible then looks for a submission whose ID is 0. A
                // non-numeric value makes Convert.ToInt64 throw, which is only logged, and any id
                // not yet assigned keeps its previous value.
                ApplicationId = parameters.Length != 0 ? Convert.ToInt64(parameters[0]) : 0;
                SubmissionId = parameters.Length > 1 ? Convert.ToInt64(parameters[1]) : 0;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        public override Task<bool> Run()
        {
            throw new System.NotImplementedException();
        }

        public override async Task<bool> HasPrivilege()
        {
            return await Task.FromResult(true);          
        }
        
        public override async Task<bool> IsVisible()
        {
            try
            {
                var logInValue = GetTrsApplicationFunc.Value;

                var serviceHelper = GetServiceHelperFunc();
                // Each missing link in the chain of application, submission and region rule yields
                // false rather than an exception.
                var ectdApp = await GetApplicationFunc.Value.GetApplication(ApplicationId, true, null, false);
                if (ectdApp == null)
                {
                    return await Task.FromResult(false);
                }

                // Submissions is enumerated as ISubmission and matched by ID. FirstOrDefault
                // returns null when no submission has SubmissionId.
                var submission = ectdApp.Submissions.Cast<ISubmission>()
                    .FirstOrDefault(x => x.ID == SubmissionId);

                if (submission == null)
                {
                    return await Task.FromResult(false);
                }

                // The region configuration of the found submission alone decides the answer.
                if (!GetFrameworkCommon.Value.IsELNERENRequired(submission.RegionConfiguration))
                {
                    return await Task.FromResult(false);
                }
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return await Task.FromResult(false);
            }
        }

        /// <summary>
        /// Runs base cleanup first, then drops the injected references so the command no longer
        /// holds them after disposal. GetServiceHelperFunc is left as it is.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            GetApplicationFunc = null;
            GetFrameworkCommon = null;
            GetTrsApplicationFunc = null;
            License = null;
        }
    }
}
