/*
 * Exposes region-specific creation of special subfolders as a command. Initialize reads the
 * application, submission and folder keys from the parameters. IsVisible loads the application,
 * finds the submission, asks the region package for its special-subfolder logic and lets that
 * logic decide for the selected folder node. Create runs the same region logic on a submission
 * that the caller names. Run does nothing and reports success. IsVisible and Create both log any
 * exception and then pass it on to the caller.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using log4net;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    // Note: CommandService
    public class CreateSpecialSubFolders : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string Name { get { return "CreateSpecialSubfoldersCommandService"; } }
        private long ApplicationKey { get; set; }

        private long SubmissionKey { get; set; }

        private long FolderKey { get; set; }

        /// <summary>
        /// mefLogic
        /// </summary>
        [Dependency]
        public Lazy<ITrsApplication> GetTrsApplicationFunc { get; set; }

        /// <summary>
        /// GetApplicationFunc
        /// </summary>
        [Dependency]
        public Func<Application> GetApplicationFunc { get; set; }

        /// <summary>
        /// ApplicationExplorerBusiness
        /// </summary>
        [Dependency]
        public Func<ApplicationExplorer> GetApplicationExplorerFunc { get; set; }

        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);

            // Each key is required: fewer than three entries or a non-numeric entry throws,
            // because nothing here catches it.
            ApplicationKey = Convert.ToInt64(Parameters[0]);
            SubmissionKey = Convert.ToInt64(Parameters[1]);
            FolderKey = Convert.ToInt64(Parameters[2]);
        }

        public override async Task<bool> IsVisible()
        {
            // Dependencies are resolved before the try, so a failure here is not logged by the
            // catch below.
            var applicationBusiness = GetApplicationFunc();
            var explorerLogic = GetApplicationExplorerFunc();
            var mefLogic = GetTrsApplicationFunc.Value;
            try
            {
                var application = await applicationBusiness.GetApplication(ApplicationKey);
                // A submission key with no match gives null, and the region lookup below then
                // throws into the catch.
                var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == SubmissionKey);

                // The package is found by the submission's region and region version and cast to
                // the client package interface. If the package is not that type, the member access
                // throws. A package without special-subfolder logic makes the command invisible.
                var createSubFolderTag = (mefLogic.FindRegionMefPackage(submission.Region, submission.RegionVersion) as VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage).EctdCreateSpecialSubFoldersCommandLogic;
                if (createSubFolderTag == null)
                {
                    return await Task.FromResult(false);
                }

                var ectdAppNode = explorerLogic.GetEctdNode(ApplicationKey, SubmissionKey, FolderKey);

                // Only nodes whose Tag is a folder object go on to the region logic.
                if (ectdAppNode == null || ectdAppNode.Tag == null || !(ectdAppNode.Tag is IFolderObject))
                {
                    return false;
                }
                // The cast uses as, so a folder object of another type reaches the region
                // IsVisible as null.
                var folderObj = ectdAppNode.Tag as VELTATIA.TRS.Common.Core.Logic.LifeCycleFolder;

                return createSubFolderTag.IsVisible(submission, folderObj);
            }
            catch (Exception ex)
            {
                Log.Error("IsVisible - CreateSpecialSubfoldersCommandService throw exception", ex);
                // The exception is logged and then handed to the caller; IsVisible never turns a
                // failure into false.
                throw ex;
            }
            finally
            {
                // Clears the locals on every exit path; the injected factories themselves stay
                // set.
                applicationBusiness = null;
                explorerLogic = null;
                mefLogic = null;
            }
        }

        /// <summary>
        /// Reports success without doing any work; subfolder creation happens in Create.
        /// </summary>
        public override async Task<bool> Run()
        {
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Uses the keys passed in, not the ones from Initialize. It returns false when the region
        /// supplies no special-subfolder logic or when that logic's Run fails, and true when Run
        /// succeeds. A missing submission or a package of another type throws, is logged, and is
        /// rethrown.
        /// </summary>
        public async Task<bool> Create(long applicationKey, long submissionKey)
        {
            var applicationBusinessLogic = GetApplicationFunc();
            var mefLogic = GetTrsApplicationFunc.Value;
            try
            {
                var application = await applicationBusinessLogic.GetApplication(applicationKey);

                var submission = application.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == submissionKey);

                if ((mefLogic.FindRegionMefPackage(submission.Region, submission.RegionVersion) as VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage).EctdCreateSpecialSubFoldersCommandLogic is not { } createSubFolderTag)
                {
                    return await Task.FromResult(false);
                }

                if (!createSubFolderTag.Run(submission))
                {
                    return await Task.FromResult(false);
                }
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                Log.Error("Run - CreateSpecialSubfoldersCommandService throw exception", ex);
                throw ex;
            }
            finally
            {
                applicationBusinessLogic = null;
                mefLogic = null;
            }
        }
    }
}
