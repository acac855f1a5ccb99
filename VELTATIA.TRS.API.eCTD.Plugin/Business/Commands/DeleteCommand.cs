/*
 * Decides whether the delete lifecycle operation is allowed on the selected leaf. HasPrivilege
 * first requires the base LifeCycleCommand privilege and then reads IsEnabled, turning an
 * exception there into a logged false. IsEnabled accepts either the base enablement or the nearest
 * ancestor folder whose SupportedLifecycle is "delete". It then applies leaf-type, parent-folder,
 * existing-lifecycle and optional distributed-lifecycle checks, each of which can only refuse.
 * SelectedNode, SelectedSubmission and the other services used here are inherited from
 * LifeCycleCommand.
 */
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    // Note: CommandService
    public class DeleteCommand : LifeCycleCommand
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private LockSectionBusiness _lockSectionBusiness;

        /// <summary>
        /// Name
        /// </summary>
        public override string Name { get { return "DeleteCommandService"; } }

        /// <summary>
        /// GetLockSectionBusiness
        /// </summary>
        [Dependency]
        public Func<LockSectionBusiness> GetLockSectionBusiness { get; set; }


        /// <summary>
        /// Creates the lock service on first use and keeps it. In this class only the
        /// distributed-lifecycle check in IsEnabled uses it.
        /// </summary>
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
        /// <summary>
        /// HasPrivilege
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> HasPrivilege()
        {
            // Reading Result blocks until the base check completes. When that check is false,
            // IsEnabled is never read.
            var canExecute = base.HasPrivilege().Result;
            if (!canExecute)
            {
                return await Task.FromResult(false);
            }
            try
            {
                // Exceptions from IsEnabled are caught and logged here, for example when no tree
                // node is found for the selection.
                canExecute = IsEnabled;
            }
            catch (Exception e)
            {
                Log.Error($"Failed to check enability of {Name} command.", e);
                canExecute = false;
            }

            return await Task.FromResult(canExecute);
        }

        public override bool IsEnabled
        {
            get
            {
                // When the base enablement is false, delete is still allowed if an enclosing
                // folder declares delete as its lifecycle.
                var isEnabled = base.IsEnabled;
                if (!isEnabled)
                {
                    var canDelete = false;
                    // Starts at the selected node's parent and walks upward to the first ancestor
                    // that carries a folder object. Example: for node → P1 (no folder) → P2
                    // (folder F), the first read is null, the loop then reads P2's folder, and F
                    // is used.
                    var folderObject = SelectedNode?.ParentNode?.FolderObject;

                    if (folderObject == null)
                    {
                        var parentNode = SelectedNode?.ParentNode;
                        while (folderObject == null && parentNode != null)
                        {
                            folderObject = parentNode.ParentNode?.FolderObject;
                            parentNode = parentNode.ParentNode;
                        }
                    }

                    if (folderObject != null)
                    {
                        // Only a Core.Logic.FolderObject whose SupportedLifecycle is exactly the
                        // lowercase string "delete" counts; any other type or value leaves
                        // canDelete false.
                        if ((folderObject is 
                            VELTATIA.TRS.Common.Core.Logic.FolderObject eCTDFolderObject) && !string.IsNullOrEmpty(eCTDFolderObject.SupportedLifecycle)
                            && eCTDFolderObject.SupportedLifecycle == "delete")
                        {
                            canDelete = true;
                        }
                    }

                    if (!canDelete)
                    {
                        return false;
                    }
                }

                //More Delete check
                var ectdNode = ApplicationExplorerBusiness().GetTargetEctdTreeNode(SelectedNode);
                // The target tree node and its leaf drive the checks below, which can only refuse.
                // They apply whichever way the step above let delete through.
                var leaf = ectdNode.LeafObject;

                // A help-file leaf can be deleted only in regions that require an ELNEREN.
                if (leaf.LeafType == LeafType.Leaf_HelpFile && !FrameworkCommonLogic.IsELNERENRequired(SelectedSubmission.RegionConfiguration))
                {
                    return false;
                }

                // Table of contents and placeholder ELNEREN leaves are never deleted.
                if ((leaf.LeafType == LeafType.Leaf_TableOfContent || leaf.LeafType == LeafType.Placeholder_ELNEREN))
                {
                    return false;
                }

                // The parent tag must be a LifeCycleFolder; any other parent refuses delete.
                var folderObjParent = ectdNode.ParentNode.Tag as VELTATIA.TRS.Common.Core.Logic.LifeCycleFolder;
                if (folderObjParent == null)
                {
                    return false;
                }

                // When the framework allows lifecycles with multiple leaves, a replace or delete
                // already recorded in the parent for this leaf also refuses.
                if (ICHFrameworkCommonLogic.IsLifecycleAllowedWithMultipleLeafs() && folderObjParent.HasLifeCycleReplaceOrDelete(SelectedSubmission, leaf, false))
                {
                    return false;
                }
                // Leaves that have already have a lifecycle applied (i.e., delete/replace) for the current submission sequence cannot have delete applied.
                if (folderObjParent.GetLifeCycledLeaf(SelectedSubmission, ectdNode.LeafObject) != null)
                {
                    return false;
                }

                // The distributed-lifecycle check is a per-user property whose key is
                // "CheckForDistributeLifeCycle." followed by the login name, and it defaults to
                // false. When it is on, the selected submission and every earlier one reached
                // through Previous are scanned.
                if (((VELTATIA.TRS.Common.Core.Logic.DefaultProperties)PropertyService()).GetProperty("CheckForDistributeLifeCycle." + ServiceHelper().LoginService.User.Name, false))
                {
                    var submission = SelectedSubmission;
                    while (submission != null)
                    {
                        foreach (VELTATIA.TRS.Common.Core.Interface.ILeafObject tmpleaf in submission.Leaves)
                        {
                            // Refuses when any leaf in those submissions records the selected leaf
                            // as its modified file, or when any leaf's parent folder is locked by
                            // another user. The scan stops at the first hit.
                            if (SelectedNode.LeafObject.LeafID.Equals(tmpleaf.ModifiedFileID))
                            {
                                return false;
                            }
                            if (LockSectionBusiness.IsSectionLockedByAnotherUser(new List<long>()
                            {
                                tmpleaf.ParentFolder.ID
                            }))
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
    }
}
