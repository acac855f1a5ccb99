using IFolderObject = VELTATIA.TRS.Common.Core.Interface.IFolderObject;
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
    /// Gates adding a node extension beside the selected node. Run always reports success, so the
    /// checks below decide availability.
    /// </summary>
    public class AddNodeExtensionAsSiblingCommand : BaseCommand, ICommand, IDisposable
    {
        private SubmissionStatus _submissionStatusBusiness;

        /// <summary>
        /// Unity initializes this property for ITrsApplication instance.
        /// </summary>
        [Dependency]
        public Lazy<ITrsApplication> getTrsApplicationFunc { get; set; }
        /// <summary>
        /// Unity initializes this property for ApplicationExplorer instance.
        /// </summary>
        [Dependency]
        public Lazy<ApplicationExplorer> getApplicationExplorerFunc { get; set; }
        /// <summary>
        /// Unity initializes this property to new SubmissionStatus instance.
        /// </summary>
        [Dependency]
        public Func<SubmissionStatus> GetSubmissionStatusBusiness { get; set; }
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
        public override string Name
        {
            get
            {
                return ("AddNodeExtensionAsSiblingCommandService");
            }
        }

        /// <summary>
        /// Store values in property for execute request.
        /// </summary>
        /// <param name="parameters">Values from user request.</param>
        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);
            // Convert.ToInt64 throws on non-numeric text and nothing here catches it, so a bad key
            // fails Initialize.
            ApplicationId = parameters.Length > 0 ? Convert.ToInt64(parameters[0]) : 0L;
            SubmissionId = parameters.Length > 1 ? Convert.ToInt64(parameters[1]) : 0L;
            NodeID = parameters.Length > 2 ? Convert.ToInt64(parameters[2]) : 0L;
        }
        /// <summary>
        /// To verify whether user has right to execute the request.
        ///Following conditons needs to be satisfied:
        ///a.	Folder is not virtual
        ///b.	Submission is editable
        ///c.	Folder is editable
        ///d.	Folder is not locked by request
        ///e.	Submission is working and not read only
        ///f.	Applicant has proper rights for selected submission
        /// </summary>
        /// <returns>
        /// True:- If right exists.
        /// False:- Otherwise
        /// </returns>
        public override async Task<bool> HasPrivilege()
        {
            // HasPrivilege has no catch, so lookup or cast failures propagate to the caller
            // instead of yielding false.
            EctdTreeNode selectedEctdTreeNode = getApplicationExplorerFunc.Value.GetEctdNode(ApplicationId, SubmissionId, NodeID, false);

            IFolderObject selectedNodeFolderObject = selectedEctdTreeNode?.FolderObject;

            if (selectedNodeFolderObject == null)
            {
                return await Task.FromResult(false);
            }

            // Virtual folders never take a sibling node extension, whatever the user's privileges.
            if (selectedNodeFolderObject.FolderType == FolderType.VirtualFolder)
            {
                return await Task.FromResult(false);
            }

            if (selectedNodeFolderObject.FolderNodeStatus != FolderStatus.Normal)
            {
                return await Task.FromResult(false);
            }
            // An edit lock held by another user on this section disables the command.
            if (SubmissionStatusBusiness.IsSectionLockedEditByAnotherUser(selectedEctdTreeNode))
            {
                return false;
            }
            // Modules outside 1 to 5 keep this Module 1 privilege as the requirement.
            AccessPrivileges accessPrivilege = AccessPrivileges.AddLeafElementM1;

            switch (selectedNodeFolderObject.Module)
            {
                case Modules.Module_1:
                    accessPrivilege = AccessPrivileges.AddLeafElementM1;
                    break;
                case Modules.Module_2:
                    accessPrivilege = AccessPrivileges.AddLeafElementM2;
                    break;
                case Modules.Module_3:
                    accessPrivilege = AccessPrivileges.AddLeafElementM3;
                    break;
                case Modules.Module_4:
                    accessPrivilege = AccessPrivileges.AddLeafElementM4;
                    break;
                case Modules.Module_5:
                    accessPrivilege = AccessPrivileges.AddLeafElementM5;
                    break;
            }

            // The privilege is read from the folder's own submission, not from the keys given to
            // Initialize.
            if (selectedNodeFolderObject.Submission.Privileges.GetPrivilege(accessPrivilege) == false)
            {
                return await Task.FromResult(false);
            }

            if (selectedNodeFolderObject != null)
            {
                //Only allow primary submissions.
                var selectedNodeSubmission = selectedNodeFolderObject.Submission;
                // Missing primary-submission logic leaves ectdPlugin null, so the comparison is
                // not false and the check passes. Only an explicit non-primary result denies. This
                // lookup passes RegionVersion, not Version.
                var ectdPlugin = ((getTrsApplicationFunc.Value.FindRegionMefPackage(selectedNodeSubmission.Region, selectedNodeSubmission.RegionVersion) as IClientMefPackage))?.EctdPrimarySubmissionLogic;
                if ((ectdPlugin?.IsPrimarySubmission(selectedNodeSubmission) == false))
                    return await Task.FromResult(false);
            }

            //To enable Add Node Extension As Sibling in case of ELNEREN  #20.12.9.0- Lifecycle 
            if (selectedNodeFolderObject.FolderType == FolderType.ELNEREN)
            {
                // ELNEREN folders return true here even when CanHaveNodeExtension is false.
                return await Task.FromResult(true);
            }

            // For every other folder type, the folder's own CanHaveNodeExtension flag decides.
            return await Task.FromResult(selectedNodeFolderObject.CanHaveNodeExtension);
        }
        public override async Task<bool> Run()
        {
            return await Task.FromResult(true);
        }
        public override void Dispose()
        {
            base.Dispose();
        }
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
