using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface.Commands;
using log4net;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Unity;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Reactivates a selected leaf in the lifecycle. It is enabled only when no region rule,
    /// lifecycle state or later modification of the leaf stands against it.
    /// </summary>
    public class ReactivateCommand : LifeCycleCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool checkForDistributeLifeCycle = false;

        private LockSectionBusiness _lockSectionBusiness;

        [Dependency]
        public Func<LockSectionBusiness> GetLockSectionBusiness { get; set; }

        /// <summary>
        /// Resolved from the injected factory on first use and then cached. It stays null while no
        /// factory is injected.
        /// </summary>
        protected LockSectionBusiness LockSectionBusiness
        {
            get
            {
                if (this._lockSectionBusiness == null && this.GetLockSectionBusiness != null)
                {
                    this._lockSectionBusiness = this.GetLockSectionBusiness();
                }
                return this._lockSectionBusiness;
            }
        }

        public override string Name
        {
            get
            {
                return "ReactivateCommandService";
            }
        }

        public override void Initialize(string[] parameters)
        {
            base.Initialize(parameters);
            // The distribute-lifecycle flag is read from parameters[3], only when at least four
            // parameters are passed. Text that is not a boolean leaves it false.
            if (parameters.Length > 3)
            {
                bool tmp;
                this.checkForDistributeLifeCycle = bool.TryParse(parameters[3], out tmp) && Convert.ToBoolean(parameters[3]);
            }
        }

        /// <summary>
        /// The base privilege check runs first. An exception thrown while evaluating IsEnabled is
        /// logged and treated as no privilege.
        /// </summary>
        public override async Task<bool> HasPrivilege()
        {
            bool instHasPrivilege = await base.HasPrivilege();
            if (instHasPrivilege == false)
            {
                return false;
            }

            try
            {
                return IsEnabled;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to check enability of " + this.Name + " command.", ex);
                return false;
            }
        }

        public override bool IsEnabled
        {
            get
            {
                if (base.IsEnabled == false)
                {
                    return false;
                }

                var selectedNode = this.SelectedNode;
                var leaf = selectedNode.LeafObject;

                // Study, link and attachment leaves can never be reactivated.
                if (leaf.LeafType == LeafType.Study
                    || leaf.LeafType == LeafType.Link
                    || leaf.LeafType == LeafType.Attachment)
                {
                    return false;
                }

                // A region package without reactivate logic adds no restriction. Only an explicit
                // false from the region disables the command.
                var region = (IClientMefPackage)this.TrsApplication.Invoke().FindRegionMefPackage(this.SelectedSubmission.Region, this.SelectedSubmission.Version);
                var logic = region.EctdReactivateCommandLogic;
                if (logic != null && logic.IsEnabledReactivateForRegion(leaf, this.SelectedSubmission) == false)
                {
                    return false;
                }

                // An attachment pointer can be reactivated only while it still refers to a leaf.
                if (leaf.LeafType == LeafType.AttachmentPointer && leaf.ReferenceLeaf == null)
                {
                    return false;
                }

                // The selected node must sit directly under a lifecycle folder. Any other parent
                // disables the command.
                var lifeCycleFolder = selectedNode.ParentNode.Tag as LifeCycleFolder;
                if (lifeCycleFolder == null)
                {
                    return false;
                }

                // When a lifecycle may hold several leaves, an existing replace or delete of this
                // leaf blocks reactivation.
                if (ICHFrameworkCommonLogic.IsLifecycleAllowedWithMultipleLeafs()
                    && lifeCycleFolder.HasLifeCycleReplaceOrDelete(SelectedSubmission, leaf, false))
                {
                    return false;
                }
                // A leaf already lifecycled in the selected submission cannot be reactivated
                // again.
                if (lifeCycleFolder.GetLifeCycledLeaf(this.SelectedSubmission, selectedNode.LeafObject) != null)
                {
                    return false;
                }

                // Walks from the selected submission back through every previous one. Any leaf
                // whose ModifiedFileID equals this leaf's ID disables the command.
                if (checkForDistributeLifeCycle)
                {
                    var submission = this.SelectedSubmission;
                    while (submission != null)
                    {
                        foreach (ILeafObject item in submission.Leaves)
                        {
                            if (this.SelectedNode.LeafObject.LeafID.Equals(item.ModifiedFileID))
                            {
                                return false;
                            }
                        }
                        submission = submission.Previous;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// The base lifecycle step runs before the reactivation itself.
        /// </summary>
        public override System.Collections.Generic.List<EctdTreeNode> DoLifecycle()
        {
            base.DoLifecycle();
            return this.ApplicationExplorerBusiness.Invoke().LifecycleReactivate(this.SelectedSubmission, this.SelectedNode, this.InheritLifeCycleList, this.EAEUProperties, this.IsValidMetadataFolder, this.NewSortOrder);
        }
    }
}
