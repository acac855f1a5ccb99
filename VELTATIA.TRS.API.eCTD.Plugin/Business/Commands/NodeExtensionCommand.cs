using System;
using System.Linq;
using GARVANEX.License.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Main.Logic;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using log4net;
using System.Reflection;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Visible only when the framework reports that node extension is required for the submission's
    /// region configuration.
    /// </summary>
    public class NodeExtensionCommand : BaseCommand, ICommand, IDisposable
    {
        [Dependency]
        public Lazy<ITrsApplication> getTrsApplicationFunc { get; set; }
        [Dependency("eCTDXPress")]
        public Func<ILicense> License { get; set; }

        [Dependency]
        public Func<Application> GetApplication { get; set; }

        [Dependency]
        public Lazy<EctdFrameworkCommon> GetFrameworkCommon { get; set; }

        [Dependency]
        public Func<ApplicationExplorer> getApplicationExplorer { get; set; }

        protected long ApplicationId { get; set; }
        private long SubmissionId { get; set; }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name
        {
            get { return "NodeExtensionCommandService"; }
        }

        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);
            // Missing IDs default to 0.
            ApplicationId = (parameters.Length > 0) ? Convert.ToInt64(parameters[0]) : 0;
            SubmissionId = (parameters.Length > 1) ? Convert.ToInt64(parameters[1]) : 0;
        }
        public override async Task<bool> IsVisible()
        {
            bool result = false;

            var currenApplication = await GetApplication().GetApplication(ApplicationId);
            // The cast requires the application to implement IEctdApplication. A missing
            // application or submission surfaces as an exception from IsVisible rather than as
            // false.
            IEctdApplication iEctdApplication = (IEctdApplication)currenApplication;
            // Takes the first submission whose ID matches, or null.
            var currentSubmission = iEctdApplication.Submissions.Cast<VELTATIA.TRS.Common.Core.Interface.ISubmission>().FirstOrDefault(x => x.ID == SubmissionId);

            if (GetFrameworkCommon.Value.IsNodeExtensionRequired(currentSubmission.RegionConfiguration))
            {
                result = true;
            }

            return await Task.FromResult(result);
        }

        public override async Task<bool> Run()
        {
            return await Task.FromResult(true);
        }

        public override void Dispose()
        {
            // The base is disposed first, then all factories are dropped.
            base.Dispose();
            GetApplication = null;
            getApplicationExplorer = null;
            GetFrameworkCommon = null;
            getTrsApplicationFunc = null;
            License = null;
        }
    }
}
