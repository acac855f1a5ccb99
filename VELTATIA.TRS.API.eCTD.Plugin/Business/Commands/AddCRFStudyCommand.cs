/*
 * Decides whether a command may be shown and allowed on a folder of an eCTD submission tree.
 * Initialize parses the request's application, submission and folder keys. IsVisible checks only
 * that the submission's region configuration requires ELNEREN. HasPrivilege walks through
 * application, submission, region package, tree node and folder, and fails on the first rule that
 * is not met. Both checks read the keys set by Initialize, so it must be called first; Run does no
 * work and always reports success.
 */
using GARVANEX.License.Interface;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands;

using log4net;

using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Unity;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    public class AddCRFStudyCommand : BaseCommand
    {
        /// <summary>
        /// Cached instance from GetSubmissionStatusBusiness, filled on the first read of
        /// SubmissionStatusBusiness.
        /// </summary>
        private SubmissionStatus _submissionStatusBusiness;

        /// <summary>
        /// Unity initializes this property to provide new application service.
        /// </summary>
        [Dependency]
        public Func<Application> ApplicationService { get; set; }
        /// <summary>
        /// Unity initializes this property to new ApplicationExplorer instance.
        /// </summary>
        [Dependency]
        public Func<ApplicationExplorer> AppExplorerService { get; set; }
        /// <summary>
        /// Unity initializes this property to new TrsApplication instance.
        /// </summary>
        [Dependency]
        public Func<ITrsApplication> TrsApplication { get; set; }
        /// <summary>
        /// Unity initializes this property to new License instance.
        /// </summary>
        [Dependency("eCTDXPress")]
        public Func<ILicense> License { get; set; }
        /// <summary>
        /// Unity initializes this property to new EctdFrameworkCommon instance.
        /// </summary>
        [Dependency]
        public Func<EctdFrameworkCommon> GetFrameworkCommon { get; set; }
        /// <summary>
        /// Unity initializes this property to new Application instance.
        /// </summary>
        [Dependency]
        public Func<Application> GetApplication { get; set; }
        /// <summary>
        /// Unity initializes this property to new SubmissionStatus instance.
        /// </summary>
        [Dependency]
        public Func<SubmissionStatus> GetSubmissionStatusBusiness { get; set; }
        /// <summary>
        /// Creates the status object once and then reuses it; while the factory is unset it returns
        /// null and tries again on the next read.
        /// </summary>
        protected SubmissionStatus SubmissionStatusBusiness
        {
            get
            {
                if (_submissionStatusBusiness == null && GetSubmissionStatusBusiness != null)
                {
                    _submissionStatusBusiness = GetSubmissionStatusBusiness();
                }
                return _submissionStatusBusiness;
            }
        }
        protected long ApplicationKey { get; set; }
        protected long SubmissionKey { get; set; }
        protected long FolderKey { get; set; }
        /// <summary>
        /// Store values in property for execute request.
        /// </summary>
        /// <param name="parameters">Values from user request.</param>
        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);
            // Convert.ToInt64 throws on non-numeric or out-of-range text, so a bad application or
            // submission key makes Initialize itself fail; a missing entry yields 0.
            ApplicationKey = Parameters.Length > 0 ? Convert.ToInt64(Parameters[0]) : 0L;
            SubmissionKey = Parameters.Length > 1 ? Convert.ToInt64(Parameters[1]) : 0L;
            if (Parameters.Length > 2)
            {
                // Unlike the first two keys, the folder key is parsed leniently: non-numeric text
                // or a value outside the int range leaves 0. For example, ["12","34","abc"] gives
                // FolderKey 0, which HasPrivilege then rejects.
                int tempFolderKey = 0;
                int.TryParse(Parameters[2], out tempFolderKey);
                FolderKey = tempFolderKey;
            }
            else
            {
                FolderKey = 0L;
            }
        }
        public override async Task<bool> HasPrivilege()
        {
            try
            {
                // Zero or negative keys, including the 0 defaults from Initialize, deny at once
                // without any lookup.
                if (ApplicationKey <= 0 || SubmissionKey <= 0 || FolderKey <= 0)
                    return await Task.FromResult(false);

                EctdTreeNode currentNode = null;
                // Uses the ApplicationService factory here, while IsVisible uses the separate
                // GetApplication factory.
                IEctdApplication applicationObject = await ApplicationService().GetApplication(ApplicationKey);

                if (applicationObject == null)
                    return await Task.FromResult(false);

                ISubmission currentSubmission = applicationObject.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == SubmissionKey);

                if (currentSubmission == null)
                    return await Task.FromResult(false);

                IPrivileges submissionPrivileges = currentSubmission.Privileges;

                if (submissionPrivileges == null)
                    return await Task.FromResult(false);

                //Only allow primary submissions.
                var frameworkPackage = TrsApplication().FindRegionMefPackage(currentSubmission.Region, currentSubmission.Version) as IClientMefPackage;
                // When no region package is found, or it exposes no primary-submission logic, the
                // primary check is skipped rather than denying.
                IPrimarySubmissionLogic commandLogic = frameworkPackage?.EctdPrimarySubmissionLogic;
                if (commandLogic != null && commandLogic.IsPrimarySubmission(currentSubmission) == false)
                    return await Task.FromResult(false);

                // The tree node supplies both the folder object checked next and the section lock
                // test at the end.
                currentNode = AppExplorerService().GetEctdNode(ApplicationKey, SubmissionKey, FolderKey, false);

                if (currentNode == null)
                    return await Task.FromResult(false);

                IFolderObject currentFolderObject = currentNode.FolderObject;

                if (currentFolderObject == null)
                    return await Task.FromResult(false);

                // Modules 4 and 5 each need their own privilege. Other modules pass here and
                // depend only on CanHaveElneren and the later checks.
                Modules moduleAttr = currentFolderObject.Module;
                if (moduleAttr == Modules.Module_4 && (submissionPrivileges.GetPrivilege(AccessPrivileges.AddSdc) == false))
                    return await Task.FromResult(false);

                if (moduleAttr == Modules.Module_5 && (submissionPrivileges.GetPrivilege(AccessPrivileges.AddAnalysisDataset) == false))
                    return await Task.FromResult(false);

                if (currentFolderObject.CanHaveElneren == false)
                    return await Task.FromResult(false);

                if (currentFolderObject.FolderNodeStatus != FolderStatus.Normal)
                    return await Task.FromResult(false);

                // Checked last. If no status factory was injected, SubmissionStatusBusiness is
                // null, and the resulting exception is caught below and yields false.
                if (SubmissionStatusBusiness.IsSectionLockedEditByAnotherUser(currentNode))
                    return await Task.FromResult(false);

                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                // Any failure in the chain is logged and treated as no privilege, so callers never
                // see an exception from this method.
                Log.Error(ex);
                return await Task.FromResult(false);
            }
        }
        public override async Task<bool> Run()
        {
            // No action is performed; the command only reports success.
            return await Task.FromResult(true);
        }
        /// <summary>
        /// Visibility depends only on whether the submission's region configuration requires ELNEREN.
        /// Privileges, folder status and locks are checked in HasPrivilege.
        /// </summary>
        public override async Task<bool> IsVisible()
        {
            // A missing application makes the null-conditional chain yield null, which the next
            // check turns into false. Unlike HasPrivilege, exceptions here are not caught.
            ISubmission currentSubmission = (await GetApplication().GetApplication(ApplicationKey))?.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == SubmissionKey);

            if (currentSubmission == null)
            {
                return await Task.FromResult(false);
            }

            if (GetFrameworkCommon().IsELNERENRequired(currentSubmission.RegionConfiguration) == false)
            {
                return await Task.FromResult(false);
            }

            return await Task.FromResult(true);
        }
        /// <summary>
        /// Only License and GetFrameworkCommon are cleared; the other factories and the cached
        /// status object stay set.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            License = null;
            GetFrameworkCommon = null;
        }
        public override string Name { get; } = "AddCRFStudyCommandService";
        /// <summary>
        /// Logger named after this class and shared by all instances.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
