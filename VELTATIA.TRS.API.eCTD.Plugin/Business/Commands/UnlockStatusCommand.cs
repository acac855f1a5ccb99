/*
 * Decides whether the current user may unlock the status of leaves in a submission. After
 * Initialize reads the application key, the submission key and the leaf ids, HasPrivilege requires
 * positive keys, a loaded application, a submission with a concrete Privileges object, and a
 * primary submission. It then checks each leaf. A lock on the leaf's nearest normal parent folder
 * owned by someone else refuses everything. Otherwise the command is allowed when SubmissionStatus
 * validates the unlock for at least one leaf. Run only reports success.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.eCTD.Framework.Logic;
using log4net;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    public class UnlockStatusCommand : BaseCommand
    {
        /// <summary>
        /// Cache behind LockSectionBusiness, filled from GetLockSectionBusiness on first access. It
        /// stays null if that factory is absent.
        /// </summary>
        private LockSectionBusiness _lockSectionBusiness;

        #region Dependency_Inject

        [global::Unity.Dependency] public Lazy<Application> GetApplication { get; set; }
        [global::Unity.Dependency] public Lazy<ITrsApplication> TrsApplication { get; set; }
        [global::Unity.Dependency] public Func<ApplicationExplorer> ApplicationExplorer { get; set; }
        [global::Unity.Dependency] public Func<SubmissionStatus> SubmissionStatusBusiness { get; set; }

        [global::Unity.Dependency]
        public Func<LockSectionBusiness> GetLockSectionBusiness { get; set; }
        #endregion

        #region Dependency_Inject_Property

        protected LockSectionBusiness LockSectionBusiness
        {
            get
            {
                if (_lockSectionBusiness == null && GetLockSectionBusiness != null)
                    _lockSectionBusiness = GetLockSectionBusiness();

                return _lockSectionBusiness;
            }
        }

        #endregion
        public override string Name => "UnlockStatusCommandService";

        protected long ApplicationKey { get; set; }

        protected long SubmissionKey { get; set; }

        protected long[] LeafIds { get; set; }
    
        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);
            ApplicationKey = Parameters.Length != 0 ? Convert.ToInt64(Parameters[0]) : 0;
            SubmissionKey = Parameters.Length > 1 ? Convert.ToInt64(Parameters[1]) : 0;
            if (parameters.Length > 2)
            {
                // Positions after the second become leaf ids. For example, {"3","9","40"} gives
                // LeafIds {40}, while {"3","9"} leaves it null and HasPrivilege refuses.
                LeafIds = parameters.Skip(2).Select(l => Convert.ToInt64(l)).ToArray();
            }
        }

        public override async Task<bool> HasPrivilege()
        {
            if (ApplicationKey <= 0 || SubmissionKey <= 0)
            {
                return await Task.FromResult(false);
            }
            var ectdApp = await GetApplication.Value.GetApplication(ApplicationKey, true, null, false);
            if (ectdApp == null)
            {
                return await Task.FromResult(false);
            }

            var submissionObj = ((SubmissionCollection)ectdApp.Submissions).GetSubmission(SubmissionKey);
            if (submissionObj == null)
            {
                return false;
            }
            if (!(submissionObj.Privileges is VELTATIA.TRS.Common.Security.Base.Privileges))
            {
                return false;
            }
            // Because of the null-conditional, a package that is not an IClientMefPackage gives
            // null logic, and the primary check is skipped rather than throwing.
            var primaryLogic = (TrsApplication.Value.FindRegionMefPackage(submissionObj.Region, submissionObj.Version) as VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage)?
                .EctdPrimarySubmissionLogic;
            if( primaryLogic!=null && !primaryLogic.IsPrimarySubmission(submissionObj))
            {
                return false;
            }
            if (LeafIds == null)
            {
                return false;
            }

            // Validation is any-of while lock ownership is all-of. For example, with leaves {40,
            // 41} where only 41 validates and neither is locked by another user, the result is
            // true.
            var anyLeafValid = false;
            foreach (var leafId in LeafIds)
            {
                var selectedNode = ApplicationExplorer().GetEctdNode(ApplicationKey, submissionObj.ID, leafId, false);
                // Ownership is checked only for nodes whose Tag is a leaf with a parent folder.
                // Other nodes, including a null node, go straight to validation.
                if (selectedNode != null && selectedNode.Tag is ILeafObject && (selectedNode.Tag as ILeafObject).ParentFolder != null)
                {
                    var parentNormalFolderId = LockSectionBusiness.GetParentNormalFolderID((selectedNode.Tag as ILeafObject).ParentFolder);
                    // A non-positive id means no normal parent folder was found, so no section
                    // lock is looked up.
                    if (parentNormalFolderId > 0)
                    {
                        var lockSectionObj = LockSectionBusiness.GetLockSection(parentNormalFolderId,
                            (selectedNode.Tag as ILeafObject).ParentFolder);
                        // A lock owned by someone else on any leaf's section ends the check with
                        // false at once, even if earlier leaves already validated.
                        if (lockSectionObj != null && !lockSectionObj.IsOwner)
                        {
                            return false;
                        }
                    }
                }
                var errorMessage = string.Empty;
                // Only the boolean result counts, and errorMessage is discarded.
                if (SubmissionStatusBusiness().ValidateUnLockStatus(selectedNode, submissionObj, ref errorMessage))
                {
                    anyLeafValid = true;
                }
            }
            // The result is false when no leaf validated.
            return anyLeafValid;
        }

        public override Task<bool> Run()
        {
            return Task.FromResult(true);
        }
    }
}
