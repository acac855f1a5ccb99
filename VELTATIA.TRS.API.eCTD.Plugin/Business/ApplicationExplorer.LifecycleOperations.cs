/*
 * Part of ApplicationExplorer that applies eCTD lifecycle operations to nodes of the cached
 * submission tree and finds nodes in that tree. LifecycleDelete builds a deleted-state leaf from
 * the target leaf, writes audit entries and returns the tree nodes the caller should refresh.
 * LifecycleReactivate runs that delete and then CopyLeaf with top insertion, setting _reactivate
 * for the length of both calls. LifeCyclePlaceholder adds a set-reference leaf that points at an
 * existing leaf. The lookup helpers search GetRootCache recursively by node ID or template node
 * ID. Several public methods log and swallow exceptions, returning null or the partial result.
 */
using Microsoft.AspNetCore.Http;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using Unity;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using System.Text;
using System.Collections.Specialized;
using System.ComponentModel;
using VELTATIA.TRS.Common.Win.Interface;
using log4net;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Configuration;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Constants;
using System.Runtime.CompilerServices;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using VELTATIA.TRS.Common.Integration.Core.Model;
using IClientMefPackage = VELTATIA.TRS.Common.Region.Core.Package.Interface.IClientMefPackage;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public partial class ApplicationExplorer : IDisposable
    {
        /// <summary>
        /// This method get the ectdnode from cache (if not exists then get from db).
        /// After getting node,ectdtree is loaded recursively for 3 levels (for lazy fecthing)...
        /// </summary>
        /// <param name="folderNodeId"></param>
        /// <returns></returns>
        public async Task<FolderNode> RefreshFolderFromDB(EctdTreeNode folderNode, bool showCustomFolder, CancellationToken token, bool isFilterDetach = false, bool isRefreshFromDB = true)
        {
            try
            {
                // A null folderNode gives an empty FolderNode, not null. Null comes back only when
                // the refresh throws, after the error is logged, so callers must handle both
                // results.
                var FolderViewModel = new FolderNode();
                if (folderNode is not null)
                {
                    // Forwards to the five-argument RefreshFolder overload, whose order is
                    // isFilterDetach, isRefreshFromDB, then showCustomFolder, unlike the order of
                    // this method's own parameters.
                    FolderViewModel = await RefreshFolder(folderNode, isFilterDetach, isRefreshFromDB, showCustomFolder, token).ConfigureAwait(false);
                }
                return FolderViewModel;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Takes isFilterDetach from the member of that name rather than from a parameter.
        /// Otherwise it follows RefreshFolderFromDB: an empty FolderNode for a null node, and null
        /// after a logged exception.
        /// </summary>
        public async Task<FolderNode> RefreshFolder(EctdTreeNode folderNode, bool showCustomFolder, CancellationToken token)
        {
            try
            {
                var FolderViewModel = new FolderNode();
                if (folderNode is not null)
                {
                    // This refresh never reloads from the database, unlike RefreshFolderFromDB;
                    // the tree node's Refresh builds the custom-folder hierarchy when showCustomFolder is set.
                    FolderViewModel = await RefreshFolder(folderNode, isFilterDetach, false, showCustomFolder, token).ConfigureAwait(false);
                }
                return FolderViewModel;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Records a lifecycle delete by creating a new leaf with Operation.LifeCycle_Delete from
        /// the target leaf, writing audit entries and returning the nodes to refresh. Any exception
        /// is logged and the list built so far is returned, which may be empty.
        /// </summary>
        public List<EctdTreeNode> LifecycleDelete(
            ISubmission selectedSubmission,
            EctdTreeNode targetNode,
            List<InheritLifeCycleModel> inheritLifeCycleList,
            EAEUPropertyLeaf? eAEUProperties = null,
            bool isValidMetadataFolder = false,
            double newSortOrder = 0)
        {
            var lifecyclenodes = new List<EctdTreeNode>();
            try
            {
                IFolderObject targetfolderObject = null;
                EctdTreeNode targetparentNode = null;
                bool hasAttachments = false;
                bool isLeaf = targetNode.IsLeaf;
                IFolderObject parentFolder = null;

                // The validation also resolves the target's folder object, its parent tree node
                // and the parent folder through out parameters; later steps rely on
                // targetfolderObject and targetparentNode. A failed check returns the empty list
                // before anything is created.
                if (!FrameworkCommonLogic.ValidateBeforeUploadFile(selectedSubmission, targetNode, isLeaf,
                    out targetfolderObject, out targetparentNode, out hasAttachments, out parentFolder, isValidMetadataFolder))
                {
                    return lifecyclenodes;
                }

                //--------ID of leaf------//
                var hasDerivedLeaf = false;
                // prefix stays empty and hasDerivedLeaf stays false, so SetLeafProperties always
                // gets an empty prefix and no derived-leaf flag from this method.
                var leafTitle = string.Empty;
                var prefix = new StringBuilder();
                ILeafObject? deletedLeaf = null;
                ILeafObject modifiedLeaf = targetNode.LeafObject;
                var submissionLogic = LogicRegionalInstance(selectedSubmission);
                string delTitle = submissionLogic.LeafObjectLogic.DefaultDeletedLeafTitle;
                // The deleted leaf is a fresh object of the same concrete leaf type as the target;
                // the target leaf is only read from here on.
                deletedLeaf = (modifiedLeaf).CreateLeafObject();
                var title = string.Empty;
                title = FrameworkCommonLogic.GetDeletedTitle(modifiedLeaf.Title, selectedSubmission.RegionConfiguration);
                // The region-specific deleted title is preferred. When GetDeletedTitle returns an
                // empty string, the logic's DefaultDeletedLeafTitle is used instead.
                delTitle = title == string.Empty ? delTitle : title;
                // SetLeafProperties replaces deletedLeaf with its result, so the null check below
                // covers a null return from it.
                deletedLeaf = FrameworkCommonLogic.SetLeafProperties(selectedSubmission, delTitle, deletedLeaf, targetfolderObject, false,
                    Operation.LifeCycle_Delete, newSortOrder, prefix.ToString(), targetNode, hasDerivedLeaf);
                //******Save EAEU leafproperties if there are any in Deleted leaf*****//
                if (eAEUProperties != null && deletedLeaf is not null)
                {
                    // The modified leaf is passed as well, which lets the helper work from the
                    // original leaf's EAEU data when it saves the new one.
                    FrameworkCommonLogic.SaveEAEULeafPproperties(deletedLeaf, eAEUProperties, modifiedLeaf);
                }
                    //--Save Stfmetadata--//
                    if (targetNode.LeafObject.LeafType == LeafType.Tabular)
                {
                    // Only tabular leaves have an Elneren study record. Its StudyID is written
                    // into the extra audit entry, logged under the deleted leaf's ID.
                    var elnerenID = LogicElnerenInstance(selectedSubmission).GetElneren(targetNode.LeafObject).StudyID;
                    using (var l1 = LogTimerFactory.DMSTimer(Log, $"{nameof(AuditTrailService)}.AuditAsync - AuditTrail.Leaf.ElnerenDeleted.1 (UploadFiles) - studyID: {elnerenID}"))
                    {
                        AuditTrailService.AuditAsync(new TrsHistory(((IIdObject)deletedLeaf).ID, (int)LeafType.Tabular, "AuditTrail.Leaf.ElnerenDeleted.1", new[] { elnerenID }));
                    }
                }
                //--------Inherit lifecycle--------//
                if (isLeaf && inheritLifeCycleList is not null)
                {
                    // The out parameter replaces lifecyclenodes with the nodes InheritLifeCycle
                    // returns. The parent node added below is appended to that list, not to the
                    // original empty one.
                    InheritLifeCycle(deletedLeaf, inheritLifeCycleList, selectedSubmission, out lifecyclenodes);
                }
                //-----Lifecycle Audittrail entries-----//

                using (var l1 = LogTimerFactory.DMSTimer(Log, $"{nameof(AuditTrailService)}.AuditAsync - AuditTrail.Leaf.Created.3 (UploadFiles) - newLeaf.Name: {((INamedObject)deletedLeaf).Name}"))
                    AuditTrailService.AuditAsync(new TrsHistory(((IIdObject)deletedLeaf).ID, (int)LeafType.Tabular, "AuditTrail.Leaf.Created.3",
                        new[] { ((INamedObject)deletedLeaf).Name, deletedLeaf.LeafID, "Delete" }));
                // Both audit calls start without being awaited, and each is wrapped in a DMS timer
                // that logs its duration under the deleted leaf's name.
                using (var l1 = LogTimerFactory.DMSTimer(Log, $"{nameof(AuditTrailService)}.AuditAsync - AuditTrail.LifeCycle.Delete.3 (UploadFiles) - newLeaf.Name: {((INamedObject)deletedLeaf).Name}"))
                    AuditTrailService.AuditAsync(new TrsHistory(((IIdObject)deletedLeaf).ID, (int)LeafType.Tabular, "AuditTrail.LifeCycle.Delete.3",
                        new[] { ((INamedObject)deletedLeaf).Name, deletedLeaf.LeafID, "Delete" }));
                //---Move Towards the custom folder--//
                if (((targetNode.IsLeaf) && targetfolderObject.FolderType == FolderType.UserDefined))
                {
                    // A leaf in a user-defined (custom) folder has its refresh target moved up to
                    // the node GetParentNode resolves from the custom folder, so the standard
                    // folder is refreshed.
                    targetparentNode = FrameworkCommonLogic.GetParentNode(targetNode.ParentNode!);
                }

                // For these two EU modules the parent folder's own parent is refreshed instead.
                // For example, a leaf under a Product_EU folder returns that folder's parent node.
                if (targetparentNode.FolderObject.Module == Modules.LifeCycleUltra_EU || targetparentNode.FolderObject.Module == Modules.Product_EU)
                {
                    lifecyclenodes.Add(targetparentNode.ParentNode);
                }
                else
                {
                    lifecyclenodes.Add(targetparentNode);
                }
            }
            catch (Exception exp)
            {
                Log.Error(exp);
            }
            return lifecyclenodes;
        }

        public List<EctdTreeNode> LifecycleReactivate(ISubmission selectedSubmission, EctdTreeNode targetNode, List<InheritLifeCycleModel> inheritLifeCycleList, EAEUPropertyLeaf? eAEUProperties, bool isValidMetadataFolder = false, double newSortOrder = 0)
        {
            // _reactivate is set only while the delete and the copy run. Both calls catch their
            // own exceptions, so the flag is cleared after them.
            _reactivate = true;
            var lifecyclenodes = LifecycleDelete(selectedSubmission, targetNode, inheritLifeCycleList,eAEUProperties, isValidMetadataFolder, newSortOrder);
            // The copy uses isReactive true (top insertion) and showOptions false, so it writes
            // the Reactivate audit entry. Its returned node is ignored; only the delete's refresh
            // nodes are returned.
            CopyLeaf(targetNode, selectedSubmission, false, eAEUProperties, true);
            _reactivate = false;
            return lifecyclenodes;
        }

        public List<EctdTreeNode> LifecycleAppend(ISubmission selectedSubmission, EctdTreeNode targetNode, string filePath)
        {
            return new List<EctdTreeNode>();
        }

        public List<EctdTreeNode> LifecycleReplace(ISubmission selectedSubmission, EctdTreeNode targetNode, string filePath)
        {
            return new List<EctdTreeNode>();
        }

        /// <summary>
        /// Creates a set-reference placeholder leaf in parentFolder that points at the selected
        /// leaf's ID path and carries its lifecycle origin, saves it, and returns the source node's
        /// parent for refresh. Unlike LifecycleDelete it does not catch exceptions.
        /// </summary>
        public List<EctdTreeNode> LifeCyclePlaceholder(ISubmission selectedSubmission, EctdTreeNode targetNode, IFolderObject parentFolder, Operation operation)
        {
            var lifecyclenodes = new List<EctdTreeNode>();
            ILeafObject srcLeaf = targetNode.LeafObject;
            ILeafObject trgLeaf = null;
            // The leaf factory depends on the source module: lifecycle-ultra leaves come from the
            // submission's regional package, all others from the ICH package for the submission's
            // ICH version.
            if (srcLeaf.Module == Modules.LifeCycleUltra)
            {
                var regionalPackage = TrsApplication.Value.FindRegionMefPackage(selectedSubmission.Region,
                    selectedSubmission.RegionVersion) as IClientMefPackage;
                trgLeaf = regionalPackage?.LeafObject.CreateLeafObject();
            }
            else
            {
                var ichPackage = TrsApplication.Value.FindIchMefPackage(selectedSubmission.IchVersion) as VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
                trgLeaf = ichPackage?.LeafObject.CreateLeafObject();
            }
            // Name and Description both take the source leaf's title, not its name.
            trgLeaf.LeafType = LeafType.SetReference;
            trgLeaf.Name = trgLeaf.Description = srcLeaf.Title;
           
            trgLeaf.ParentFolder = parentFolder.GetCurrentFolder(selectedSubmission);
            trgLeaf.Operation = operation;
            trgLeaf.ModifiedFile = srcLeaf.LeafIdPath;
            trgLeaf.LifeCycleOrigin = srcLeaf.LifeCycleOrigin;
            // The placeholder goes after the folder's existing leaves. For example, a folder with
            // 4 leaves gives sort order 5.
            trgLeaf.SortOrder = parentFolder.Leaves.Count + 1;
            // The href is the parent folder's leaf path joined with the source file name.
            // PrepareHref fills xlinkHref, which is then copied into HRef.
            trgLeaf.PrepareHref(VELTATIA.TRS.Common.Win.IO.Path.Combine(parentFolder.LeafPath, VELTATIA.TRS.Common.Win.IO.Path.GetFileName(srcLeaf.HRef)),false);
            trgLeaf.HRef = trgLeaf.xlinkHref;
            //Handling xlinkhref with product href
            var href = FrameworkCommonLogic.ResetHrefForProducts(trgLeaf);
            // A product-specific href from ResetHrefForProducts wins. An empty result keeps the
            // xlink href.
            trgLeaf.HRef = href == string.Empty ? trgLeaf.HRef : href;

            // The leaf is saved before it is inserted into the folder, so it has a database ID for
            // the audit entry below.
            trgLeaf.InsertDb();
            // targetNode is looked up again in the cached tree by the source leaf ID, and its
            // parent is what gets refreshed.
            targetNode = GetEctdNode(selectedSubmission.Application.ID, selectedSubmission.ID, srcLeaf.ID);
            parentFolder.InsertLeaf(trgLeaf);
            lifecyclenodes.Add(targetNode.ParentNode);

            // The audit records the placeholder's name, leaf ID and the file name part of its
            // final href.
            AuditTrailService.AuditAsync(new TrsHistory(trgLeaf.ID, (int)LeafType.Tabular, "AuditTrail.PlaceholderLifeCycle.Append.3",
                new[] { trgLeaf.Name, trgLeaf.LeafID, VELTATIA.TRS.Common.Win.IO.Path.GetFileName(trgLeaf.HRef) }));

            return lifecyclenodes;
        }

        public List<EctdTreeNode> LifeCyclePlaceholderReplace(ISubmission selectedSubmission, EctdTreeNode targetNode)
        {
            return new List<EctdTreeNode>();
        }

        /// <summary>
        /// Looks for a model by Id: it checks the whole current level first, then descends into
        /// each FolderNode child in order, and returns the first match or null.
        /// </summary>
        public ModelBase GetModelBaseNode(IList<ModelBase> children, long id)
        {
            if (children == null || children.Count == 0)
            {
                return null;
            }

            // An item's own Id is checked before any nested match, so at each level a direct child
            // wins over a deeper node with the same Id.
            var element = children.FirstOrDefault(element => element.Id == id);
            if (element is not null)
                return element;

            foreach (var item in children)
            {
                // Non-folder items give null children, which the null check above turns into an
                // immediate null.
                var node = item as FolderNode;
                element = GetModelBaseNode(node?.Children, id);
                if (element is not null)
                    return element;
            }

            return null;
        }

        /// <summary>
        /// Resolves the cached root for the application and submission and searches its nodes. A
        /// missing root gives a null list, which the private search turns into null.
        /// </summary>
        public EctdTreeNode GetEctdNode(long applicationId, long selectedSubmissionId, long leafId, bool isTOCMode = false)
        {
            EctdTreeNode? utility = GetRootCache(applicationId, selectedSubmissionId);
            return GetEctdNode(utility?.Nodes, leafId, isTOCMode);
        }

        public EctdTreeNode GetTargetEctdTreeNode(EctdTreeNode studyNode)
        {
            return studyNode;
        }



        /// <summary>
        /// Gets the folder node by template node ID.
        /// </summary>
        /// <param name="tempNode">The current node in the tree.</param>
        /// <param name="templateNodeID">The template node ID.</param>
        /// <returns>
        /// The folder node
        /// </returns>
        public EctdTreeNode GetFolderNodebyTemplate(EctdTreeNode tempNode, string templateNodeID)
        {
            // Pre-order search: the node itself is tested before its children, and nodes without a
            // folder object are not matched but their children are still searched.
            if (tempNode.FolderObject is not null && tempNode.FolderObject.TemplateNodeID == templateNodeID)
            {
                return tempNode;
            }

            if (tempNode.Nodes.Count > 0)
            {
                foreach (EctdTreeNode node in tempNode.Nodes)
                {
                    var result = GetFolderNodebyTemplate(node, templateNodeID);

                    if (result is not null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the folder node by template node ID from the cached tree.
        /// </summary>
        /// <param name="templateNodeId">The template node ID.</param>
        /// <param name="applicationId">The application ID.</param>
        /// <param name="selectedSubmissionId">The submission ID.</param>
        /// <returns></returns>
        public EctdTreeNode GetFolderNodebyTemplate(string templateNodeId, long applicationId, long selectedSubmissionId)
        {
            // A null or empty ID returns null at once, as does a missing cached root for the
            // application and submission.
            if (String.IsNullOrEmpty(templateNodeId))
            {
                return null;
            }
            EctdTreeNode resultNode = null;

            EctdTreeNode rootNode = GetRootCache(applicationId, selectedSubmissionId);

            if (rootNode == null)
            {
                return null;
            }

            // The root node itself is never compared; the search starts with its children and
            // stops at the first child subtree that yields a match.
            foreach (EctdTreeNode node in rootNode.Nodes)
            {
                resultNode = GetFolderNodebyTemplate(node, templateNodeId);

                if (resultNode is not null)
                {
                    break;
                }
            }
            return resultNode;
        }

        /// <summary>
        /// Determines whether [is folder locked] [the specified node].
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>
        ///   <c>true</c> if [is folder locked] [the specified node]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsFolderLocked(EctdTreeNode node)
        {
            // A leaf is judged by its parent folder's status. A node with no folder object counts
            // as unlocked.
            if (node == null) return false;
            if (node.IsLeaf)
            {
                node = node.ParentNode;
            }

            if (node.FolderObject == null)
            {
                return false;
            }

            // Any status other than Unlocked counts as locked.
            return node.FolderObject.FolderNodeStatus != FolderStatus.Unlocked;
        }


        /// <summary>
        /// Copies the leaf.
        /// </summary>
        /// <param name="selectedNode">The selected node.</param>
        /// <param name="selectedSubmission"></param>
        /// <param name="showOptions">if set to <c>false</c> [not show].</param>
        /// <param name="eAEUProperties"></param>
        /// <param name="isReactive"></param>
        /// <returns>
        /// the i leaf object node
        /// </returns>
        public EctdTreeNode CopyLeaf(EctdTreeNode selectedNode, ISubmission selectedSubmission, bool showOptions = false, EAEUPropertyLeaf? eAEUProperties = null, bool isReactive = false)
        {
            try
            {
                // Copies the selected leaf into its folder as a new leaf, saves it, writes audit
                // entries and returns the selected node's parent. It returns null when no folder
                // object can be resolved, when the regional logic reports a status change for the
                // folder, or on a logged exception.
                var utility = selectedNode;
                var selectedNodeObject = selectedNode.LeafObject;
                bool isUtilityLeaf = selectedNode.IsLeaf;
                string itemAuditHref = null;
                // For a leaf, the folder is its parent node; for a folder node, the node itself.
                var node = isUtilityLeaf ? utility.ParentNode : utility;
                IFolderObject? folderObject = null;
                EctdTreeNode? dbfolderNode = null;

                // Without a folder object, the node's Tag is read as a lifecycle folder, and its
                // template node ID is used to find the real folder node in the cached tree.
                if (node.FolderObject is null)
                {
                    string templateNodeId = ((node.Tag as ILifeCycleFolder)!).TemplateNodeID;
                    //Work around to avoid exception in case LifecycleFolderNode = null
                    dbfolderNode = GetFolderNodebyTemplate(templateNodeId, selectedSubmission.Application.ID, selectedSubmission.ID);
                    if(dbfolderNode is not null)
                    {
                        folderObject = dbfolderNode.Tag as IFolderObject;
                    }
                }
                else
                {
                    // With a folder object present, the node's own Tag supplies the IFolderObject.
                    dbfolderNode = node;
                    folderObject = node.Tag as IFolderObject;
                }
                //----Work around to avoid exception in case LifecycleFolderNode = null
                if (folderObject is null)
                    return null;

                // The folder-status check runs before anything is created, so a folder whose
                // status changed gets no new leaf.
                var regionalLogic = LogicRegionalInstance(selectedSubmission);
                if (regionalLogic.IsFolderStatusChanged(folderObject, selectedSubmission))
                {
                    return null;
                }
                var isRedloync = false;
                var insertCriteria = InsertCriteria.Alphabetically;
                // Reactivation puts the copy at the top. An ordinary copy is placed alphabetically
                // by name.
                if(isReactive)
                {
                    insertCriteria = InsertCriteria.Top;
                }
                var operation = Operation.None;
                double newSort;
                double newSortOrder;
                // Sort values come from the selected node with a step count of 1. The first out
                // value is the base sort order and the second is the increment added to it for top
                // insertion.
                GetSortOrderValues(selectedSubmission, selectedNode, isRedloync, 1, out newSortOrder, out newSort);
                var existSortOrder = newSortOrder;
                //--------ID of leaf------//
                ILeafObject newLeaf = selectedNodeObject.CreateLeafObject();
                // The EAEU path copies the source's href and DMS rendition directly. Other regions
                // build a relative-reference leaf with an href of its own.
                if (selectedSubmission.Region == "EAEU")
                {
                    newLeaf.Name = newLeaf.Description = selectedNodeObject.Name;
                    newLeaf.LifeCycleOrigin = 0;
                    var validParentFolder = FrameworkCommonLogic.GetValidCurrentFolder(selectedSubmission, selectedNodeObject);
                    newLeaf.ParentFolder = folderObject.GetCurrentFolder(selectedSubmission);
                    newLeaf.Operation = operation;//if its a Lifecycle update or delete then set it to Copy
                    // For top insertion the sort order is the base plus the increment, for example
                    // 3 + 0.5 gives 3.5. Otherwise an alphabetical position is computed from the
                    // new leaf's name.
                    newLeaf.SortOrder = insertCriteria != InsertCriteria.Alphabetically
                        ? (existSortOrder = existSortOrder + newSort)
                        : GetSortOrderValueByAlphabetical(selectedNode, newLeaf.Name, selectedSubmission);
                    newLeaf.HRef = selectedNodeObject.HRef;
                    newLeaf.DmsRendition = selectedNodeObject.DmsRendition;
                }
                else
                {
                    // Outside EAEU the copy is a relative reference that points at a source leaf
                    // instead of carrying its own content.
                    newLeaf.LeafType = LeafType.RelativeReference;
                    newLeaf.Name = newLeaf.Description = selectedNodeObject.Name;

                    if (operation == Operation.None)
                    {
                        newLeaf.LifeCycleOrigin = 0;
                    }
                    else
                    {
                        if (selectedNodeObject.LeafType == LeafType.RelativeReference)
                        {
                            newLeaf.LifeCycleOrigin = selectedNodeObject.LifeCycleOrigin;
                            newLeaf.ModifiedFile = selectedNodeObject.LeafIdPath;
                        }
                        else
                        {
                            newLeaf.LifeCycleOrigin = selectedNode.LeafObject.LifeCycleOrigin;
                            newLeaf.ModifiedFile = selectedNode.LeafObject.LeafIdPath;
                        }

                    }

                    var validParentFolder = FrameworkCommonLogic.GetValidCurrentFolder(selectedSubmission, selectedNodeObject);
                    // A source that is itself a relative reference places the copy in the valid
                    // current folder computed from the source. Any other source uses the resolved
                    // folder object's current folder.
                    if (selectedNodeObject.LeafType == LeafType.RelativeReference)
                    {
                        newLeaf.ParentFolder = validParentFolder;
                    }
                    else
                    {
                        newLeaf.ParentFolder = folderObject.GetCurrentFolder(selectedSubmission);
                    }
                    newLeaf.Operation = operation; //if its a Lifecycle update or delete then set it to Copy
                    newLeaf.SortOrder = insertCriteria != InsertCriteria.Alphabetically
                        ? (existSortOrder = existSortOrder + newSort)
                        : GetSortOrderValueByAlphabetical(selectedNode, newLeaf.Name, selectedSubmission);
                    _ = string.Empty;

                    if (selectedNodeObject.LeafType == LeafType.RelativeReference)
                    {
                        // References are not chained: copying a relative reference points the new
                        // leaf at the leaf the source references, not at the source.
                        newLeaf.ReferenceLeafNodeKey = selectedNodeObject.ReferenceLeaf.ID;
                        _ = selectedNodeObject.ReferenceLeaf.DmsRendition.Version.Document.Dms;
                    }
                    else
                    {
                        newLeaf.ReferenceLeafNodeKey = selectedNodeObject.ID;
                        _ = selectedNodeObject.DmsRendition.Version.Document.Dms;
                    }
                    var regionType = RegionType.Regional;
                    regionType = GetLeafRegionType(newLeaf);
                    // The href is produced by the leaf logic for the new leaf's region type. If no
                    // logic instance exists, HRef becomes null.
                    newLeaf.HRef = LeafObjectInstance(selectedSubmission, regionType)?.GetNewHrefForReferenceLeafs(selectedNodeObject, newLeaf);
                }
                itemAuditHref = string.Empty;
                // Only the file name part of the href goes into the audit entries.
                itemAuditHref = VELTATIA.TRS.Common.Win.IO.Path.GetFileName(newLeaf.HRef);
                newLeaf.Checksum = selectedNodeObject.Checksum;
                // The leaf is saved before the EAEU properties and language code are applied, so
                // those steps act on a leaf that already has its database identity.
                newLeaf.InsertDb();

                //******Save EAEU leafproperties if there are any in copied leaf******//
                if (eAEUProperties != null && newLeaf is not null)
                {
                    FrameworkCommonLogic.SaveEAEULeafPproperties(newLeaf, eAEUProperties);
                }

                // The source's language code is carried over only when the regional logic returns
                // one.
                string languageCode = regionalLogic.GetLanguageCode(selectedNodeObject);
                if (languageCode != null)
                {
                    newLeaf = regionalLogic.SetLanguageCode(newLeaf, languageCode);
                }

                // Without options the copy is audited as a reactivation. With options it gets
                // Copied and Created entries.
                if (!showOptions)
                {
                    using (var l1 = LogTimerFactory.DMSTimer(Log, $"{nameof(AuditTrailService)}.AuditAsync - AuditTrail.LifeCycle.Reactivate.3 (CopyLeaf - Not show) - newLeaf.Name: {((INamedObject)newLeaf).Name}"))
                        AuditTrailService.AuditAsync(new TrsHistory(((IIdObject)newLeaf).ID, (int)LeafType.Tabular, "AuditTrail.LifeCycle.Reactivate.3",
                            new[] { newLeaf.Name, newLeaf.LeafID, itemAuditHref }));
                }
                else
                {
                    //if parenttitle contains metadata code
                    if (selectedNodeObject.ParentFolder.Title.IndexOf("$") >= 0)
                    {
                        // A parent title containing "$" holds a metadata code. The audit then uses
                        // a formatted folder path instead of the raw title.
                        var parentTitle = new StringBuilder();
                        string formatted = regionalLogic.FormatMetadata(selectedNodeObject.ParentFolder);
                        parentTitle.Insert(0, "/" + formatted);

                        parentTitle = regionalLogic.GetParentFolderTitle(selectedNodeObject.ParentFolder, parentTitle);
                        // The path is built with a leading "/", which Substring removes. For
                        // example, "/m1/eu" becomes "m1/eu".
                        string parentFolderTitle = parentTitle.ToString().Substring(1, parentTitle.Length - 1);

                        using (var l1 = LogTimerFactory.DMSTimer(Log, $"{nameof(AuditTrailService)}.AuditAsync - AuditTrail.Leaf.Copied.5 (CopyLeaf - Has parent) - newLeaf.Name: {((INamedObject)newLeaf).Name}"))
                            AuditTrailService.AuditAsync(new TrsHistory(((IIdObject)newLeaf).ID, (int)LeafType.Tabular, "AuditTrail.Leaf.Copied.5",
                                new[] { selectedNodeObject.LeafID, parentFolderTitle, newLeaf.Name, newLeaf.LeafID, itemAuditHref }));
                        using (var l1 = LogTimerFactory.DMSTimer(Log, $"{nameof(AuditTrailService)}.AuditAsync - AuditTrail.Leaf.Created.3 (CopyLeaf - Has parent) - newLeaf.Name: {((INamedObject)newLeaf).Name}"))
                            AuditTrailService.AuditAsync(new TrsHistory(((IIdObject)newLeaf).ID, (int)LeafType.Tabular, "AuditTrail.Leaf.Created.3",
                                new[] { newLeaf.Name, newLeaf.LeafID, itemAuditHref }));

                    }
                    else
                    {
                        using (var l1 = LogTimerFactory.DMSTimer(Log, $"{nameof(AuditTrailService)}.AuditAsync - AuditTrail.Leaf.Copied.5 (CopyLeaf - show) - newLeaf.Name: {((INamedObject)newLeaf).Name}"))
                            AuditTrailService.AuditAsync(new TrsHistory(((IIdObject)newLeaf).ID, (int)LeafType.Tabular, "AuditTrail.Leaf.Copied.5",
                                new[] { selectedNodeObject.LeafID, selectedNodeObject.ParentFolder.Title, newLeaf.Name, newLeaf.LeafID, itemAuditHref }));
                        using (var l1 = LogTimerFactory.DMSTimer(Log, $"{nameof(AuditTrailService)}.AuditAsync - AuditTrail.Leaf.Created.3 (CopyLeaf - show) - newLeaf.Name: {((INamedObject)newLeaf).Name}"))
                            AuditTrailService.AuditAsync(new TrsHistory(((IIdObject)newLeaf).ID, (int)LeafType.Tabular, "AuditTrail.Leaf.Created.3",
                                new[] { newLeaf.Name, newLeaf.LeafID, itemAuditHref }));
                    }
                }

                (selectedNode.ParentNode!.Tag as ILifeCycleFolder).InsertLeaf(newLeaf);

                // The new leaf has just been added to the lifecycle folder in the selected node's
                // parent Tag, and that parent node is returned for the caller to refresh.
                return selectedNode.ParentNode;
            }
            catch (Exception exp)
            {
                Log.Error(exp);
                return null;
            }
        }

        /// <summary>
        /// Same pre-order template search as GetFolderNodebyTemplate, but it returns the node's Tag
        /// as a lifecycle folder.
        /// </summary>
        public ILifeCycleFolder GetLCFolderbyTemplate(EctdTreeNode tempNode, string templateNodeID)
        {
            if (tempNode.FolderObject is not null
            && tempNode.FolderObject.TemplateNodeID == templateNodeID)
            {
                // A matching node whose Tag is not an ILifeCycleFolder returns null, so the search
                // goes on through the remaining siblings.
                return (tempNode.Tag as ILifeCycleFolder);
            }

            if (tempNode.Nodes.Count > 0)
            {
                foreach (EctdTreeNode node in tempNode.Nodes)
                {
                    var result = GetLCFolderbyTemplate(node, templateNodeID);
                    if (result is not null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A null or empty template ID returns null. As with the cached-tree overload, root itself
        /// is not compared, only its descendants.
        /// </summary>
        public virtual ILifeCycleFolder GetLCFolderbyTemplate(string templateNodeID, EctdTreeNode root)
        {
            if (templateNodeID is null || templateNodeID.Length == 0)
            {
                return null;
            }

            ILifeCycleFolder resultNode = null;
            foreach (EctdTreeNode node in root.Nodes)
            {
                resultNode = GetLCFolderbyTemplate(node, templateNodeID);

                if (resultNode is not null)
                {
                    break;
                }
            }

            return resultNode;
        }

        public StringCollection GetExistingSourceDocuments(DmsContent sourceContent, string selectedBindVersion, ISubmission selectedSubmission)
        {
            // The regional logic is chosen from the submission, and the call is delegated to it
            // unchanged.
            return LogicRegionalInstance(selectedSubmission).GetExistingSourceDocuments(sourceContent, selectedBindVersion, selectedSubmission);
        }

        public bool IsXlinkHrefExists(IFolderObject folder, string href, ISubmission selectedSubmission)
        {
            // The submission only selects the regional logic; the check itself receives just the
            // folder and href.
            return LogicRegionalInstance(selectedSubmission).IsXlinkHrefExists(folder, href);
        }

        #region Private methods
        /// <summary>
        /// Searches a node list level by level: a match among the direct children wins, then each
        /// child's subtree is searched in order.
        /// </summary>
        private EctdTreeNode GetEctdNode(IList<EctdTreeNode> children, long id, bool isTOCMode = false)
        {
            // Outside TOC mode, study tree nodes are excluded even when their ID matches. In TOC
            // mode any node type with that ID is accepted.
            var element = children is not null ? children.FirstOrDefault(element => element.ID == id && (!isTOCMode && element is not EctdStudyTreeNode || isTOCMode)) : null;
            if (element is not null)
                return element;

            // A null list yields null without any recursion.
            if (children is not null)
                foreach (var itemplaceholder in children)
                {
                    element = GetEctdNode(itemplaceholder.Nodes, id, isTOCMode);
                    if (element is not null)
                        return element;
                }
            return null;
        }
        #endregion
    }
}
