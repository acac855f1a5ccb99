/*
 * Decides whether node extensions may be edited on a folder in the eCTD tree. Initialize reads
 * three numeric ids: application, submission and node. HasPrivilege resolves the tree node through
 * the application explorer and requires an active plain folder that no other user has locked for
 * editing. It then requires the module-specific node-extension privilege on the folder's own
 * submission, and that the submission is not reported as non-primary. This method has no
 * try/catch, so exceptions from lookups or parsing propagate to the caller.
 */
using VELTATIA.TRS.Common.Data.Interface;
using log4net;
using System;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Command for node extension
    /// </summary>
    public class EditNodeExtensionCommand : BaseCommand
    {
        #region private fields
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion private fields

        /// <summary>
        /// Gets or sets func get application
        /// </summary>
        [global::Unity.Dependency]
        public Lazy<VELTATIA.TRS.Common.Package.Interface.ITrsApplication> getTrsApplicationFunc { get; set; }

        /// <summary>
        /// Gets or sets func get application explorer
        /// </summary>
        [global::Unity.Dependency]
        public Lazy<ApplicationExplorer> getApplicationExplorerFunc { get; set; }

        /// <summary>
        /// Cache for the SubmissionStatusBusiness property, filled on first read.
        /// </summary>
        private SubmissionStatus _submissionStatusBusiness;

        /// <summary>
        /// Gets or sets func GetSubmissionStatusBusiness
        /// </summary>
        [global::Unity.Dependency]
        public Func<SubmissionStatus> GetSubmissionStatusBusiness { get; set; }

        protected SubmissionStatus SubmissionStatusBusiness
        {
            get
            {
                // The factory is invoked at most once. Without an injected factory, the property
                // returns null.
                if (_submissionStatusBusiness == null && GetSubmissionStatusBusiness != null)
                {
                    _submissionStatusBusiness = GetSubmissionStatusBusiness.Invoke();
                }
                return _submissionStatusBusiness;
            }
        }

        /// <summary>
        /// Gets current application id
        /// </summary>
        protected long ApplicationId { get; set; }

        /// <summary>
        /// Gets current submission id
        /// </summary>
        private long SubmissionId { get; set; }

        /// <summary>
        /// Gets current node id
        /// </summary>
        private long NodeID { get; set; }

        /// <summary>
        /// Gets command name
        /// </summary>
        public override string Name => "EditNodeExtensionCommandService";

        /// <summary>
        /// Initialize the object with the given command parameters.
        /// </summary>
        /// <param name="parameters">Command parameters.</param>
        public override void Initialize(String[] parameters)
        {
            base.Initialize(parameters);
            // Missing positions default to 0. Non-numeric text makes Convert.ToInt64 throw, and
            // nothing here catches it, so Initialize fails.
            this.ApplicationId = parameters.Length > 0 ? Convert.ToInt64(parameters[0]) : 0;
            this.SubmissionId = parameters.Length > 1 ? Convert.ToInt64(parameters[1]) : 0;
            this.NodeID = parameters.Length > 2 ? Convert.ToInt64(parameters[2]) : 0;
        }


        /// <summary>
        /// Checks to see if the user has privilege to run this command
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> HasPrivilege()
        {
            // The node is looked up by all three ids. A missing node, or a FolderObject that is
            // not an IFolderObject, gives a null folder and a false result.
            EctdTreeNode selectedNode = getApplicationExplorerFunc.Value.GetEctdNode(ApplicationId, SubmissionId, NodeID);

            var folder = selectedNode?.FolderObject as VELTATIA.TRS.Common.Core.Interface.IFolderObject;

            if (folder == null)
            {
                return await Task.FromResult(false);
            }

            // Only nodes of FolderType.Folder continue. Leaves and other folder types are denied
            // here.
            if (folder.FolderType != VELTATIA.TRS.Common.Data.Interface.Enums.FolderType.Folder)
            {
                return await Task.FromResult(false);
            }

            // Inactive folders cannot have their extensions edited.
            if (folder.FolderNodeStatus != VELTATIA.TRS.Common.Data.Interface.Enums.FolderStatus.Active)
            {
                return await Task.FromResult(false);
            }

            // Denies access when another user holds an edit lock on this node's section.
            if (this.SubmissionStatusBusiness.IsSectionLockedEditByAnotherUser(selectedNode))
            {
                return false;
            }

            // The M1 privilege is the fallback when the module matches none of the cases. For
            // example, Module3 needs Sec_Edit_M3_Node_Extensions, while an unlisted module value
            // still needs Sec_Edit_M1_Node_Extensions.
            VELTATIA.TRS.Common.Data.Interface.Enums.AccessPrivileges neededPrivilege = VELTATIA.TRS.Common.Data.Interface.Enums.AccessPrivileges.Sec_Edit_M1_Node_Extensions;
            switch (folder.Module)
            {
                case VELTATIA.TRS.Common.Data.Interface.Enums.Modules.Module1:
                    neededPrivilege = VELTATIA.TRS.Common.Data.Interface.Enums.AccessPrivileges.Sec_Edit_M1_Node_Extensions;
                    break;
                case VELTATIA.TRS.Common.Data.Interface.Enums.Modules.Module2:
                    neededPrivilege = VELTATIA.TRS.Common.Data.Interface.Enums.AccessPrivileges.Sec_Edit_M2_Node_Extensions;
                    break;
                case VELTATIA.TRS.Common.Data.Interface.Enums.Modules.Module3:
                    neededPrivilege = VELTATIA.TRS.Common.Data.Interface.Enums.AccessPrivileges.Sec_Edit_M3_Node_Extensions;
                    break;
                case VELTATIA.TRS.Common.Data.Interface.Enums.Modules.MODULE4:
                    neededPrivilege = VELTATIA.TRS.Common.Data.Interface.Enums.AccessPrivileges.Sec_Edit_M4_Node_Extensions;
                    break;
                case VELTATIA.TRS.Common.Data.Interface.Enums.Modules.MODULE5:
                    neededPrivilege = VELTATIA.TRS.Common.Data.Interface.Enums.AccessPrivileges.Sec_Edit_M5_Node_Extensions;
                    break;
            }
            // The privilege is read from the folder's own submission, not looked up by the
            // SubmissionId parameter.
            if (!folder.Submission.Privileges.GetPrivilege(neededPrivilege))
            {
                return await Task.FromResult(false);
            }

            if (folder != null)
            {
                var version = folder.Submission.Region;
                var regionVersion = folder.Submission.RegionVersion;
                // The region package is found by the submission's Region and RegionVersion. If the
                // primary-submission logic is absent or not an IPrimarySubmissionLogic, the
                // comparison is not false and the check is skipped. Only an explicit false from
                // IsPrimarySubmission denies access.
                var services = getTrsApplicationFunc.Value.FindRegionMefPackage(version, regionVersion) as VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
                var primarySubmissionService = services.EctdPrimarySubmissionLogic as VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands.IPrimarySubmissionLogic;
                if (primarySubmissionService?.IsPrimarySubmission(folder.Submission) == false)
                {
                    return await Task.FromResult(false);
                }
            }

            if (folder.FolderType == VELTATIA.TRS.Common.Data.Interface.Enums.FolderType.Folder)
            {
                return await Task.FromResult(true);
            }

            return await Task.FromResult(folder.CanHaveNodeExtension);
        }

        /// <summary>
        /// Runs the service
        /// </summary>
        public override async Task<bool> Run()
        {
            // Run does no work and reports success. The outcome for callers is decided by
            // HasPrivilege.
            return await Task.FromResult(true);
        }
        /// <summary>
        /// Releases all resources used by this service.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
