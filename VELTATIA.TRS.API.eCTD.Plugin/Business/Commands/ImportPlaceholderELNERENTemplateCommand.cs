using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Security.Base;
using log4net;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using IPrimarySubmissionLogic = VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands.IPrimarySubmissionLogic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <inheritdoc />
    /// <summary>
    /// ImportPlaceholderELNERENTemplate command, it is the item of node with type "ElnerenFolder", "ElnerenSection".
    /// </summary>
    public class ImportPlaceholderELNERENTemplateCommand : BaseCommand
    {
        //  Private Fields

        private static readonly ILog Log = LogManager
            .GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        ///     The submission status business.
        /// </summary>
        private SubmissionStatus _submissionStatusBusiness;

        /// <summary>
        ///     Gets or sets the trs application function.
        /// </summary>
        /// <value>
        ///     The trs application function.
        /// </value>
        [global::Unity.Dependency]
        public Lazy<ITrsApplication> GetTrsApplicationFunc { get; set; }

        /// <summary>
        ///     Gets or sets the get service helper function.
        /// </summary>
        /// <value>
        ///     The get service helper function.
        /// </value>
        [global::Unity.Dependency]
        public Func<IServiceHelper> GetServiceHelperFunc { get; set; }

        /// <summary>
        /// Gets or sets the license.
        /// </summary>
        /// <value>
        /// The license.
        /// </value>
        [global::Unity.Dependency("eCTDXPress")]
        public Func<GARVANEX.License.Interface.ILicense> License { get; set; }

        /// <summary>
        ///     Gets or sets the get application function.
        /// </summary>
        /// <value>
        ///     The get application function.
        /// </value>
        [global::Unity.Dependency]
        public Lazy<Application> GetApplicationFunc { get; set; }

        /// <summary>
        /// Gets or sets the get framework common.
        /// </summary>
        /// <value>
        /// The get framework common.
        /// </value>
        [global::Unity.Dependency]
        public Lazy<EctdFrameworkCommon> GetFrameworkCommon { get; set; }

        /// <summary>Gets or sets the application explorer.</summary>
        /// <value>The application explorer.</value>
        [global::Unity.Dependency]
        public Func<ApplicationExplorer> GetApplicationExplorer { get; set; }

        /// <summary>
        /// Gets or sets the get submission status business.
        /// </summary>
        /// <value>
        /// The get submission status business.
        /// </value>
        [global::Unity.Dependency]
        public Func<SubmissionStatus> GetSubmissionStatusBusiness { get; set; }

        /// <summary>
        /// Gets the submission status business.
        /// </summary>
        /// <value>
        /// The submission status business.
        /// </value>
        protected SubmissionStatus SubmissionStatusBusiness
        {
            get
            {
                // Resolves once and caches the result. It stays null if the factory was not
                // injected.
                if (_submissionStatusBusiness == null && GetSubmissionStatusBusiness != null)
                {
                    _submissionStatusBusiness = GetSubmissionStatusBusiness.Invoke();
                }

                return _submissionStatusBusiness;
            }
        }

        //  Protected Properties
        // ReSharper disable InconsistentNaming
        /// <summary>
        ///     Gets or sets the application identifier.
        /// </summary>
        /// <value>
        ///     The application identifier.
        /// </value>
        protected long ApplicationId { get; set; }

        /// <summary>
        /// Gets or sets the submission identifier.
        /// </summary>
        /// <value>
        /// The submission identifier.
        /// </value>
        private long SubmissionId { get; set; }

        /// <summary>
        /// Gets or sets the selected node identifier.
        /// </summary>
        /// <value>
        /// The selected node identifier.
        /// </value>
        private long SelectedNodeId { get; set; }
        // ReSharper restore InconsistentNaming

        /// <inheritdoc />
        /// <summary>
        ///     Gets the name of the command service.
        /// </summary>
        /// <value>
        ///     The name of the command service.
        /// </value>
        public override string Name => "ImportPlaceholderElnerenTemplateCommandService";

        //  Public Methods

        /// <inheritdoc />
        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);
            // Parse failures are logged and swallowed. Identifiers parsed before the failure keep
            // their values, and later ones keep the default 0.
            try
            {
                ApplicationId = parameters.Length > 0
                    ? Convert.ToInt64(parameters[0])
                    : default;

                SubmissionId = parameters.Length > 1
                    ? Convert.ToInt64(parameters[1])
                    : default;

                SelectedNodeId = parameters.Length > 2
                    ? Convert.ToInt64(parameters[2])
                    : default;
            }            
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <inheritdoc />
        public override async Task<bool> HasPrivilege()
        {
            // Any exception in the checks below, including null references from dependencies that
            // were not injected, yields false instead of propagating.
            try
            {

                var trsApplication = GetTrsApplicationFunc.Value;
                var serviceHelper = GetServiceHelperFunc.Invoke();
                var application = await GetApplicationFunc.Value.GetApplication(ApplicationId, true);
                if (application == null)
                {
                    return await Task.FromResult(false);
                }

                // The submission is matched by ID among the application's submissions. The first
                // match wins.
                var submission = application.Submissions.Cast<ISubmission>()
                    .FirstOrDefault(x => x.ID == SubmissionId);
                if (submission == null)
                {
                    return await Task.FromResult(false);
                }

                var folderObject = application.GetFolderObject(submission, SelectedNodeId);

                if (folderObject == null)
                {
                    return await Task.FromResult(false);
                }

                // Only folders that accept ELNEREN content can pass.
                if (!folderObject.CanHaveElneren)
                {
                    return await Task.FromResult(false);
                }
                var module = folderObject.Module; //***Node Type
                // These modules are refused even when the folder reports CanHaveElneren.
                if (module == Modules.ApplicationType || module == Modules.ModificationsAdded || module == Modules.GlobalIndex)
                {
                    return await Task.FromResult(false);
                }

                // An other-lifecycle-event folder passes only directly under a Tabular or
                // ElnerenFolderLocation folder. When no parent is found, it still passes.
                if (module == Modules.OtherLifecycleEvent)
                {
                    var parenrtFolder = GetFrameworkCommon.Value.GetParentFolder(folderObject);
                    if (parenrtFolder != null && parenrtFolder.Module != Modules.Tabular && parenrtFolder.Module != Modules.ElnerenFolderLocation)
                    {
                        return await Task.FromResult(false);
                    }
                }

                // Deleted or abandoned folders cannot receive an import.
                if (folderObject.FolderNodeStatus == FolderStatus.Deleted || folderObject.FolderNodeStatus == FolderStatus.Abandon)
                {
                    return await Task.FromResult(false);
                }

                // The node is looked up by the resolved folder's ID, not by SelectedNodeId.
                var node = GetApplicationExplorer.Invoke()
                    .GetEctdNode(ApplicationId, SubmissionId, folderObject.ID);

                // A section edit lock held by another user denies the command, and so does a
                // folder lock.
                if (SubmissionStatusBusiness.IsSectionLockedEditByAnotherUser(node))
                {
                    return false;
                }

                if (GetApplicationExplorer.Invoke().IsFolderLocked(node))
                {
                    return await Task.FromResult(false);
                }

                if (SubmissionStatusBusiness.IsSectionLockedEditByAnotherUser(node))
                {
                    return false;
                }

                //***End Node ***

                if (node.CurrentSubmission != null)
                {
                    // This runs only when the node has a current submission. It tests the node's
                    // current submission rather than the selected one, and only if the region
                    // package supplies primary-submission logic.
                    var clientPackage = (GetTrsApplicationFunc.Value.FindRegionMefPackage(submission.Region, submission.Version) as VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage);
                    if (clientPackage.EctdPrimarySubmissionLogic is IPrimarySubmissionLogic primarySubmissionLogic &&
                        primarySubmissionLogic.IsPrimarySubmission(node.CurrentSubmission) == false)
                    {
                        return await Task.FromResult(false);
                    }
                }

                // Editable starts true. Modules other than Tabular and ElnerenFolderLocation, or a
                // submission without a Privileges object, are allowed once the checks above pass.
                var editable = true;
                if (submission is ISubmission)
                {
                    var submissionPrivileges = submission.Privileges as Privileges;
                    if (submissionPrivileges != null)
                    {
                        switch (module)
                        {
                            // Tabular needs CanAddElnerenFolder, and ElnerenFolderLocation needs
                            // CanAddElnerenSection.
                            case Modules.Tabular:
                                editable = submissionPrivileges.GetPrivilege(AccessPrivileges.CanAddElnerenFolder);
                                break;
                            case Modules.ElnerenFolderLocation:
                                editable = submissionPrivileges.GetPrivilege(AccessPrivileges.CanAddElnerenSection);
                                break;
                        }
                    }
                }

                return await Task.FromResult(editable);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return await Task.FromResult(false);
            }
        }

        /// <inheritdoc />
        public override void Dispose()
        {
            // After base disposal, the injected references are cleared so this instance no longer
            // holds them.
            base.Dispose();
            GetApplicationFunc = null;
            GetApplicationExplorer = null;
            GetFrameworkCommon = null;
            GetTrsApplicationFunc = null;
            License = null;
        }
    }
}
