using VELTATIA.TRS.Common.Core.Interface;
using System;
using System.Linq;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.FirstDoc.Services;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using Unity;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
using IPrimarySubmissionLogic = VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands.IPrimarySubmissionLogic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Enables lock status only when the selected leaves belong to a primary submission that
    /// carries a Privileges object, none of them sits under a locked folder, and at least one
    /// passes the submission-status lock validation.
    /// </summary>
    public class LockStatusCommand : BaseCommand
    {
        private SubmissionStatus _submissionStatusBusiness = null;
        private LockSectionBusiness _lockSectionBusiness = null;
        [Dependency]
        public Lazy<Application> GetApplication { get; set; }
        [Dependency]
        public Lazy<ITrsApplication> TrsApplication { get; set; }
        [Dependency]
        public Func<ApplicationExplorer> ApplicationExplorer { get; set; }

        [Dependency]
        public Func<SubmissionStatus> GetSubmissionStatusBusiness { get; set; }

        /// <summary>
        /// Created on first use from the injected factory and then reused for this command's
        /// lifetime. Stays null when no factory was injected.
        /// </summary>
        protected SubmissionStatus SubmissionStatusBusiness
        {
            get {
                if (_submissionStatusBusiness == null && GetSubmissionStatusBusiness != null)
                {
                    _submissionStatusBusiness = GetSubmissionStatusBusiness();
                }
                return _submissionStatusBusiness;
            }
        }

        [Dependency]
        public Func<LockSectionBusiness> GetLockSectionBusiness { get; set; }

        protected LockSectionBusiness LockSectionBusiness
        {
            get
            {
                if (_lockSectionBusiness == null && GetLockSectionBusiness != null)
                {
                    _lockSectionBusiness = GetLockSectionBusiness();
                }
                return _lockSectionBusiness;
            }
        }

        public override string Name => "LockStatusCommandService";

        protected long ApplicationKey { get; set; }
        protected long SubmissionKey { get; set; }
        protected long[] LeafIds { get; set; }

        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);
            
            // Parameters are positional: application key, submission key, then any leaf IDs. A
            // missing key becomes 0, which HasPrivilege rejects. Example: ["12","34","7","8"]
            // gives application 12, submission 34 and leaves [7, 8].
            ApplicationKey = (parameters.Length >= 1) ? Convert.ToInt64(parameters[0]) : 0;
            SubmissionKey = (parameters.Length >= 2) ? Convert.ToInt64(parameters[1]) : 0;

            // Leaf IDs could come at the end of the parameters depending on selected node
            if (parameters.Length > 2) 
            {
                // With two or fewer parameters LeafIds stays null, and HasPrivilege then returns
                // false. A non-numeric entry makes Convert.ToInt64 throw.
                LeafIds = parameters
                        .Skip(2)
                        .Select(l => Convert.ToInt64(l))
                        .ToArray();
            }
        }

        public override async Task<bool> HasPrivilege()
        {
            if (ApplicationKey <= 0 || SubmissionKey <= 0)
                return await Task.FromResult(false);

            // no lock button is selected
            if (FolderNodeLocks != null && LeafIds != null)
            {
                // A single selected leaf whose ID matches a locked folder key disables the
                // command, even if other leaves would qualify.
                foreach(var leafId in LeafIds)
                {
                    //when unlock finish, the button should be disabled, prevent double unlock
                    if (FolderNodeLocks.Select(x => x.FolderNodekey.Equals(leafId)).Any(x => x))
                        return await Task.FromResult(false);
                }
            }

            var currentApplication = await this.GetApplication.Value.GetApplication(ApplicationKey, true);
            if (currentApplication == null)
            {
                return await Task.FromResult(false);
            }

            IEctdApplication iEctdApplication = currentApplication;
            var currentSubmission = (iEctdApplication.Submissions as SubmissionCollection).GetSubmission(SubmissionKey);
            if (currentSubmission == null)
            {
                return false;
            }


            // if the submission doesn't have permission, don't show the command
            if (!(currentSubmission.Privileges is Privileges))
            {
                return false;
            }

            var mefPackage = (IClientMefPackage)this.TrsApplication.Value.FindRegionMefPackage(currentSubmission.Region, currentSubmission.Version);
            IPrimarySubmissionLogic primarySubmissionLogic = mefPackage.EctdPrimarySubmissionLogic;
            // Consume only when there is an implementation otherwise Default to true
            if (primarySubmissionLogic != null && !primarySubmissionLogic.IsPrimarySubmission(currentSubmission))
            {
                return false;
            }


            // Without leaves there is nothing to validate, so the command stays disabled even for
            // a valid primary submission.
            if (LeafIds == null)
            {
                return false;
            }

            var anyLeafValid = false;
            // Iterate through each selected leaf
            foreach (var leafId in LeafIds)
            {
                string requestMessage = string.Empty;
                
                var node = this.ApplicationExplorer().GetEctdNode(ApplicationKey, currentSubmission.ID, leafId, false);
                if (node != null)
                {
                    // node could be just a leaf node not a submission root node like in multi-select scenario
                    if (node !=null && FolderNodeLocks?.Count() > 0)
                    {
                        // If folder is already locked, then don't show lock status command for its leaves
                        var parentNormalFolderId=0l;
                        // For a leaf, the lock is compared against the normal folder above it. For
                        // any other node, its own ID is compared.
                        if(node.IsLeaf && (node.Tag as ILeafObject).ParentFolder!=null)
                        {
                            //folder could be virtual folder, but the lock is only on the normal folder
                            parentNormalFolderId = this.LockSectionBusiness.GetParentNormalFolderID((node.Tag as ILeafObject).ParentFolder);
                        }
                        else
                        {
                            parentNormalFolderId = node.ID;
                        }
                        if (FolderNodeLocks.Select(x => x.FolderNodekey.Equals(parentNormalFolderId)).Any(x => x))
                            return false;
                    }

                    // Remember that at least one leaf passed the lock validation
                    if (this.SubmissionStatusBusiness.ValidateLockStatus(node, currentSubmission, ref requestMessage))
                    {
                        anyLeafValid = true;
                    }    
                }
            }

            // True only when no leaf sits under a locked folder and at least one passed validation.
            return anyLeafValid;
        }

        public override Task<bool> Run()
        {
            // Always reports success without doing any work here.
            return Task.FromResult(true);
        }
    }
}
