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
    /// <summary>
    /// Gates adding a study tagging file under the selected folder. This class contributes only the
    /// availability checks.
    /// </summary>
    public class AddNewELNERENCommand : BaseCommand, ICommand, IDisposable
    {
        private SubmissionStatus _submissionStatusBusiness;

        /// <summary>
        /// Unity initializes this property in class Plugin
        /// It is Func of eCTDXpress
        /// </summary>
        [Dependency]
        public Lazy<ITrsApplication> GetTrsApplicationFunc { get; set; }
        /// <summary>
        /// Unity initializes this property in class Plugin
        /// It is Func of eCTDXpress
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelperFunc { get; set; }
        /// <summary>
        /// Unity initializes this property in class Plugin
        /// It is Func of TRS
        /// </summary>
        [Dependency("eCTDXPress")]
        public Func<ILicense> License { get; set; }
        /// <summary>
        /// Unity initializes this property to new application service.
        /// </summary>
        [Dependency]
        public Lazy<Application> GetApplicationFunc { get; set; }
        /// <summary>
        /// Unity initializes this property to new EctdFrameworkCommon instance.
        /// </summary>
        [Dependency]
        public Lazy<EctdFrameworkCommon> GetFrameworkCommon { get; set; }
        /// <summary>
        /// Unity initializes this property to new ApplicationExplorer instance.
        /// </summary>
        [Dependency]
        public Func<ApplicationExplorer> GetApplicationExplorer { get; set; }
        /// <summary>
        /// Unity initializes this property to new SubmissionStatus instance.
        /// </summary>
        [Dependency]
        public Func<SubmissionStatus> GetSubmissionStatusBusiness { get; set; }
        /// <summary>
        /// Created on first read and reused. It is null when no factory was injected; the lock
        /// check then throws and the catch returns false.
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
        protected long ApplicationId { get; set; }
        private long SubmissionId { get; set; }
        private long SelectedNodeId { get; set; }
        public override string Name
        {
            get
            {
                return ("AddElnerenCommandService");
            }
        }

        /// <summary>
        /// Store values in property for execute request.
        /// </summary>
        /// <param name="parameters">Values from user request.</param>
        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);
            // A non-numeric key is logged, not rethrown. Keys after the failing one keep their
            // previous values, which are 0 on a fresh instance.
            try
            {
                ApplicationId = parameters.Length > 0 ? Convert.ToInt64(parameters[0]) : 0L;
                SubmissionId = parameters.Length > 1 ? Convert.ToInt64(parameters[1]) : 0L;
                SelectedNodeId = parameters.Length > 2 ? Convert.ToInt64(parameters[2]) : 0L;
            }
            catch (Exception exConvert)
            {
                Log.Error(exConvert);
            }
        }
        /// <summary>
        /// To Verfiy whether user has rights to add new ELNEREN.
        ///Following conditons needs to be satisfied:
        ///a.	Submission should be active
        ///b.	Parent folder type can have ELNEREN
        ///c.	Applicant has proper access to folder and can add new ELNEREN to the selected folder
        /// </summary>
        /// <returns>
        /// True:- If right exists.
        /// False:- Otherwise
        /// </returns>
        public override async Task<bool> HasPrivilege()
        {
            try
            {
                // Each Lazy resolves its value once and then returns the same instance on every
                // later read, in HasPrivilege and IsVisible alike.
                var trsApplication = GetTrsApplicationFunc.Value;
                var serviceHelperFunctionality = GetServiceHelperFunc();
                IEctdApplication applicationObject = await GetApplicationFunc.Value.GetApplication(ApplicationId);

                if (applicationObject == null)
                {
                    return await Task.FromResult(false);
                }

                ISubmission currentSubmission = applicationObject.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == SubmissionId);

                if (currentSubmission == null)
                {
                    return await Task.FromResult(false);
                }

                IPrivileges submissionPrivileges = currentSubmission.Privileges;

                if (submissionPrivileges == null)
                {
                    return await Task.FromResult(false);
                }

                IFolderObject applicationExplorerFolderObject = applicationObject.GetFolderObject(currentSubmission, SelectedNodeId);

                if (applicationExplorerFolderObject == null)
                {
                    return await Task.FromResult(false);
                }

                Modules moduleAttr = applicationExplorerFolderObject.Module;
                // Study tagging files are refused outright in modules 1 to 3. Modules 4 and 5 each
                // need their own privilege, and other modules go on to the status check.
                if ((moduleAttr == Modules.Module_1) || (moduleAttr == Modules.Module_2) || (moduleAttr == Modules.Module_3))
                    return await Task.FromResult(false);

                if ((moduleAttr == Modules.Module_4) &&
                    (submissionPrivileges.GetPrivilege(AccessPrivileges.AddSdc) == false))
                    return await Task.FromResult(false);

                if ((moduleAttr == Modules.Module_5) &&
                    (submissionPrivileges.GetPrivilege(AccessPrivileges.AddAnalysisDataset) == false))
                    return await Task.FromResult(false);

                if (applicationExplorerFolderObject.FolderNodeStatus != FolderStatus.Normal)
                    return await Task.FromResult(false);

                // The node is looked up by the ID of the folder resolved above, not by
                // SelectedNodeId directly.
                EctdTreeNode currentNode = GetApplicationExplorer().GetEctdNode(ApplicationId, SubmissionId, applicationExplorerFolderObject.ID, false);
                if (SubmissionStatusBusiness.IsSectionLockedEditByAnotherUser(currentNode))
                {
                    return false;
                }

                // The primary-submission rule applies only when the tree node carries a
                // submission; without one this check is skipped.
                if (currentNode.CurrentSubmission != null)
                {
                    //Only allow Add ELNEREN to working primary submissions
                    var primaryPackage = (IClientMefPackage)trsApplication.FindRegionMefPackage(currentSubmission.Region, currentSubmission.Version);
                    // The result is nullable: missing primary-submission logic gives null, which
                    // passes. Only an explicit false denies.
                    var isPrimarySubmission = primaryPackage.EctdPrimarySubmissionLogic?.IsPrimarySubmission(currentNode.CurrentSubmission);
                    if (isPrimarySubmission == false)
                        return await Task.FromResult(false);
                }

                // The final answer comes from the tree node's folder object, not from the folder
                // resolved through the application earlier.
                return await Task.FromResult(currentNode.FolderObject.CanHaveElneren);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return await Task.FromResult(false);
            }
        }
        /// <summary>
        /// To Determine whether Add ELNEREN Command is to be shown.
        /// Following conditions need to pass:
        ///a.	Submission has ELNEREN Required configuration
        /// </summary>
        /// <returns>
        /// True:- If command needs to be added
        /// False:- Otherwise
        /// </returns>
        public override async Task<bool> IsVisible()
        {
            try
            {
                var trsApplication = GetTrsApplicationFunc.Value;
                var serviceHelperFunctionality = GetServiceHelperFunc();
                IEctdApplication applicationObject = await GetApplicationFunc.Value.GetApplication(ApplicationId);

                if (applicationObject == null)
                {
                    return await Task.FromResult(false);
                }

                ISubmission currentSubmission = applicationObject.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == SubmissionId);

                if (currentSubmission == null)
                {
                    return await Task.FromResult(false);
                }

                if (GetFrameworkCommon.Value.IsELNERENRequired(currentSubmission.RegionConfiguration) == false)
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
        /// After Dispose the Lazy properties are null. HasPrivilege and IsVisible then throw on
        /// first access and return false through their catch blocks.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            GetApplicationFunc = null;
            GetApplicationExplorer = null;
            GetFrameworkCommon = null;
            GetTrsApplicationFunc = null;
            License = null;
        }
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
