/*
 * Decides whether a node extension can be deleted from a folder node. Initialize reads the
 * application, submission and node ids by position. HasPrivilege finds the explorer node and its
 * folder, and requires a regular folder with NoTransaction status and no edit lock by another
 * user. It then checks the edit privilege chosen by the folder's module and, where the region
 * package provides primary-submission logic, that the folder's submission is primary. HasPrivilege
 * catches nothing, so a failing lookup reaches the caller as an exception. Run does no work, and
 * Dispose drops the injected factories.
 */
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Package.Interface;
using log4net;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Unity;


namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    public class DeleteNodeExtensionCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private SubmissionStatus _submissionStatusBusiness;
        /// <summary>
        /// mefLogic
        /// </summary>
        [Dependency]
        public Lazy<ITrsApplication> getTrsApplicationFunc { get; set; }

        /// <summary>
        /// eCTD License
        /// </summary>
        [Dependency("eCTDXPress")]
        public Func<GARVANEX.License.Interface.ILicense> License { get; set; }

        /// <summary>
        /// applicationBusiness
        /// </summary>
        [Dependency]
        public Func<Application> GetApplication { get; set; }

        /// <summary>
        /// frameworkCommonLogic
        /// </summary>
        [Dependency]
        public Lazy<EctdFrameworkCommon> GetFrameworkCommon { get; set; }

        /// <summary>
        /// eCTDApplication
        /// </summary>
        [Dependency]
        public Func<IEctdApplication> GetEctdApplicationFunc { get; set; }

        /// <summary>
        /// applicationExplorerBusiness
        /// </summary>
        [Dependency]
        public Lazy<ApplicationExplorer> getApplicationExplorerFunc { get; set; }

        /// <summary>
        /// GetSubmissionStatusBusiness
        /// </summary>
        [Dependency]
        public Func<SubmissionStatus> GetSubmissionStatusBusiness { get; set; }


        /// <summary>
        /// Runs the factory only while no non-null service is cached, and returns null when no
        /// factory was injected.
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

        private long NodeID { get; set; }
        public override string Name { get { return "DeleteNodeExtensionCommandService"; } }

        /// <summary>
        /// Missing parameters default to 0, while a non-numeric value throws from Convert.ToInt64,
        /// since nothing here catches it. For example ["4", "9", "31"] gives ApplicationId 4,
        /// SubmissionId 9 and NodeID 31.
        /// </summary>
        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);

            ApplicationId = parameters.Length > 0 ? Convert.ToInt64(parameters[0]) : 0;
            SubmissionId = parameters.Length > 1 ? Convert.ToInt64(parameters[1]) : 0;
            NodeID = parameters.Length > 2 ? Convert.ToInt64(parameters[2]) : 0;
        }
        
        public override async Task<bool> HasPrivilege()
        {
            // The explorer factory is a Lazy, so every HasPrivilege call on this instance shares
            // one explorer service.
            var selectedNode = getApplicationExplorerFunc.Value.GetEctdNode(ApplicationId, SubmissionId, NodeID);
            if (selectedNode == null)
            {
                return await Task.FromResult(false);
            }

            var selectedNodeFolder = selectedNode.FolderObject;
            if (selectedNodeFolder == null)
            {
                return await Task.FromResult(false);
            }

            // Only regular folders qualify, and only while their status is NoTransaction.
            if (selectedNodeFolder.FolderType != FolderType.Regular)
            {
                return await Task.FromResult(false);
            }

            if(selectedNodeFolder.FolderNodeStatus != FolderStatus.NoTransaction)
            {
                return await Task.FromResult(false);
            }
            
            // A node that another user is editing refuses the delete.
            if (SubmissionStatusBusiness.IsSectionLockedEditByAnotherUser(selectedNode))
            {
                return false;
            }

            // Header and any module not listed below fall back to EditELNEREN.
            var privilege = AccessPrivileges.EditELNEREN;

            // Example: a Tables folder needs EditTables and a Leaf folder needs EditLeaves; a
            // module outside the listed cases keeps EditELNEREN.
            switch (selectedNodeFolder.Module)
            {
                case Modules.Header:
                    privilege = AccessPrivileges.EditELNEREN;
                    break;
                case Modules.Tables:
                    privilege = AccessPrivileges.EditTables;
                    break;
                case Modules.Leaf:
                    privilege = AccessPrivileges.EditLeaves;
                    break;
                case Modules.Placeholders_content:
                    privilege = AccessPrivileges.EditPlaceholders;
                    break;
                case Modules.Combined_Content:
                    privilege = AccessPrivileges.EditCombinedContent;
                    break;
            }

            // The privilege is read from the folder's own submission, not looked up through
            // SubmissionId.
            if (!selectedNodeFolder.Submission.Privileges.GetPrivilege(privilege))
            {
                return await Task.FromResult(false);
            }

            // Primary-submission logic is applied only when the region package supplies it.
            if ((getTrsApplicationFunc.Value.FindRegionMefPackage(selectedNodeFolder.Submission.Region, selectedNodeFolder.Submission.RegionVersion) as VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage)?.EctdPrimarySubmissionLogic is { } eCTDSubmissionLogic)            
            {
                // A region package that offers primary-submission logic refuses folders whose
                // submission is not primary.
                if (!eCTDSubmissionLogic.IsPrimarySubmission(selectedNodeFolder.Submission))
                {
                    return await Task.FromResult(false);
                }
            }

            //Delete available for non ELNEREN folders and empty ELNEREN folders
            if (selectedNodeFolder.FolderType == FolderType.Regular)
            {
                return await Task.FromResult(true);
            }

            //Delete available for ELNEREN
            var deleteEnabled = selectedNodeFolder.CanHaveNodeExtension;
            return await Task.FromResult(deleteEnabled);
        }

        /// <summary>
        /// Reports success without doing any work of its own.
        /// </summary>
        public override async Task<bool> Run()
        {
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Clears the injected factories; a later HasPrivilege then throws on the null explorer
        /// factory.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            getTrsApplicationFunc = null;
            License = null;
            GetApplication = null;
            GetFrameworkCommon = null;
            GetEctdApplicationFunc = null;
            getApplicationExplorerFunc = null;
        }
    }
}
