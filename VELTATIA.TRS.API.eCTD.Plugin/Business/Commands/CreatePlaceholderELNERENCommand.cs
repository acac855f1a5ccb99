/*
 * Decides whether the command that creates a placeholder ELNEREN may run for one folder node of
 * one submission. Initialize reads the application, submission and node ids from the parameter
 * array. HasPrivilege then loads the application, finds the submission and folder, and runs them
 * through a chain of folder, lock, region and privilege checks, where the first check that fails
 * returns false. Collaborators arrive through Unity property injection as Lazy or Func factories,
 * and Dispose clears several of them, so HasPrivilege belongs between Initialize and Dispose. Any
 * exception inside HasPrivilege is logged and reported as false.
 */
using VELTATIA.TRS.API.eCTD.Integration;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Utility.Helper;
using log4net;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    public class CreatePlaceholderELNERENCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Backing field for SubmissionStatusBusiness; it stays null until that property first runs
        /// the injected factory.
        /// </summary>
        private SubmissionStatus _submissionStatusBusiness;
        /// <summary>
        /// mefLogic
        /// </summary>
        [Dependency]
        public Lazy<ITrsApplication> GetTrsApplicationFunc { get; set; }

        /// <summary>
        /// serviceHelperLogic
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelperFunc { get; set; }

        /// <summary>
        /// eCTD License
        /// </summary>
        [Dependency("eCTDXPress")]
        public Func<GARVANEX.License.Interface.ILicense> License { get; set; }

        /// <summary>
        /// applicationBusiness
        /// </summary>
        [Dependency]
        public Lazy<Application> GetApplicationFunc { get; set; }

        /// <summary>
        /// frameworkCommonLogic
        /// </summary>
        [Dependency]
        public Lazy<EctdFrameworkCommon> GetFrameworkCommon { get; set; }

        /// <summary>
        /// applicationExplorerBusiness
        /// </summary>
        [Dependency]
        public Func<ApplicationExplorer> GetApplicationExplorer { get; set; }

        /// <summary>
        /// GetSubmissionStatusBusiness
        /// </summary>
        [Dependency]
        public Func<SubmissionStatus> GetSubmissionStatusBusiness { get; set; }


        /// <summary>
        /// Runs the factory only while no non-null service is cached, so later reads reuse the
        /// first non-null result. With no factory injected it returns null.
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

        /// <summary>
        /// Ids parsed by Initialize; each one stays 0 when its parameter is absent.
        /// </summary>
        protected long ApplicationId { get; set; }
        private long SubmissionId { get; set; }
        private long SelectedNodeId { get; set; }
        public override string Name { get { return "CreatePlaceholderElnerenCommandService"; } }

        /// <summary>
        /// Maps parameters by position: index 0 is the application id, index 1 the submission id
        /// and index 2 the selected node id. For example ["12", "7"] gives ApplicationId 12,
        /// SubmissionId 7 and SelectedNodeId 0. A value that Convert.ToInt64 cannot parse is logged
        /// instead of thrown, and the ids after it keep their earlier values.
        /// </summary>
        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);
            try
            {
                ApplicationId = parameters.Length > 0 ? Convert.ToInt64(parameters[0]) : 0;
                SubmissionId = parameters.Length > 1 ? Convert.ToInt64(parameters[1]) : 0;
                SelectedNodeId = parameters.Length > 2 ? Convert.ToInt64(parameters[2]) : 0;
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
        }

        /// <summary>
        /// Checks run in this order: folder exists and can hold an ELNEREN, module type, parent of an
        /// ELNEREN folder, folder status, locks, the regional ELNEREN requirement, primary submission, then
        /// the module's edit privilege.
        /// </summary>
        public override async Task<bool> HasPrivilege()
        {
            try
            {
                // A Lazy value is created once per Lazy instance, while each call of a Func goes
                // back to its factory.
                var mefLogic = GetTrsApplicationFunc.Value;
                var serviceLogic = GetServiceHelperFunc();
                var applicationBusiness = GetApplicationFunc.Value;

                // A missing application, submission or folder ends the check with false.
                var application = await applicationBusiness.GetApplication(ApplicationId);

                if (application == null)
                {
                    return await Task.FromResult(false);
                }
                // Submissions are cast to ISubmission and matched on ID, and the first match wins.
                var sub = application.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == SubmissionId);
                if (sub == null)
                {
                    return await Task.FromResult(false);
                }

                var selectedNodeFolder = application.GetFolderObject(sub, SelectedNodeId);
                if (selectedNodeFolder == null)
                {
                    return await Task.FromResult(false);
                }

                // A folder that cannot hold an ELNEREN is rejected before any module-specific rule
                // runs.
                if (!selectedNodeFolder.CanHaveElneren)
                {
                    return await Task.FromResult(false);
                }

                var folderModule = selectedNodeFolder.Module;


                // Header, tables and leaf modules never take a placeholder ELNEREN, even when
                // CanHaveElneren is true.
                if (folderModule == Modules.Header || folderModule == Modules.Tables || folderModule == Modules.Leaf)
                {
                    return await Task.FromResult(false);
                }

                // An ELNEREN folder qualifies only when its parent is placeholder or combined content.
                // An ELNEREN folder with no parent folder passes this check.
                if (folderModule == Modules.ELNEREN && GetFrameworkCommon.Value.GetParentFolder(selectedNodeFolder) is { } parentFolder && parentFolder.Module != Modules.Placeholders_content && parentFolder.Module != Modules.Combined_Content)
                {
                    return await Task.FromResult(false);
                }

                // Folders with status New or Delete are excluded; any other status continues.
                if (selectedNodeFolder.FolderNodeStatus == FolderStatus.New || selectedNodeFolder.FolderNodeStatus == FolderStatus.Delete)
                {
                    return await Task.FromResult(false);
                }

                // This node drives the lock checks and the primary-submission check below. When it
                // is null, every later path still yields false, either through a failing check or
                // through the exception raised at CurrentSubmission and caught below.
                var ectdNode = GetApplicationExplorer().GetEctdNode(ApplicationId, SubmissionId, selectedNodeFolder.ID);

                if (SubmissionStatusBusiness.IsSectionLockedEditByAnotherUser(ectdNode))
                {
                    return false;
                }

                // If the region configuration does not require an ELNEREN, the placeholder is
                // never allowed, whatever the folder allows.
                if (!GetFrameworkCommon.Value.IsELNERENRequired(sub.RegionConfiguration))
                {
                    return await Task.FromResult(false);
                }

                if (GetApplicationExplorer().IsFolderLocked(ectdNode))
                {
                    return await Task.FromResult(false);
                }

                if (SubmissionStatusBusiness.IsSectionLockedEditByAnotherUser(ectdNode))
                {
                    return false;
                }

                // The primary-submission rule applies only when the node has a current submission
                // and the region package supplies primary submission logic.
                if (ectdNode.CurrentSubmission != null)
                {
                    if ((mefLogic.FindRegionMefPackage(sub.Region, sub.Version) as IClientMefPackage)?.EctdPrimarySubmissionLogic is { } eCTDSubmissionLogic)
                    {
                        if (!eCTDSubmissionLogic.IsPrimarySubmission(ectdNode.CurrentSubmission))
                        {
                            return await Task.FromResult(false);
                        }
                    }
                }

                // Starts as allowed, so modules without a specific edit privilege, such as an
                // ELNEREN folder, pass once every earlier check has passed.
                var hasPrivilege = true;


                if (sub != null)
                {
                    // When Privileges is not the concrete Privileges type, no lookup happens and
                    // the result stays true.
                    if (sub.Privileges is Privileges privileges)
                    {
                        // Only placeholder content and combined content folders consult an edit
                        // privilege.
                        switch (folderModule)
                        {
                            case Modules.Placeholders_content:
                                hasPrivilege = privileges.GetPrivilege(AccessPrivileges.EditPlaceholders);
                                break;
                            case Modules.Combined_Content:
                                hasPrivilege = privileges.GetPrivilege(AccessPrivileges.EditCombinedContent);
                                break;
                        }
                    }
                }

                return await Task.FromResult(hasPrivilege);
            }
            catch (Exception exception)
            {
                // Every failure is logged and treated as no privilege, including a null factory
                // after Dispose.
                Log.Error(exception);
                return await Task.FromResult(false);
            }
        }
        /// <summary>
        /// Clears five of the injected factories. After this call, HasPrivilege fails on the first
        /// null factory and returns false through its catch.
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
    }
}
