/*
 * Abstract base for commands that run a lifecycle operation on one leaf of an eCTD tree.
 * HasPrivilege reads three string parameters (application id, submission id, leaf id), loads the
 * application and stores SelectedSubmission and SelectedNode. IsEnabled reads both of those, so
 * HasPrivilege must run first. Helper logic objects are built on first read from the injected
 * factories or from the region and ICH packages found for the selected submission's region and
 * version. They are then cached in fields and are not rebuilt if SelectedSubmission changes.
 * IsEnabled also sets _targetFolder as a side effect, and Run and DoLifecycle are defaults that
 * subclasses override.
 */
using GARVANEX.License.Interface;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.ICH.Base.Logic;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using VELTATIA.TRS.Common.Integration.Core.Model;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;
using ApplicationExplorerLogic = VELTATIA.TRS.eCTD.Region.Core.Base.Logic.ApplicationExplorerLogic;
using LogManager = log4net.LogManager;
using LifeCycleFolder = VELTATIA.TRS.Common.Core.Logic.LifeCycleFolder;
using ClientRegionDtd = VELTATIA.TRS.eCTD.Region.Core.Base.Logic.ClientRegionDtd;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    public abstract class LifeCycleCommand : BaseCommand
    {
        private readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private SubmissionStatus _submissionStatusBusiness;
        private FrameworkCommon _ichFrameworkCommonLogic;
        private ApplicationExplorerLogic _logicRegional;
        private IClientMefPackage _clientMefPackage;
        private EctdFrameworkCommon _frameworkCommon;
        private List<string> _errorMessages;

        /// <summary>
        /// Cached by LifecycleCommandLogic once the region package supplies it.
        /// </summary>
        private ILifeCycleCommandLogic _lifeCycleCommandLogic;
        /// <summary>
        /// Target folder container.
        /// </summary>
        protected IFolderObject _targetFolder;

        [Dependency]
        public Func<ITrsApplication> TrsApplication { get; set; }

        [Dependency]
        public Func<ApplicationExplorer> ApplicationExplorerBusiness { get; set; }

        [Dependency]
        public Func<Application> ApplicationFunc { get; set; }

        [Dependency]
        public Func<IServiceHelper> ServiceHelper { get; set; }

        [Dependency]
        public Func<PropertyService> PropertyService { get; set; }

        [Dependency("eCTDXPress")]
        public Func<ILicense> License { get; set; }

        /// <summary>
        /// Get EctdFrameworkCommon
        /// </summary>
        [Dependency]
        protected Func<EctdFrameworkCommon> GetFrameworkCommon { get; set; }

        /// <summary>
        /// ICH framework common logic.
        /// </summary>
        public FrameworkCommon ICHFrameworkCommonLogic
        {
            get
            {
                // The result is cached only when a ClientIchDtd is found. Otherwise the field
                // stays null and the lookup runs again on the next read.
                if (_ichFrameworkCommonLogic == null)
                {
                    var versionIch = SelectedSubmission?.IchVersion;
                    if (string.IsNullOrEmpty(versionIch))
                    {
                        // Without an ICH version on the submission, the first ICH DTD not flagged
                        // as outdated is used.
                        versionIch = TrsApplication.Invoke().IchDtdInfos.FirstOrDefault(t => !t.IsOutDateDtd)?.IchDTDVersion;
                    }
                    var ichMefPackage = TrsApplication.Invoke().FindIchMefPackage(versionIch) as VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
                    if (ichMefPackage?.EctdIchDtd is ClientIchDtd clientDtd)
                    {
                        _ichFrameworkCommonLogic = clientDtd.ICHFrameworkCommonLogic;
                    }
                }
                return _ichFrameworkCommonLogic;
            }
        }

        /// <summary>
        /// Get submission status business
        /// </summary>
        [Dependency]
        public Func<SubmissionStatus> GetSubmissionStatusBusiness { get; set; }

        #region Properties

        /// <summary>
        /// Submission status business
        /// </summary>
        protected SubmissionStatus SubmissionStatusBusiness
        {
            get
            {
                // Stays null when no factory was injected, so callers of this property receive
                // null.
                if (this._submissionStatusBusiness == null && this.GetSubmissionStatusBusiness != null)
                {
                    this._submissionStatusBusiness = this.GetSubmissionStatusBusiness.Invoke();
                }
                return this._submissionStatusBusiness;
            }
        }

        /// <summary>
        /// Parent folder
        /// </summary>
        public IFolderObject ParentFolder
        {
            get;
            set;
        }

        /// <summary>
        /// Selected node
        /// </summary>
        public EctdTreeNode SelectedNode { get; set; }

        /// <summary>
        /// Selected submission
        /// </summary>
        public ISubmission SelectedSubmission { get; set; }

        /// <summary>
        /// List LifeCycle to Inherit
        /// </summary>
        public List<InheritLifeCycleModel> InheritLifeCycleList { get; set; }

        /// <summary>
        /// Gets or sets EAEU Properties
        /// </summary>
        public EAEUPropertyLeaf EAEUProperties { get; set; }

        /// <summary>
        /// Gets or sets is valid metadata folder
        /// </summary>
        public bool IsValidMetadataFolder { get; set; }

        /// <summary>
        /// Gets or sets value new sort-order (version)
        /// </summary>
        public double NewSortOrder { get; set; }

        /// <summary>
        /// Framework common logic instance.
        /// </summary>
        public EctdFrameworkCommon FrameworkCommonLogic
        {
            get
            {
                if (this._frameworkCommon == null && this.GetFrameworkCommon != null)
                {
                    this._frameworkCommon = this.GetFrameworkCommon.Invoke();
                }

                return this._frameworkCommon;
            }
        }

        /// <summary>
        /// Lifecycle command logic
        /// </summary>
        public ILifeCycleCommandLogic LifecycleCommandLogic
        {
            get
            {
                // A null package or null logic is not cached, so the lookup is repeated on each
                // read until it yields a value.
                return _lifeCycleCommandLogic ?? (_lifeCycleCommandLogic = ClientMefPackage?.EctdLifeCycleCommandLogic);
            }
        }

        /// <summary>
        /// Error message.
        /// </summary>
        public List<string> ErrorMessages
        {
            get
            {
                // Created empty on first read so callers can Add without a null check. Setting
                // null makes the next read create a fresh list.
                return this._errorMessages ?? (this._errorMessages = new List<string>());
            }
            set
            {
                _errorMessages = value;
            }
        }

        protected ApplicationExplorerLogic LogicRegionalInstance
        {
            get
            {
                if (_logicRegional == null)
                {
                    // The lookup uses the selected submission's region and version. A package of
                    // another type, or a null region DTD, leaves the field null for a later retry.
                    var clientMefPackage = TrsApplication.Invoke().FindRegionMefPackage(SelectedSubmission?.Region, SelectedSubmission?.Version) as IClientMefPackage;
                    if (clientMefPackage != null)
                    {
                        var clientRegion = clientMefPackage.EctdRegionDtd as ClientRegionDtd;
                        _logicRegional = clientRegion?.RegionalApplicationExplorerLogic();
                    }
                }

                return _logicRegional;
            }
        }

        protected IClientMefPackage ClientMefPackage
        {
            // A direct cast, unlike the 'as' in LogicRegionalInstance, so a package of another
            // type throws InvalidCastException. A null lookup result is not cached.
            get => _clientMefPackage ?? (_clientMefPackage = (IClientMefPackage)TrsApplication().FindRegionMefPackage(SelectedSubmission?.Region, SelectedSubmission?.Version));
        }
        #endregion 

        /// <summary>
        /// Rejects unless there are at least three parameters, each parsing as a long. For example,
        /// {"12","34","56"} gives application 12, submission 34 and leaf 56.
        /// </summary>
        public override async Task<bool> HasPrivilege()
        {
            #region --check parameters--

            if (Parameters == null)
            {
                return await Task.FromResult(false);
            }

            if (Parameters.Length < 3)
            {
                return await Task.FromResult(false);
            }

            var applicationBusiness = ApplicationFunc();
            var explorerLogic = ApplicationExplorerBusiness();

            long applicationId;
            if (!long.TryParse(Parameters[0], out applicationId))
            {
                return await Task.FromResult(false);
            }

            long submissionId;
            if (!long.TryParse(Parameters[1], out submissionId))
            {
                return await Task.FromResult(false);
            }

            long leafId;
            if (!long.TryParse(Parameters[2], out leafId))
            {
                return await Task.FromResult(false);
            }

            #endregion

            #region --check privileges--

            //check privileges
            IEctdApplication application = await applicationBusiness.GetApplication(applicationId, true);
            if (application == null)
            {
                return await Task.FromResult(false);
            }

            SubmissionCollection submissions = application.Submissions as SubmissionCollection;

            // An application with fewer than two submissions has no earlier sequence to lifecycle
            // against. If the cast yields null, the lifted comparison is false and the null
            // submission check below rejects instead.
            if (submissions?.Count < 2)
            {
                return await Task.FromResult(false);
            }

            //retrieve selected submission
            ISubmission submission = submissions?.GetSubmission(submissionId);
            if (submission == null)
            {
                return await Task.FromResult(false);
            }

            // Stored before the node check, so these properties stay set even when the method then
            // returns false.
            SelectedSubmission = submission;
            SelectedNode = explorerLogic.GetEctdNode(applicationId, submissionId, leafId);

            // Only leaf nodes can be lifecycle targets.
            if (SelectedNode == null || !SelectedNode.IsLeaf)
            {
                return await Task.FromResult(false);
            }

            #endregion

            return await Task.FromResult(true);
        }

        /// <summary>
        /// Performs no work and reports success.
        /// </summary>
        public override async Task<bool> Run()
        {
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Only the injected factories are cleared. Already cached helper fields keep their values,
        /// and any lazy property that still has to call TrsApplication will fail.
        /// </summary>
        public override void Dispose()
        {
            TrsApplication = null;
            ApplicationExplorerBusiness = null;
            ApplicationFunc = null;
            ServiceHelper = null;
            PropertyService = null;
            License = null;
            GetFrameworkCommon = null;

            base.Dispose();
        }

        public override async Task<bool> IsVisible()
        {
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Depends on SelectedSubmission and SelectedNode set by HasPrivilege. Each check below can
        /// end the evaluation with false, and the final result is the per-module privilege.
        /// </summary>
        public virtual bool IsEnabled
        {
            get
            {
                // -- CHECK PARAMETERS -- #
                if (SelectedSubmission?.Application == null)
                {
                    return false;
                }

                if (SelectedSubmission.Application.Submissions.Count == 1)
                {
                    return false;
                }
                else
                {
                    // Cleared so that a folder chosen by an earlier evaluation cannot survive into
                    // this one.
                    _targetFolder = null;
                }
                // Cross-version handling applies only when the region logic asks for it and the
                // selected leaf's submission version differs from the selected submission's.
                if (LifecycleCommandLogic != null && LifecycleCommandLogic.IsCanCheckForLifeCycleInCrossVersion())
                {
                    var nodeLeafVersion = SelectedNode.LeafObject.Submission.Version;
                    var vrHelper = new VersionNumberHelper();
                    var compareVersion = vrHelper.Compare(nodeLeafVersion, SelectedSubmission.Version);
                    if (compareVersion != 0)
                    {
                        if (SelectedNode.ParentNode.FolderObject != null)
                        {
                            var parentFolderObj = SelectedNode.ParentNode.FolderObject;
                            // A parent folder that cannot hold leaves blocks the command outright.
                            if (parentFolderObj != null && !parentFolderObj.CanHaveLeaf)
                                return false;
                        }
                        if (SelectedNode.ParentNode.Tag is LifeCycleFolder parentFolder)
                        {
                            // When the parent lifecycle folder is missing from the selected
                            // submission, only a null folder that IsAllowDoLifeCycleLeaf accepts
                            // is enabled. That acceptance returns true at once and skips every
                            // later check. If the folder exists, evaluation falls through to the
                            // general checks.
                            if (parentFolder.GetCurrentFolder(SelectedSubmission) == null)
                            {
                                if (parentFolder.FolderType == FolderType.NullFolder && IsAllowDoLifeCycleLeaf(SelectedNode.ParentNode, SelectedSubmission as VELTATIA.TRS.Common.Core.Logic.Submission))
                                    return true;
                                return false;
                            }
                        }

                    }
                }

                // No region package for the selected submission blocks. Otherwise only an explicit
                // false blocks; a package without primary-submission logic does not restrict.
                if (ClientMefPackage == null || ClientMefPackage.EctdPrimarySubmissionLogic?.IsPrimarySubmission(SelectedSubmission) == false)
                {
                    return false;
                }

                //Get target node
                var targetNode = ApplicationExplorerBusiness().GetTargetEctdTreeNode(SelectedNode);
                if (targetNode == null || !targetNode.IsLeaf)
                {
                    return false;
                }

                LifeCycleFolder parentLifeCycleFolder = null;

                // The default target folder is the target leaf's parent. The M1-template branch
                // may replace it.
                _targetFolder = targetNode.ParentNode.FolderObject;

                //Retrieve lifecycle folder
                if (LifecycleCommandLogic != null)
                {
                    var templateName = (targetNode.ParentNode?.Tag as LifeCycleFolder)?.TemplateNodeID;
                    // For a template accepted by IsM1Template, the folder is looked up by template
                    // id inside the selected submission. If none is found, parentLifeCycleFolder
                    // stays null and the check below rejects.
                    if (LifecycleCommandLogic.IsM1Template(templateName))
                    {
                        //Get folder follow ICH-Document metadata
                        var ectdNode = ApplicationExplorerBusiness().GetFolderNodebyTemplate(templateName,
                            SelectedSubmission.Application.ID, SelectedSubmission.ID);

                        if (ectdNode != null)
                        {
                            parentLifeCycleFolder = ectdNode.Tag as LifeCycleFolder;
                            _targetFolder = ectdNode.FolderObject;
                        }
                    }
                    else
                    {
                        parentLifeCycleFolder = targetNode.ParentNode.Tag as LifeCycleFolder;

                        // Rejects when the lifecycle folder has no instance in the selected
                        // submission, unless the leaf sits in a null folder.
                        if (parentLifeCycleFolder != null
                            && parentLifeCycleFolder.GetCurrentFolder(SelectedSubmission) == null
                            && targetNode.LeafObject.ParentFolder.FolderType != FolderType.NullFolder)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    parentLifeCycleFolder = targetNode.ParentNode.Tag as LifeCycleFolder;

                    // Same rule as in the non-M1 branch, applied when no region lifecycle logic is
                    // available.
                    if (parentLifeCycleFolder != null
                        && parentLifeCycleFolder.GetCurrentFolder(SelectedSubmission) == null
                        && targetNode.LeafObject.ParentFolder.FolderType != FolderType.NullFolder)
                    {
                        return false;
                    }
                }

                if (parentLifeCycleFolder == null)
                {
                    return false;
                }

                var leaf = targetNode.LeafObject;
                if (leaf == null)
                {
                    return false;
                }

                // Ownership is compared by numeric submission id, the id of the submission that
                // owns the leaf's node group.
                var targetLeafSubmission = leaf.ParentFolder.NodeGroup.OwnerSubmission.ID;
                var currentSubmission = SelectedSubmission.ID;

                // check folder can be locked
                if (ApplicationExplorerBusiness().IsFolderLocked(targetNode))
                    return false;

                // check section can be locked
                if (SubmissionStatusBusiness.IsSectionLockedEditByAnotherUser(targetNode))
                    return false;

                // just allow for lower sequence
                var disableHigherSequenceLifeCycle = false;
                // Only the exact value "1" enables this. A missing key or any other value keeps
                // the default behaviour.
                if (ConfigurationManager.AppSettings["DisableHigherSequenceLifeCycle"] != null)
                {
                    disableHigherSequenceLifeCycle = ConfigurationManager.AppSettings.Get("DisableHigherSequenceLifeCycle") == "1";
                }

                // With target-leaf owner 7 and current submission 9, both modes allow the command.
                // With 9 and 9, both reject. With 10 and 9, only the "1" setting rejects, since it
                // allows targets from lower ids only.
                if (disableHigherSequenceLifeCycle)
                {
                    if (targetLeafSubmission >= currentSubmission)
                    {
                        return false;
                    }
                }
                else
                {
                    if (targetLeafSubmission == currentSubmission)
                    {
                        return false;
                    }
                }

                // The target PlaceHolder leaf has already been part of "Delete in Lifecycle Operation" in another sequence.
                if (parentLifeCycleFolder.HasDeleteInLifeCycle(leaf))
                {
                    return false;
                }

                // Deleted leaves, context leaves, and ELNEREN leaves in regions that do not require
                // ELNEREN are never lifecycle targets.
                if (leaf.Operation == Operation.Delete)
                {
                    return false;
                }
                if (leaf.LeafType == LeafType.Context)
                {
                    return false;
                }
                // ELNEREN leaves are allowed only where the selected submission's region
                // configuration requires ELNEREN.
                if (leaf.LeafType == LeafType.BinaryElneren && !this.FrameworkCommonLogic.IsELNERENRequired(this.SelectedSubmission.RegionConfiguration))
                {
                    return false;
                }

                // False when no ICH framework logic could be resolved.
                var allowLifecycleWithMultipleLeafs = ICHFrameworkCommonLogic != null && ICHFrameworkCommonLogic.IsLifecycleAllowedWithMultipleLeafs();
                // The target PlaceHolder leaf has already been part of "Replace/Delete in Lifecycle Operation" in the current sequence.
                if (parentLifeCycleFolder.HasLifeCycleReplaceOrDelete(SelectedSubmission, leaf, allowLifecycleWithMultipleLeafs))
                {
                    return false;
                }

                //Check If lifecycle is allow.
                if (LifecycleCommandLogic != null && !LifecycleCommandLogic.IsAllowLifeCycle(parentLifeCycleFolder, leaf.ParentFolder))
                {
                    return false;
                }
                //Check privileges
                AccessPrivileges selectedPrivilege = AccessPrivileges.LifecycleM1;

                switch (leaf.Module)
                {
                    case Modules.M1:
                        selectedPrivilege = AccessPrivileges.LifecycleM1;
                        break;

                    case Modules.M2:
                        selectedPrivilege = AccessPrivileges.LifecycleM2;
                        break;

                    case Modules.M3:
                        selectedPrivilege = AccessPrivileges.LifecycleM3;
                        break;

                    case Modules.M4:
                        selectedPrivilege = AccessPrivileges.LifecycleM4;
                        break;

                    case Modules.M5:
                        selectedPrivilege = AccessPrivileges.LifecycleM5;
                        break;
                }

                if (!SelectedSubmission.Privileges.GetPrivilege(selectedPrivilege))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Climbs the ancestors while a folder has no template id and is not an M1 folder. The
        /// first folder that has a template id or is M1 decides: it must exist in the submission
        /// and allow leaves. Reaching a node without a tag, or the top of the tree, allows the
        /// operation.
        /// </summary>
        private bool IsAllowDoLifeCycleLeaf(EctdTreeNode parentFolder, VELTATIA.TRS.Common.Core.Logic.Submission selectedSubmission)
        {
            if (parentFolder != null && parentFolder.Tag != null)
            {
                var folderLifeCycle = parentFolder.Tag as LifeCycleFolder;
                if (string.IsNullOrEmpty(folderLifeCycle.TemplateNodeID) &&
                    folderLifeCycle.FolderType != FolderType.M1)
                {
                    return IsAllowDoLifeCycleLeaf(parentFolder.ParentNode, selectedSubmission);
                }
                else
                {
                    if (folderLifeCycle.GetCurrentFolder(selectedSubmission) == null)
                        return false;
                    return folderLifeCycle.CanHaveLeaf;
                }
            }

            return true;
        }

        /// <summary>
        /// Do LifeCycle
        /// </summary>
        public virtual List<EctdTreeNode> DoLifecycle()
        {
            // Returns an empty list. Overrides supply the actual operation.
            return new List<EctdTreeNode>();
        }
    }
}
