/*
 * Decides whether the current user may release edit locks on one or more leaves of a submission.
 * Initialize reads the application key, the submission key and any number of leaf ids by position.
 * HasPrivilege then requires positive keys, a loaded application, and a submission with a concrete
 * Privileges object that is primary, before checking every leaf. Each leaf needs a matching
 * folder-node lock held by the user, or by anyone when the user is an admin, and SubmissionStatus
 * must validate the unlock. A single failing leaf refuses the whole request.
 */
using System;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.eCTD.Framework.Logic;
using log4net;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    public class UnLockEditLockCommandService : BaseCommand
    {
        /// <summary>
        /// Cache behind ServiceHelper, resolved from GetServiceHelper on first use. It stays null
        /// if that factory is absent.
        /// </summary>
        private IServiceHelper _serviceHelper;

        public override string Name => "UnLockEditLockCommandService";

        protected long ApplicationKey { get; set; }

        protected long SubmissionKey { get; set; }

        protected long[] LeafIds { get; set; }

        #region Dependency_Inject

        [global::Unity.Dependency] public Lazy<Application> GetApplication { get; set; }
        [global::Unity.Dependency] public Lazy<ITrsApplication> TrsApplication { get; set; }
        [global::Unity.Dependency] public Func<ApplicationExplorer> ApplicationExplorer { get; set; }
        [global::Unity.Dependency] public Func<SubmissionStatus> SubmissionStatusBusiness { get; set; }

        /// <summary>
        /// Gets or sets the get service helper.
        /// </summary>
        /// <value>
        /// The get service helper.
        /// </value>
        [global::Unity.Dependency] public Func<IServiceHelper> GetServiceHelper { get; set; }

        #endregion

        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                    _serviceHelper = GetServiceHelper();
                return _serviceHelper;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public override async Task<bool> HasPrivilege()
        {
            // The keys default to 0 when parameters are missing, so a short parameter list is
            // refused here before anything is loaded.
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

            // Only the concrete Privileges type is accepted. A null value or any other
            // implementation refuses.
            if (!(submissionObj.Privileges is VELTATIA.TRS.Common.Security.Base.Privileges))
            {
                return false;
            }

            // If the region package is not an IClientMefPackage, reading
            // EctdPrimarySubmissionLogic throws out of this method, because nothing here catches
            // it. A null primary logic skips the primary check.
            var primaryLogic = (TrsApplication.Value.FindRegionMefPackage(submissionObj.Region, submissionObj.Version) as VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage)
                .EctdPrimarySubmissionLogic;
            if (primaryLogic != null && !primaryLogic.IsPrimarySubmission(submissionObj))
            {
                return false;
            }
            // LeafIds stays null when two or fewer parameters were given. With nothing to unlock,
            // the command is refused.
            if (LeafIds == null)
            {
                return false;
            }
           
            var loggedinUser = ServiceHelper.LoginService.User;
            var isAdmin = loggedinUser.IsAdmin();

            foreach (var leafId in LeafIds)
            {
                var errorMessage = string.Empty;
                var selectedNode = ApplicationExplorer().GetEctdNode(ApplicationKey, submissionObj.ID, leafId, false);
                // When FolderNodeLocks is present, the leaf needs an entry whose FolderNodekey
                // equals leafId and whose LockBy is the user, or any entry for leafId if the user
                // is an admin. For example, leaf 40 with only a lock on 41 fails. When
                // FolderNodeLocks is null, this check is skipped entirely.
                if (FolderNodeLocks!=null && !FolderNodeLocks.Select(x => x.FolderNodekey.Equals(leafId) && (x.LockBy == loggedinUser.ID || isAdmin)).Any(x => x))
                {
                    return await Task.FromResult(false);
                }
                // The validator also receives the lock list. errorMessage is reset for each leaf
                // and is not passed back to the caller.
                if (!SubmissionStatusBusiness().ValidateUnlockEditSection(selectedNode, submissionObj, ref errorMessage, this.FolderNodeLocks))
                {
                    return await Task.FromResult(false);
                }
            }

            return await Task.FromResult(true);
        }

        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);
            ApplicationKey = Parameters.Length != 0 ? Convert.ToInt64(Parameters[0]) : 0;
            SubmissionKey = Parameters.Length > 1 ? Convert.ToInt64(Parameters[1]) : 0;
            if (parameters.Length > 2)
            {
                // All positions after the second are leaf ids. For example, {"3","9","40","41"}
                // gives LeafIds {40, 41}. The keys above are read from the base Parameters
                // property, while the leaf ids come from the argument.
                LeafIds = parameters.Skip(2).Select(l => Convert.ToInt64(l)).ToArray();
            }
        }

        public override Task<bool> IsVisible()
        {
            return base.IsVisible();
        }

        public override Task<bool> Run()
        {
            throw new System.NotImplementedException();
        }
    }
}
