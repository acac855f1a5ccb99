/*
 * Decides whether an edit command for a leaf node (a document-level entry in the eCTD tree) may be
 * shown and run. Initialize reads up to three numeric parameters: application, submission and
 * selected node. HasPrivilege loads the application and applies a series of checks: submission,
 * privileges, leaf ownership, section lock, module, primary submission and leaf type. Any failed
 * check returns false. IsVisible only needs the submission to exist and its region configuration
 * to require this data. Injected dependencies are resolved on first use, and any exception is
 * logged and turned into false.
 */
using log4net;
using System;

using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Logging;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Command for Study Tagging File
    /// </summary>
    public class EditELNERENCommand : BaseCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Cache for the LockSectionBusiness property, filled on its first read and reused for the
        /// life of the command.
        /// </summary>
        LockSectionBusiness _lockSectionBusiness;

        /// <summary>
        /// Gets or sets func TrsApplication
        /// </summary>
        [global::Unity.Dependency]
        public Lazy<VELTATIA.TRS.Common.Package.Interface.ITrsApplication> GetTrsApplicationFunc { get; set; }

        /// <summary>
        /// Gets or sets func GetServiceHelperFunc
        /// </summary>
        [global::Unity.Dependency]
        public Func<IServiceHelper> GetServiceHelperFunc { get; set; }

        /// <summary>
        /// Gets or sets func license
        /// </summary>
        [global::Unity.Dependency("eCTDXPress")]
        public Func<GARVANEX.License.Interface.ILicense> License { get; set; }

        /// <summary>
        /// Gets or sets func GetApplicationFunc
        /// </summary>
        [global::Unity.Dependency]
        public Lazy<Application> GetApplicationFunc { get; set; }

        /// <summary>
        /// Gets or sets func GetFrameworkCommon
        /// </summary>
        [global::Unity.Dependency]
        public Lazy<EctdFrameworkCommon> GetFrameworkCommon { get; set; }

        /// <summary>
        /// Gets or sets func GetApplicationExplorer
        /// </summary>
        [global::Unity.Dependency]
        public Func<ApplicationExplorer> GetApplicationExplorer { get; set; }

        /// <summary>
        /// Gets or sets func GetLockSectionBusiness
        /// </summary>
        [global::Unity.Dependency]
        public Func<LockSectionBusiness> GetLockSectionBusiness { get; set; }

        /// <summary>
        /// Gets LockSectionBusiness
        /// </summary>
        protected LockSectionBusiness LockSectionBusiness
        {
            get
            {
                // The factory is invoked at most once. If no factory was injected, the property
                // returns null.
                if (_lockSectionBusiness == null && GetLockSectionBusiness != null)
                {
                    _lockSectionBusiness = GetLockSectionBusiness.Invoke();
                }
                return _lockSectionBusiness;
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
        /// Gets selected node id
        /// </summary>
        private long SelectedNodeId { get; set; }

        /// <summary>
        /// Gets command name
        /// </summary>
        public override string Name => "EditElnerenCommandService";

        /// <summary>
        /// Initialize the object with the given command parameters.
        /// </summary>
        /// <param name="parameters">Command parameters.</param>
        public override void Initialize(String[] parameters)
        {
            base.Initialize(parameters);
            try
            {
                // Missing positions default to 0. Convert.ToInt64 throws on non-numeric text, and
                // values already assigned are kept. For example, ["12","abc"] leaves ApplicationId
                // 12, while SubmissionId and SelectedNodeId keep their previous values.
                this.ApplicationId = parameters.Length > 0 ? Convert.ToInt64(parameters[0]) : 0;
                this.SubmissionId = parameters.Length > 1 ? Convert.ToInt64(parameters[1]) : 0;
                this.SelectedNodeId = parameters.Length > 2 ? Convert.ToInt64(parameters[2]) : 0;
            }
            catch (Exception ex)
            {
                // Parse failures are logged and swallowed, so Initialize does not throw for bad
                // parameters. The later checks then run against whatever ids were set.
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Checks to see if the user has privilege to run this command
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> HasPrivilege()
        {
            try
            {
                var trsApplication = this.GetTrsApplicationFunc.Value;
                var serviceHelper = GetServiceHelperFunc();
                var application = await GetApplicationFunc.Value.GetApplication(this.ApplicationId, true);
                if (application == null)
                {
                    return await Task.FromResult(false);
                }
                // The submission is matched by its ID against SubmissionId. An id of 0 or an
                // unknown id yields null and a false result.
                var selectedSubmission = application.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == SubmissionId);
                if (selectedSubmission == null)
                {
                    return await Task.FromResult(false);
                }
                IPrivileges subPrivileges = selectedSubmission.Privileges;
                if (subPrivileges == null)
                {
                    return await Task.FromResult(false);
                }
                // The leaf must belong to the selected submission. A node id that exists in the
                // application but under another submission is rejected.
                var leaf = application.GetLeaf(SelectedNodeId);
                if (leaf == null || leaf.Submission.ID != SubmissionId)
                {
                    return await Task.FromResult(false);
                }

                // The lock is checked on the leaf's parent folder, not on the leaf itself.
                if (this.LockSectionBusiness.IsSectionLockedByAnotherUser(new List<long> { leaf.ParentFolder.ID }))
                {
                    return await Task.FromResult(false);
                }

                // Modules 1 to 3 are always denied. Modules 4 and 5 each need their own ELNEREN
                // edit privilege on the submission. Any other module value falls through with no
                // privilege check.
                switch (leaf.Module)
                {
                    case Modules.Module1:
                    case Modules.Module2:
                    case Modules.Module3:
                        return await Task.FromResult(false);
                    case Modules.MODULE4:
                        if (!subPrivileges.GetPrivilege(AccessPrivileges.Sec_Edit_M4_ELNEREN))
                        {
                            return await Task.FromResult(false);
                        }
                        break;
                    case Modules.MODULE5:
                        if (!subPrivileges.GetPrivilege(AccessPrivileges.Sec_Edit_M5_ELNEREN))
                        {
                            return await Task.FromResult(false);
                        }
                        break;
                }

                // The region package is found by the submission's Region and Version. If
                // EctdPrimarySubmissionLogic is not an IPrimarySubmissionLogic, the
                // null-conditional call gives null, which is not equal to false. Only an explicit
                // false from IsPrimarySubmission denies access.
                var services = this.GetTrsApplicationFunc.Value.FindRegionMefPackage(selectedSubmission.Region, selectedSubmission.Version) as VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
                var primarySubmissionService = services.EctdPrimarySubmissionLogic as VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands.IPrimarySubmissionLogic;

                if (primarySubmissionService?.IsPrimarySubmission(selectedSubmission) == false)
                {
                    return await Task.FromResult(false);
                }

                // Only attachment, file and SORC leaves are allowed. Every other leaf type is
                // refused even after passing all earlier checks.
                if (leaf.LeafType == LeafType.Attachment ||
                       leaf.LeafType == LeafType.File ||
                       leaf.LeafType == LeafType.SORC)
                {
                    return await Task.FromResult(true);
                }

                return await Task.FromResult(false);
            }
            catch (Exception ex)
            {
                // Any exception in the chain, including a failed cast or a null dependency, is
                // logged and denies access.
                Log.Error(ex);
                return await Task.FromResult(false);
            }
        }

        /// <summary>
        /// Determines if this command is avaialble visually
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> IsVisible()
        {
            try
            {
                var trsApplication = this.GetTrsApplicationFunc.Value;
                var serviceHelper = GetServiceHelperFunc();
                var application = await GetApplicationFunc.Value.GetApplication(this.ApplicationId, true);
                if (application == null)
                {
                    return await Task.FromResult(false);
                }
                var selectedSubmission = application.Submissions.Cast<ISubmission>().FirstOrDefault(x => x.ID == SubmissionId);
                if (selectedSubmission == null)
                {
                    return await Task.FromResult(false);
                }
                // Visibility does not consider privileges, locks or the selected node. It depends
                // only on the application and submission existing and the region configuration
                // requiring ELNEREN.
                if (!this.GetFrameworkCommon.Value.IsELNERENRequired(selectedSubmission.RegionConfiguration))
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
        /// Releases all resources used by this service.
        /// </summary>
        public override void Dispose()
        {
            // The base is disposed first, then the injected dependency references are cleared so
            // they are no longer held by this command.
            base.Dispose();
            this.GetApplicationFunc = null;
            this.GetApplicationExplorer = null;
            this.GetFrameworkCommon = null;
            this.GetTrsApplicationFunc = null;
            this.License = null;
        }
    }
}
