/*
 * Builds the outline tree for eCTD v4 dossiers, groups each document's lifecycle chain, and
 * resolves documents referenced from other dossiers. The tree-building overrides resolve a
 * region-specific node builder for each submission and feed every submission's nodes into one
 * shared list, together with workflow statuses looked up by dossier key. For grouped submissions,
 * the primary submission's dossier key is used for that lookup. The shared list is then sorted,
 * de-duplicated, regrouped into lifecycle chains by BuildLicycleNodes and filtered by privilege.
 * FindReferenceLeaf pages through another dossier's submissions to find referenced leaves, stores
 * each match through the dossier service, writes an audit entry and patches the cached dossier
 * views.
 */
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Viewer.Plugin.Models.NodeAttribute;
using VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree;
using VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus;
using VELTATIA.TRS.Viewer.AuditTrail.Entity;
using VELTATIA.TRS.Viewer.AuditTrail.Service.Contract;
using VELTATIA.TRS.Viewer.Common.DataAccess;
using VELTATIA.TRS.Viewer.DmsUtility;
using VELTATIA.TRS.Viewer.Ectd.Core.Logic;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionWorkflow;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Ectd4.Logic;
using VELTATIA.TRS.Viewer.Ectd4.Region.Entity;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.EctdDossier.Service.Contract;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.Utilities;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Outline
{
   public class Ectd4OutlineBusness : EctdOutlineBusness
    {
        #region Private Declaration
        private static ILog Log = LogManager.GetLogger(typeof(Ectd4OutlineBusness));
        /// <summary>
        /// Resolved once in the constructor and used only by FindReferenceLeaf; the tree-building
        /// methods call GetDossierManager() instead.
        /// </summary>
        private DossierManager _dossierManager;
        #endregion Private Declaration

        #region Constructors
        public Ectd4OutlineBusness() : base()
        {
            _dossierManager = DIContainerAccess.Instance.Resolve<DossierManager>();
        }
        #endregion Constructors

        #region Overrided Methods

        public override ApiResult GetUrlRepository(EctdApplication eCTDApp, NodeAttributeModel currentNode)
        {
            // Adds no eCTD4-specific handling and returns the base result unchanged.
            return base.GetUrlRepository(eCTDApp, currentNode);
        }

        public override List<LeafNode> InitailApplicationTree(EctdApplication eCTDApp, string viewtype, string currentSequence, LeafNode selectedNode, List<LeafNode> sequenceTree, OutlineModel result, string langcode = "", bool isTOC = false)
        {
            var expandNodes = new List<LeafNode>();
            // For example, viewtype "Single" with currentSequence "0003" builds only submission
            // "0003"; any other viewtype builds every key of eCTDApp.Submissions, in the order the
            // dictionary yields them.
            var submissionOrders = viewtype == "Single" ? new List<string> { currentSequence } : eCTDApp.Submissions.Keys.ToList();
            var dossierManager = GetDossierManager();
            // Statuses are held per dossier key. A key missing from the cached dictionary is
            // loaded from the database and added to that same dictionary, so later submissions of
            // the same dossier reuse it.
            var listWorkflowStatus = dossierManager.GetListWorklowStatusFromDBFromCache(eCTDApp);
            if (!listWorkflowStatus.ContainsKey(eCTDApp.DossierKey))
            {
                listWorkflowStatus[eCTDApp.DossierKey] = dossierManager.GetListWorklowStatusFromDB(eCTDApp, eCTDApp.DossierKey);
            }

            foreach (var submissionOrder in submissionOrders)
            {
                var submission = eCTDApp.Submissions[submissionOrder];
                // Submissions without region information or without a DTD version are not built
                // into the tree at all.
                if (string.IsNullOrEmpty(submission.RegionInformation?.DTDVersion))
                    continue;
                var submissionDetail = eCTDApp.Submissions[submissionOrder];
                var dossierKey = eCTDApp.DossierKey;
                // A group submission reads its workflow statuses from its primary submission's
                // dossier, which is loaded on demand the first time that key is seen.
                if (submission is IGroupSubmission)
                {
                    var publishProcesser = submissionDetail as IGroupSubmission;
                    if (publishProcesser != null && publishProcesser.PrimarySubmission != null)
                    {
                        dossierKey = publishProcesser.PrimarySubmission.DossierKey;
                        if (!listWorkflowStatus.ContainsKey(dossierKey))
                        {
                            listWorkflowStatus[dossierKey] = dossierManager.GetListWorklowStatusFromDB(eCTDApp, dossierKey);
                        }
                    }
                }
                // The builder is resolved by name, the upper-cased region plus "Ecd4NodeBuilder";
                // for example, region "eu" resolves "EUEcd4NodeBuilder". A null RegionName throws
                // here.
                var builder = DIContainerAccess.Instance.Resolve<IEctdNodeBuilder>(submission.RegionName.ToUpper() + "Ecd4NodeBuilder");

                // Every builder appends into the same expandNodes list, so the nodes of all the
                // submissions end up mixed together before the sort below.
                builder.BuildNodeForSubmission(submissionDetail, viewtype, false,
                    expandNodes, selectedNode, listWorkflowStatus[dossierKey]);
            }
            if (expandNodes.Count > 0)
            {
                // Orders the combined nodes of all submissions by module number.
                expandNodes = expandNodes.OrderBy(e => e.ModuleNumber).ToList();
            }
            // Privilege filtering runs last, on the already sorted list.
            FilterPriviledgeLeafs(eCTDApp, expandNodes);
            return expandNodes;
        }

        public override ExpandNodeResultModel ProcessTreeViewNodeExpand(EctdApplication eCTDApp, List<string> sequenceNumbers,
            string viewtype, LeafNode currentNode, bool isTOCView, ref int nextPage, string langcode = "",
            string workflowSequenceNumber = null, WorkflowStatusEnum workflowStatus = WorkflowStatusEnum.Available,
            TransitionRule transitionRule = null, bool isOrderDescending = false, WorkflowItem[] treeNodes = null)
        {
            var result = new ExpandNodeResultModel();
            var expandNodes = new List<LeafNode>();
            // In the "Single" view only the first requested sequence number is expanded; in other
            // views every number in the list is expanded.
            var submissionOrders = viewtype == "Single" ? new List<string> { sequenceNumbers.FirstOrDefault() } : sequenceNumbers;
            var lifecycleNodes = new List<LeafNode>();
            // Descending order compares sequence numbers as integers, so every entry must parse
            // with int.Parse. For example, "0001","0010","0002" become "0010","0002","0001".
            submissionOrders = isOrderDescending ? submissionOrders.OrderByDescending(e => int.Parse(e)).ToList() : submissionOrders;

            var dossierManager = GetDossierManager();
            var listWorkflowStatus = dossierManager.GetListWorklowStatusFromDBFromCache(eCTDApp);

            if (!listWorkflowStatus.ContainsKey(eCTDApp.DossierKey))
            {
                listWorkflowStatus[eCTDApp.DossierKey] = dossierManager.GetListWorklowStatusFromDB(eCTDApp, eCTDApp.DossierKey);
            }
            foreach (var submissionOrder in submissionOrders)
            {
                var submission = eCTDApp.Submissions[submissionOrder];
                if (string.IsNullOrEmpty(submission.RegionInformation?.DTDVersion))
                    continue;
                var submissionDetail = eCTDApp.Submissions[submissionOrder];
                var dossierKey = eCTDApp.DossierKey;

                if (submission is IGroupSubmission)
                {
                    var publishProcesser = submissionDetail as IGroupSubmission;
                    if (publishProcesser != null && publishProcesser.PrimarySubmission != null)
                    {
                        dossierKey = publishProcesser.PrimarySubmission.DossierKey;
                        if (!listWorkflowStatus.ContainsKey(dossierKey))
                        {
                            listWorkflowStatus[dossierKey] = dossierManager.GetListWorklowStatusFromDB(eCTDApp, dossierKey);
                        }
                    }
                }
                // Unlike InitailApplicationTree, the builder here gets CurrentUser as a
                // constructor argument and is used through Ectd4NodeBuilderBase, whose overload
                // returns lifecycle nodes in a separate list.
                var builder = DIContainerAccess.Instance.Resolve<IEctdNodeBuilder>(submission.RegionName.ToUpper() + "Ecd4NodeBuilder", new List<object>() { CurrentUser }) as Ectd4NodeBuilderBase;

                builder.BuildNodeForSubmission(submissionDetail, viewtype, isTOCView, expandNodes, lifecycleNodes, currentNode, listWorkflowStatus[dossierKey]);
            }
            // Lifecycle nodes are appended after the regular nodes, so the leaf sort and the
            // duplicate check below see both kinds together.
            expandNodes.AddRange(lifecycleNodes);
            // Leaf sorting is skipped in descending mode so that the descending submission order
            // set above is kept.
            if (!isOrderDescending)
            {
                SortLeafNode(expandNodes);
            }
            CheckDuplicateLeafs(expandNodes);
            // Lifecycle chains span submissions, so they are built only when more than one
            // submission can be shown.
            if (viewtype != "Single")
            {
                expandNodes = BuildLicycleNodes(eCTDApp, expandNodes, currentNode, viewtype, isOrderDescending);
            }
            // The order matters: comment filtering and folder sorting work on the regrouped
            // lifecycle list, and privilege filtering runs on the final list.
            FilterLeavesHaveComment(expandNodes, eCTDApp);
            SortFolderNodes(expandNodes, isTOCView);
            FilterPriviledgeLeafs(eCTDApp, expandNodes);
            result.LeafNodes = expandNodes;
            return result;
        }

        protected override void SortFolderNodes(List<LeafNode> leafs, bool isTocMode)
        {
            // Picks folder-like nodes (neither Leaf nor LifecycleLeaf) that have a SortOrder other
            // than "ich_metadata", ordered descending as strings. ToList takes a snapshot, so
            // leafs can be changed inside the loop.
            var subfolder = leafs.Where(l => l.NodeType != NodeType.Leaf.ToString() && l.NodeType != NodeType.LifecycleLeaf.ToString() && !string.IsNullOrEmpty(l.SortOrder) && !l.SortOrder.Equals("ich_metadata")).ToList().OrderByDescending(n => n.SortOrder);
            foreach (var sub in subfolder)
            {
                // Moving each folder to index 0 in descending order leaves the folders ascending
                // at the front. For example, sort orders m2, m1, m3 are inserted as m3, m2, m1,
                // which gives m1, m2, m3 followed by every other node in its original order.
                leafs.Remove(sub);
                leafs.Insert(0, sub);
                if (sub.Children != null && sub.Children.Count > 0)
                {
                    // Recurses so that folders at every depth are ordered the same way.
                    SortFolderNodes(sub.Children, isTocMode);
                }
            }
        }

        private void SortLeafNode(List<LeafNode> expandNodes)
        {
            // A SortOrder that is not numeric sorts as 0. For example, "20", "abc", "5" become
            // "abc", "5", "20"; equal keys keep their relative order.
            var leaves = expandNodes.Where(l => l.NodeType == NodeType.Leaf.ToString())
                .OrderBy(n => long.TryParse(n.SortOrder, out long code) ? code : 0).ToList();
            // The sorted leaves are moved to the end of the list, after all folder and
            // lifecycle-leaf nodes.
            expandNodes.RemoveAll(n => leaves.Contains(n));
            expandNodes.AddRange(leaves);
            // This query is lazy and runs after the move, so it includes lifecycle-leaf nodes,
            // whose children are sorted as well.
            var folders = expandNodes.Where(l => l.NodeType != NodeType.Leaf.ToString());
            foreach (var folder in folders)
            {
                if (folder.Children != null && folder.Children.Count > 0)
                {
                    SortLeafNode(folder.Children);
                }
            }
        }

        private void UpdateLeafOperation(List<LeafNode> leafs)
        {
            // Referenced leaves still marked "new" are relabelled "reuse"; all other leaves are
            // left unchanged.
            var reuseLeafs = leafs.Where(n => n.IsReference && n.LifeCycleStatus == "new").ToList();
            foreach (var leaf in reuseLeafs)
            {
                leaf.LifeCycleStatus = "reuse";
            }
        }

        private bool CheckDuplicateLeafNew(Dictionary<string, List<LeafNode>> leafs, LeafNode leaf)
        {
            // The dictionary is keyed by the Id of each chain's first leaf, and this key test
            // compares that Id with the leaf's LeafId.
            if (leafs.ContainsKey(leaf.LeafId))
            {
                return true;
            }
            var keys = leafs.Keys;
            foreach (var key in keys)
            {
                // A leaf also counts as a duplicate when some existing chain holds a leaf with the
                // same ReferenceDocumentId in the same submission; two null ReferenceDocumentIds
                // compare equal here.
                if(leafs[key].Any(l => l.ReferenceDocumentId == leaf.ReferenceDocumentId && l.Submission == leaf.Submission))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the next generation of a lifecycle: the later, error-free, non-"new" leaves that
        /// point back at any of the given earlier leaves. Results from several earlier leaves are
        /// concatenated, so one leaf can appear more than once.
        /// </summary>
        private List<LeafNode> GetNextLeafOfLifeCycle(List<LeafNode> newLifeCycleLeafs, List<LeafNode> priodLeafs)
        {
            var nextLeaf = new List<LeafNode>();
            foreach (var priodLeaf in priodLeafs)
            {
                if (priodLeaf != null)
                {
                    // A candidate matches when its submission number is strictly greater and it
                    // does one of three things: its ModifiedLeafId equals the earlier leaf's
                    // ReferenceDocumentId, its comma-separated ModifiedLeafId contains the earlier
                    // LeafId, or it is a "reuse" whose href contains the earlier href with an
                    // equal, non-empty IntegrityCheck. For example, ModifiedLeafId "a,b" in "0003"
                    // matches LeafId "a" in "0001".
                    nextLeaf.AddRange(newLifeCycleLeafs
                        .Where(l => int.Parse(l.Submission) > int.Parse(priodLeaf.Submission) && l.ErrorCode == DocumentErrorCode.None && l.LifeCycleStatus != "new"
                             && (l.ModifiedLeafId == priodLeaf.ReferenceDocumentId || (!string.IsNullOrEmpty(l.ModifiedLeafId) && l.ModifiedLeafId.Split(',').Contains(priodLeaf.LeafId)) || (l.LifeCycleStatus == "reuse" && l.XlinkHref.Contains(priodLeaf.XlinkHref) && !string.IsNullOrEmpty(l.IntegrityCheck) && l.IntegrityCheck == priodLeaf.IntegrityCheck))).OrderBy(x => x.Submission).ToList());
                }
            }
            return nextLeaf.ToList();
        }

        /// <summary>
        /// Builds the licycle nodes.
        /// </summary>
        /// <param name="dossier">The dossier.</param>
        /// <param name="leafs">The leafs.</param>
        /// <param name="viewMode">The view mode.</param>
        /// <returns>List of leafs</returns>
        public List<LeafNode> BuildLicycleNodes(EctdApplication dossier, List<LeafNode> leafs, LeafNode currentNode, string viewMode, bool isOrderDescending = false)
        {
            // Maps the Id of each chain's first leaf to the leaves of that chain.
            var lifeCycleLeafs = new Dictionary<string, List<LeafNode>>();
            // Lifecycle candidates are leaves with a non-"new" operation, plus "new" leaves that a
            // leaf in another submission points at through ModifiedLeafId or shares an
            // IntegrityCheck with. Two null IntegrityCheck values also count as shared here.
            var lifecycleLeafsOrdered = leafs.Where(l => l.IsLeaf &&
            (
                (l.LifeCycleStatus != "new"
                    || (leafs.Any(r => r.Submission != l.Submission
                        && (r.ModifiedLeafId == l.ReferenceDocumentId
                        || (!string.IsNullOrEmpty(r.ModifiedLeafId) && r.ModifiedLeafId.Split(',').Contains(l.LeafId))
                        || r.IntegrityCheck == l.IntegrityCheck)))
                )
            )).ToList();
            // In descending mode the input arrives newest first, so the candidates are put back in
            // ascending submission order before the chains are walked.
            lifecycleLeafsOrdered = isOrderDescending ? lifecycleLeafsOrdered.OrderBy(e => int.Parse(e.Submission)).ToList() : lifecycleLeafsOrdered;
            // Chain starts are "new" leaves and leaves whose ModifiedLeafId names no candidate's
            // LeafId. The integrity test finds the leaf itself whenever its IntegrityCheck is
            // non-empty, so it adds only leaves with an empty IntegrityCheck. Starts are ordered
            // by submission, with "new" first inside a submission.
            var firstLeaveedLeafs = lifecycleLeafsOrdered.Where(l => l.LifeCycleStatus == "new" ||
            lifecycleLeafsOrdered.FirstOrDefault(priodLeaf => priodLeaf.LeafId == l.ModifiedLeafId) == null || lifecycleLeafsOrdered.FirstOrDefault(priodLeaf => !string.IsNullOrEmpty(l.IntegrityCheck) && priodLeaf.IntegrityCheck == l.IntegrityCheck) == null
                ).OrderBy(o => o.Submission).ThenBy(n => n.LifeCycleStatus != "new" ? 1 : 0).ToList();
            foreach (var leaf in firstLeaveedLeafs)
            {
                // Starts already covered by an existing chain, by the CheckDuplicateLeafNew rule,
                // do not open a chain of their own.
                if (!CheckDuplicateLeafNew(lifeCycleLeafs, leaf))
                {
                    var leafList = new List<LeafNode>();
                    var priodLeafs = new List<LeafNode>() { leaf };
                    var nextLeafs = GetNextLeafOfLifeCycle(lifecycleLeafsOrdered, priodLeafs);
                    leaf.LifecycleOrigin = leaf.Id;
                    leafList.Add(leaf);
                    var lifecycleBase = leaf;
                    lifeCycleLeafs[leaf.Id] = leafList;
                    // A start leaf that is not "new" points at an earlier document. It is marked
                    // undefined when nothing follows it.
                    if (leaf.LifeCycleStatus != "new" && leaf.ErrorCode == DocumentErrorCode.None)
                    {
                        if (nextLeafs.Count == 0)
                        {
                            leaf.ErrorCode = DocumentErrorCode.UndefinedDocument;
                            leaf.ToolTip = Resources["Invalid.LifeCycle.Document"];
                        }
                        else if (leaf.LifeCycleStatus == "replace" && firstLeaveedLeafs.Where(x => x.ModifiedLeafId == leaf.ModifiedLeafId && x.LifeCycleStatus == "replace" && x.LeafId != leaf.LeafId && x.ErrorCode != DocumentErrorCode.None).ToList()?.Count == 0)
                        {
                            // A "replace" start that has successors is also marked undefined,
                            // unless another start leaf replacing the same target with a different
                            // LeafId already carries an error.
                            leaf.ErrorCode = DocumentErrorCode.UndefinedDocument;
                            leaf.ToolTip = Resources["Invalid.LifeCycle.Document"];
                        }
                    }
                    // Walks the chain one generation at a time. Each generation must come from a
                    // strictly later submission number, so the loop ends after at most as many
                    // rounds as there are distinct submissions.
                    while (nextLeafs.Any())
                    {
                        priodLeafs = nextLeafs;
                        foreach (var nextLeaf in nextLeafs)
                        {
                            if (nextLeaf.LifeCycleStatus == "reuse")
                            {
                                // For a reuse successor, the stored leaf content is found by
                                // LeafId and ParentId and changed from a reference into a reuse
                                // operation.
                                var leafObj = dossier.Submissions[nextLeaf.Submission].AllNodeContent.GetLeafContent(nextLeaf.LeafId, nextLeaf.ParentId) as Ectd4Leaf;
                                if (leafObj != null)
                                {
                                    leafObj.IsReferenceLeaf = false;
                                    leafObj.EctdAttributes["operation"] = "reuse";
                                }
                                if (nextLeaf.LifeCycleStatus == "reuse")
                                {
                                    nextLeaf.IsReference = false;
                                }
                                // A reused leaf without its own reference submission takes the
                                // SubmissionKey of the chain's first leaf, in both the stored
                                // content and the tree node.
                                if (leafObj != null && leafObj.ReferenceSubmissionKey == 0)
                                {
                                    leafObj.ReferenceSubmissionKey = lifecycleBase.SubmissionKey;
                                    nextLeaf.SubmissionKey = lifecycleBase.SubmissionKey;
                                }
                            }
                            // Matched by Id, because several earlier leaves can yield the same
                            // successor.
                            if (leafList.FirstOrDefault(l => l.Id == nextLeaf.Id) == null)
                            {
                                leafList.Add(nextLeaf);
                            }
                            if (nextLeaf.LifeCycleStatus == "replace")
                            {
                                // A replace that names several comma-separated LeafIds is a merge.
                                // Start leaves named in the list that are not yet in this chain
                                // are pulled into it; for example, "a,b" in a chain started by "a"
                                // adds the start leaf "b".
                                if (!string.IsNullOrEmpty(nextLeaf.ModifiedLeafId) && nextLeaf.ModifiedLeafId.Split(',').Length > 1)
                                {
                                    nextLeaf.LifeCycleType = LifeCycleType.DELETEANDREPLACE;
                                    var listCombinedLeafs = firstLeaveedLeafs.Where(l =>
                                    nextLeaf.ModifiedLeafId.Split(",").FirstOrDefault(w => w == l.LeafId) != null && leafList.FirstOrDefault(e => e.Id == l.Id) == null).ToList();
                                    if (listCombinedLeafs?.Count > 0)
                                    {
                                        leafList.AddRange(listCombinedLeafs);
                                    }
                                }
                                else if (nextLeafs.Count() > 1)
                                {
                                    // A single-target replace becomes a DELETE when its generation
                                    // holds more than one leaf.
                                    nextLeaf.LifeCycleType = LifeCycleType.DELETE;
                                }
                            }
                            else if (nextLeaf.LifeCycleStatus == "reuse")
                            {
                                // A reuse that directly follows a delete in this chain is shown as
                                // reactivated.
                                SetReactiveIcon(nextLeaf, leafList);
                            }
                            if (!string.IsNullOrEmpty(nextLeaf.PriorityNumberUpdateBy))
                            {
                                // The chain's first leaf takes the PriorityNumberUpdateBy of its
                                // successors; when several set it, the last one processed wins.
                                leaf.Index = nextLeaf.PriorityNumberUpdateBy;
                            }
                        }
                        nextLeafs = GetNextLeafOfLifeCycle(lifecycleLeafsOrdered, nextLeafs.ToList());
                    }
                    // Orders the finished chain by submission, compared as strings.
                    lifeCycleLeafs[leaf.Id] = lifeCycleLeafs[leaf.Id].OrderBy(x => x.Submission).ToList();
                }
            }
            // Called with the default isOrderDescending of false, so chain positions are taken
            // from leafs itself.
            SortLifecycleLeafs(lifeCycleLeafs, ref leafs);
            FilterPriviledgeForLifeCycleLeafs(dossier, leafs, lifeCycleLeafs, currentNode, viewMode);
            foreach (var leaf in leafs)
            {
                if (leaf.Children.Any())
                {
                    // Each child list gets its own chain building, with the parent node passed as
                    // currentNode for the privilege check.
                    leaf.Children = BuildLicycleNodes(dossier, leaf.Children, leaf, viewMode, isOrderDescending);
                }
            }
            return leafs;
        }

        private void SetReactiveIcon(LeafNode reuseDoc, List<LeafNode> leafList)
        {
            try
            {
                if (reuseDoc == null) return;
                // Nothing is marked when the reuse is first in the chain or not in it; only the
                // item directly before it is checked for "delete".
                var index = leafList.IndexOf(reuseDoc);
                if (index > 0)
                {
                    if (leafList[index - 1].LifeCycleStatus == "delete")
                    {
                        reuseDoc.LifeCycleType = LifeCycleType.REACTIVE;
                    }
                }               
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so one bad node does not stop chain building.
                Log.Error("Can't set Reactive for Reuse document: " + ex);
            }
        }
        /// <summary>
        /// Processes the current view.
        /// </summary>
        /// <param name="leafs">The leafs.</param>
        /// <param name="lifeCycleLeafs">The life cycle leafs.</param>
        protected override void ProcessCurrentView(List<LeafNode> leafs, List<LeafNode> lifeCycleLeafs)
        {
            // Collects the leaves that a later replace or delete supersedes. They are removed from
            // both lists only after the loop, so the index-based lookups below see the unchanged
            // list.
            var removeList = new List<LeafNode>();
            for (int i = 0; i < lifeCycleLeafs.Count; i++)
            {
                var leaf = lifeCycleLeafs[i];
                switch (leaf.LifeCycleStatus)
                {
                    case "replace":
                        if (leaf.LifeCycleType == LifeCycleType.DELETEANDREPLACE)
                        {
                            // A merge replace removes every leaf whose LeafId is in its
                            // comma-separated ModifiedLeafId, whatever its submission.
                            var ListLeafBeReplaced = lifeCycleLeafs.Where(l => 
                            l.IsLeaf && !string.IsNullOrEmpty(leaf.ModifiedLeafId) && leaf.ModifiedLeafId.Split(",").FirstOrDefault(w => w == l.LeafId) != null).ToList();
                            removeList.AddRange(ListLeafBeReplaced);
                        }
                        else if (leaf.LifeCycleType == LifeCycleType.DELETE)
                        {
                            // A DELETE-type replace removes earlier-submission leaves with the
                            // targeted LeafId, except other DELETE-type leaves.
                            var ListLeafBeDeleted = lifeCycleLeafs.Where(l => l.IsLeaf && l.LifeCycleType != LifeCycleType.DELETE && l.LeafId == leaf.ModifiedLeafId && int.Parse(l.Submission) < int.Parse(leaf.Submission)).ToList();
                            removeList.AddRange(ListLeafBeDeleted);
                        }
                        else if (i > 0)
                        {
                            // A plain replace that is not first removes the earlier leaves it
                            // targets by LeafId. When none match, it falls back to the leaf
                            // directly before it; for example, at index 2 that is item 1.
                            var ListLeafBeUpdated = lifeCycleLeafs.Where(l => l.IsLeaf && l.LeafId == leaf.ModifiedLeafId && int.Parse(l.Submission) < int.Parse(leaf.Submission)).ToList();
                            if (ListLeafBeUpdated != null && ListLeafBeUpdated.Count > 0)
                            {
                                removeList.AddRange(ListLeafBeUpdated);
                            }
                            else
                            {
                                removeList.Add(lifeCycleLeafs[i - 1]);
                            }
                        }
                        break;
                    case "delete":
                        if (i > 0)
                        {
                            // A delete removes DELETE-type leaves it targets, falling back to the
                            // previous item. The delete itself is dropped only when it has no
                            // error.
                            var ListLeafBeDeletedReplaced = lifeCycleLeafs.Where(l => l.IsLeaf && l.LifeCycleType == LifeCycleType.DELETE && leaf.ModifiedLeafId == l.LeafId).ToList();
                            if (ListLeafBeDeletedReplaced?.Count > 0)
                            {
                                removeList.AddRange(ListLeafBeDeletedReplaced);
                            }
                            else
                            {
                                removeList.Add(lifeCycleLeafs[i - 1]);
                            }
                        }
                        if (leaf.ErrorCode == DocumentErrorCode.None)
                        {
                            removeList.Add(leaf);
                        }
                        break;
                    default:
                        break;
                }
            }
            // Removal compares Id values, not references, so equal-Id copies in either list are
            // removed too.
            lifeCycleLeafs.RemoveAll(l => removeList.Any(r => r.Id == l.Id));
            leafs.RemoveAll(l => removeList.Any(r => r.Id == l.Id));
            // Every delete leaf leaves the tree list, including one with an error, which still
            // stays in lifeCycleLeafs.
            leafs.RemoveAll(l => l.LifeCycleStatus == "delete");
        }
        /// <summary>
        /// Moves each chain so that its members sit together at the position of the chain's first
        /// leaf. For example, leafs [X, A, Y, B] with the chain [A, B] become [X, A, B, Y].
        /// </summary>
        private void SortLifecycleLeafs(Dictionary<string, List<LeafNode>> leafDict, ref List<LeafNode> leafs, bool isOrderDescending = false)
        {
            // In descending mode the positions come from a separate copy ordered by submission
            // string; otherwise they come from leafs itself, after the later members have been
            // removed.
            var listLiveLeaves = isOrderDescending ? leafs.OrderBy(e => e.Submission).ToList() : leafs;
            foreach (var key in leafDict.Keys.ToList())
            {
                if (leafDict[key].Count == 0)
                    continue;
                // Later members are removed first, so the index of the first member does not count
                // them; for example, [A, X, B, C] becomes [A, X], A is at index 0, and the result
                // is [A, B, C, X].
                leafs.RemoveAll(l => leafDict[key].Skip(1).Any(leaf => leaf == l));

                var firstIndex = listLiveLeaves.IndexOf(leafDict[key].First());
                // A first member that is missing from the list puts the chain at the front.
                if (firstIndex < 0)
                    firstIndex = 0;
                leafs.RemoveAll(l => l == leafDict[key].First());
                if (leafs?.Count == 0)
                    firstIndex = 0;
                leafs.InsertRange(firstIndex, leafDict[key]);
            }
        }

        public override void NotifyNPrSubmission(EctdApplication fullDossier, Dossier dossier, OutlineModel result, Dictionary<string, string> stringLocalizer)
        {
            // Dossiers without any group submission have nothing to check.
            if (fullDossier.Submissions?.Values?.FirstOrDefault(sub => sub != null && sub is IGroupSubmission) == null)
                return;
            var listAppNumber = new List<string>();
            var groupSubmissions = new List<Submission>();
            foreach (var sub in fullDossier.Submissions.Values)
            {
                if (!(sub is IGroupSubmission)) continue;
                // Non-primary members are skipped, so only primary or ungrouped group submissions
                // and their application numbers are collected.
                if (sub is Ectd4Submission submission && submission.GroupedSubmissionType == GroupedSubmissionType.NonPrimary) continue;
                groupSubmissions.Add(sub);
                var ectd4GroupSumissionRegion = (sub as Ectd4Submission)?.RegionInformation as Ectd4GroupSumissionRegion;
                var applicationNumber = ectd4GroupSumissionRegion?.ApplicationNumber;
                if (!string.IsNullOrEmpty(applicationNumber))
                {
                    listAppNumber.Add(applicationNumber);
                }
            }
            if (groupSubmissions == null || groupSubmissions.Count == 0)
                return;
            if (listAppNumber != null && listAppNumber.Count > 0)
            {
                listAppNumber = listAppNumber.Distinct().ToList();
                var listnpNumubers = new List<string>();
                // Requires at least one group submission whose region information is the eCTD4
                // group type.
                var submissionPrime = fullDossier.Submissions.Values.FirstOrDefault(sub => sub is IGroupSubmission && sub.RegionInformation != null && sub.RegionInformation is Ectd4GroupSumissionRegion);
                if (dossier != null && submissionPrime != null)
                {
                    listnpNumubers = GetNonPRSequenceNumber(fullDossier, listAppNumber);
                    if (listnpNumubers.Any())
                    {
                        // Each entry returned by the service must contain '#'. Its second
                        // '#'-separated part is compared with the submission's ApplicationType.
                        foreach (var npNumber in listnpNumubers)
                        {
                            foreach (var submission in groupSubmissions)
                            {
                                if (submission is Ectd4Submission)
                                {
                                    var ectdSubmission = submission as Ectd4Submission;
                                    var ectd4GroupSumissionRegion = ectdSubmission.RegionInformation as Ectd4GroupSumissionRegion;
                                    var ApplicationNumber = ectd4GroupSumissionRegion?.ApplicationNumber;
                                    if (listAppNumber.Any(e => e.Equals(ApplicationNumber)))
                                    {
                                        //check if has duplicate np submission
                                        var appType = ectd4GroupSumissionRegion?.ApplicationType;
                                        if (appType == npNumber.Split('#')[1])
                                        {
                                            // Another dossier in the same repository found under
                                            // the same application number marks this dossier as a
                                            // duplicate.
                                            var listPR = GetDossierSearchBusiness(false).SearchDossiers(ApplicationNumber, null)
                                                .Where(e => e.DossierKey != fullDossier.DossierKey && e.Repository != null && fullDossier.Repository.Key == e.Repository.Key).ToList();
                                            if (listPR?.Count > 0)
                                            {
                                                result.IsDossierDuplicateNPSub = true;
                                                var npMsg = stringLocalizer["OutlineTree.GetDossier.DossierDuplicateNPSub"];
                                                result.ErrorMessage = npMsg;
                                                // Stops only the loop over submissions; the
                                                // remaining entries are still checked and can set
                                                // the same flag and message again.
                                                break;
                                            }
                                        }
                                    }    
                                }
                            }
                        }
                    }
                }
            }
        }

        private List<string> GetNonPRSequenceNumber(EctdApplication ectdApplication, List<string> appNums)
        {
            var result = new List<string>();
            try
            {
                // A dossier without submissions yields an empty list without calling the service.
                if(ectdApplication.Submissions != null && ectdApplication.Submissions.Count > 0)
                {
                    result = DIContainerAccess.Instance.ResolveFunc<IEctdDossierService, List<string>>(srv => srv.GetNonPRSequenceNumberNotCached(ectdApplication.DossierKey, ectdApplication.Region, appNums));
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to GetNonPRSequenceNumberNotCached", ex);
                // The failure is logged and then rethrown to the caller.
                throw;
            }

            return result;
        }
        protected override void SetTooltipAndIconForLifeCycleLeaf(LeafNode leaf, Dictionary<string, List<LeafNode>> lifeCycleLeafs, string key, EctdApplication dossier)
        {
            var index = lifeCycleLeafs[key].IndexOf(leaf);
            // Nothing is done when the leaf is not in the chain or is its last member, since no
            // later leaf can depend on it.
            if (index < 0 || index >= lifeCycleLeafs[key].Count - 1)
            {
                return;
            }
            var currentLeaf = lifeCycleLeafs[key][index];
            // Looks from this leaf onward for the first leaf in a different submission that the
            // user can access, both the submission and its module.
            var reusingLeaf = lifeCycleLeafs[key].Skip(index).FirstOrDefault(l => l.Submission != currentLeaf.Submission
            && (dossier.Submissions[l.Submission].CanAccess && CanAccessModule(dossier.Submissions[l.Submission], l.ModuleNumber)));
            // In case this document is reused but user can't access this document so if this docutment can't reuse anymore
            if (reusingLeaf == null || reusingLeaf.ErrorCode != DocumentErrorCode.None)
            {
                return;
            }
            // && binds tighter than ||, so the integrity test applies only to the final
            // href-containment clause. The first three clauses each match on their own.
            if (reusingLeaf.ModifiedLeafId == currentLeaf.ReferenceDocumentId && reusingLeaf.LifeCycleStatus == "delete" ||
               (reusingLeaf.ModifiedLeafId == currentLeaf.ReferenceDocumentId && reusingLeaf.LifeCycleStatus == "reuse" && currentLeaf.LifeCycleStatus != "reuse") ||
               (!string.IsNullOrEmpty(reusingLeaf.ModifiedLeafId) && reusingLeaf.ModifiedLeafId.Split(',').Contains(currentLeaf.LeafId)) ||
               (currentLeaf.LifeCycleStatus != "reuse" && reusingLeaf.LifeCycleStatus == "reuse" && reusingLeaf.XlinkHref.Contains(currentLeaf.XlinkHref)) &&
               (!string.IsNullOrEmpty(reusingLeaf.IntegrityCheck) && reusingLeaf.IntegrityCheck == currentLeaf.IntegrityCheck))
            {
                reusingLeaf.ErrorCode = DocumentErrorCode.CannotAccessModule;
                // Falls back to an empty tooltip when no resources are loaded.
                reusingLeaf.ToolTip = this.Resources != null ? this.Resources["None.Priviledge.LifeCycle"] : "";
                if (reusingLeaf.LifeCycleStatus == "reuse")
                    reusingLeaf.CanAccessReferenceDoc = false;
            }
        }

        #endregion Overrided Methods

        public List<DocumentReference> FindReferenceLeaf(DossierReference CurrentDossier, List<DocumentReference> ListLeafScan, DossierReference dossierRefModel, ref int pageDossier, ref int pageSubmssionOfDossier)
        {
            // The DossierKey of dossierRefModel chooses which dossier is scanned for targets.
            var targetDossier = _dossierManager.GetDBEctdApplication(dossierRefModel.DossierKey, null, false, "eCTD4");
            if (targetDossier.DossierType != "eCTD4")
            {
                // this mean we must ignore scanning leaf with another dossier type (this function currently just support eCTD4)
                pageDossier += 1;
                // A dossier that is not eCTD4 is skipped entirely: paging moves on to the next
                // dossier, starting at its first submission page.
                pageSubmssionOfDossier = 1;
                return ListLeafScan;
            }
            // The current dossier, loaded to read each source submission's group type and path.
            var cloneDossier = _dossierManager.GetDBEctdApplication(CurrentDossier.DossierKey, null, true, "eCTD4");
            var submissions = targetDossier.Submissions.Keys.ToList();

            // pageSubmssionOfDossier is 1-based. For example, with MaxProccesingSubmission 5, page
            // 2 covers the sixth to tenth submissions.
            var listSubmissionProccess = submissions.Skip(MaxProccesingSubmission * (pageSubmssionOfDossier - 1)).Take(MaxProccesingSubmission).ToList();

            var repository = GetEctdRepository(targetDossier.DossierType);
            // The processor is resolved by name: stage, upper-cased region, sentence-cased dossier
            // type, then "Processor".
            var ectdProcessor =
                DIContainerAccess.Instance.Resolve<IEctdProcessor>(
                    $"{targetDossier.Stage}{targetDossier.Region.ToUpper()}{targetDossier.DossierType.ToSentenceCase()}Processor");
            // Only documents that have not yet been found are scanned; status 2 means not found so
            // far and is scanned again.
            foreach (var docSouce in ListLeafScan.Where(w => w.ScanStatus != 1))
            {
                var search = docSouce.ReferenceLeafId;
                var read = ReadModeType.FileName;
                var sourceSequenceNumber = docSouce.SourceSequenceNumber;
                var sourceSubmissionId = docSouce.SourceSubmissionId;
                foreach (var submissonOrder in listSubmissionProccess)
                {
                    // Each submission is parsed into a fresh clone whose submission points back at
                    // that clone, so parsing does not write into targetDossier.
                    var cloneApp = Util.CloneObject(targetDossier) as EctdApplication;
                    cloneApp.Submissions[submissonOrder] = targetDossier.Submissions[submissonOrder].CloneObject();
                    cloneApp.Submissions[submissonOrder].Dossier = cloneApp;
                    // in case scan diffirent submission id for duplicate leaf id
                    if (docSouce.SourceSubmissionId == cloneApp.Submissions[submissonOrder].SubmissionKey) continue;
                    // Skips the partner of the source's own group: a non-primary source never
                    // scans its primary, and a primary source never scans its non-primary.
                    if (cloneDossier.Submissions[docSouce.SourceSequenceNumber].GroupedSubmissionType == GroupedSubmissionType.None
                        || (cloneDossier.Submissions[docSouce.SourceSequenceNumber].GroupedSubmissionType == GroupedSubmissionType.NonPrimary && !(cloneDossier.Submissions[docSouce.SourceSequenceNumber] is IGroupSubmission submission2 && submission2.PrimarySubmission.SubmissionKey == cloneApp.Submissions[submissonOrder].SubmissionKey))
                        || (cloneDossier.Submissions[docSouce.SourceSequenceNumber].GroupedSubmissionType == GroupedSubmissionType.Primary && !(cloneDossier.Submissions[docSouce.SourceSequenceNumber] is IGroupSubmission submission && submission.NonPrimarySubmission.SubmissionKey == cloneApp.Submissions[submissonOrder].SubmissionKey))
                    )
                    {
                        Ectd4Leaf origin = null;

                        if (!string.IsNullOrEmpty(docSouce.ReferenceLeafId))
                        {
                            // With a reference leaf id, the parse searches by document id;
                            // otherwise it searches by file name using the leaf id and CouCode.
                            read = ReadModeType.DocumentId;
                            search = docSouce.ReferenceLeafId;
                            ectdProcessor.Process(cloneApp, repository, EctdProcessMode.ParseContent,
                                "", search, "", read, -1, true);
                            origin = GetLeafByReferenceDocumentId(cloneApp.Submissions[submissonOrder], docSouce.ReferenceLeafId);
                        }
                        else
                        {
                            read = ReadModeType.FileName;
                            search = docSouce.ReferenceCOULeafId;
                            ectdProcessor.Process(cloneApp, repository, EctdProcessMode.ParseContent,
                                "", search, "", read, -1, true);
                            origin = GetLeafByDocumentId(cloneApp.Submissions[submissonOrder], docSouce.ReferenceCOULeafId, docSouce.CouCode);
                        }

                        if (origin != null)
                        {
                            docSouce.ReferenceDossierName = targetDossier.Name;
                            docSouce.ReferenceSequenceNumber = origin.Submission.SequenceNumber;
                            docSouce.ReferenceXlinkHref = StringHelper.GetRelativePath(origin.FullPath, cloneDossier.Submissions[docSouce.SourceSequenceNumber].SubmissionPath);
                            docSouce.ReferenceTitle = origin.Title;
                            // Lower-cased extension without the dot; for example, "x.PDF" gives
                            // "pdf".
                            docSouce.ReferenceExtension = System.IO.Path.GetExtension(origin.XlinkHref).ToLower().TrimStart('.');
                            docSouce.ScanStatus = 1;
                            docSouce.ReferenceCOULeafId = origin.LeafId;

                            // We have keep original data to update db because something bill origin leaf changed
                            if (cloneDossier.Submissions[docSouce.SourceSequenceNumber].GroupedSubmissionType == GroupedSubmissionType.NonPrimary)
                            {
                                // While the record is stored, a non-primary source is replaced by
                                // its primary submission; the original values are restored after
                                // the write.
                                var gSubmission = cloneDossier.Submissions[docSouce.SourceSequenceNumber] as IGroupSubmission;
                                if (gSubmission != null)
                                {
                                    docSouce.SourceSequenceNumber = gSubmission.PrimarySubmission.SequenceNumber;
                                    docSouce.SourceSubmissionId = gSubmission.PrimarySubmission.SubmissionKey;
                                }
                            }

                            //Check for update
                            if (DIContainerAccess.Instance.ResolveFunc<IEctdDossierService, DocumentReference>(
                                    srv => srv.GetDocumentReferenceInfo(docSouce.ReferenceLeafId, docSouce.SourceLeafId, docSouce.SourceSubmissionId)) == null)
                            {
                                // Inserted when no record exists for this reference, source leaf
                                // and source submission; otherwise the existing one is updated.
                                DIContainerAccess.Instance.ResolveFunc<IEctdDossierService>(srv =>
                                {
                                    srv.InsertDocumentReferenceDossier(docSouce);
                                });
                            }
                            else
                            {
                                DIContainerAccess.Instance.ResolveFunc<IEctdDossierService>(srv =>
                                {
                                    srv.UpdateDocumentReferenceDossier(docSouce);
                                });
                            }

                            docSouce.FullPath = origin.FullPath;
                            // The sequence number is appended in parentheses; for example, title
                            // "Report" in "0004" gives "Report (0004)".
                            docSouce.UpdatedTitle = !string.IsNullOrEmpty(origin.UpdatedTitle) ?
                                origin.UpdatedTitle + " (" + origin.SequenceNumber + ")" :
                                origin.Title + " (" + origin.SequenceNumber + ")";
                            docSouce.ReferenceDocName = origin.LeafName;

                            docSouce.SourceSequenceNumber = sourceSequenceNumber;
                            docSouce.SourceSubmissionId = sourceSubmissionId;

                            var parameter = $"{docSouce.SourceLeafId},{CurrentDossier.ArchivedPath},{docSouce.ReferenceXlinkHref}";
                            // Add audit trail
                            var audit = new AuditTrailEntity
                            {
                                ActionType = ActionType.View,
                                AuditDateTime = DateTime.Now,
                                Description = "scan-document",
                                ObjectType = ObjectType.FunctionCall,
                                UserName = CurrentUser.FullName,
                                Parameters = parameter
                            };
                            // Audits the scan as a view of the source leaf, with the archived path
                            // and the resolved relative href joined by commas.
                            DIContainerAccess.Instance.ResolveFunc<IAuditTrailService, int>(srv => srv.Add(audit)); // Add audit trail for Dossier

                            ModuleType myModuleTypeStatus = ModuleType.M3;
                            var xlinkPaths = docSouce.CouCode.Split('.');
                            var moduleNumber = GetModuleFromXPaths(xlinkPaths);

                            // When parsing fails, Enum.TryParse sets myModuleTypeStatus to the
                            // enum's default value, not to the M3 it was initialised with.
                            Enum.TryParse("M" + moduleNumber, out myModuleTypeStatus);

                            // Both the per-module full view and the single-sequence view of the
                            // current dossier are patched, when they are cached.
                            var tmpFullDossier = _dossierManager.GetFullDossierFromCache(CurrentDossier.DossierKey, targetDossier.DossierType, myModuleTypeStatus.ToString());
                            if (tmpFullDossier != null)
                            {
                                ProcessReferenceLeaf(tmpFullDossier, docSouce, origin, cloneApp);
                            }
                            tmpFullDossier = _dossierManager.GetFullSingleViewDossierFromCache(CurrentDossier.DossierKey, targetDossier.DossierType, docSouce.SourceSequenceNumber);
                            if (tmpFullDossier != null)
                            {
                                ProcessReferenceLeaf(tmpFullDossier, docSouce, origin, cloneApp);
                            }

                            // The partner submission of a group shows the same document, so the
                            // partner dossier's cached views are patched too, at the partner's
                            // sequence number.
                            if (cloneDossier.Submissions[docSouce.SourceSequenceNumber].GroupedSubmissionType == GroupedSubmissionType.Primary)
                            {
                                var groupSubmission = cloneDossier.Submissions[docSouce.SourceSequenceNumber] as IGroupSubmission;
                                // The partner's own DossierType is used, falling back to the type
                                // of its owning dossier when empty.
                                var dossierType = !string.IsNullOrEmpty(groupSubmission.NonPrimarySubmission.DossierType) ? groupSubmission.NonPrimarySubmission?.DossierType : groupSubmission.NonPrimarySubmission.Dossier.DossierType;
                                tmpFullDossier = _dossierManager.GetFullDossierFromCache(groupSubmission.NonPrimarySubmission.DossierKey, dossierType, myModuleTypeStatus.ToString());
                                if (tmpFullDossier != null)
                                {
                                    ProcessReferenceLeaf(tmpFullDossier, docSouce, origin, cloneApp, groupSubmission.NonPrimarySubmission.SequenceNumber);
                                }
                                tmpFullDossier = _dossierManager.GetFullSingleViewDossierFromCache(groupSubmission.NonPrimarySubmission.DossierKey, dossierType, groupSubmission.NonPrimarySubmission.SequenceNumber);
                                if (tmpFullDossier != null)
                                {
                                    ProcessReferenceLeaf(tmpFullDossier, docSouce, origin, cloneApp, groupSubmission.NonPrimarySubmission.SequenceNumber);
                                }
                            }
                            else if (cloneDossier.Submissions[docSouce.SourceSequenceNumber].GroupedSubmissionType == GroupedSubmissionType.NonPrimary)
                            {
                                var groupSubmission = cloneDossier.Submissions[docSouce.SourceSequenceNumber] as IGroupSubmission;
                                var dossierType = string.IsNullOrEmpty(groupSubmission.PrimarySubmission.DossierType) ? groupSubmission.PrimarySubmission.Dossier.DossierType : groupSubmission.PrimarySubmission?.DossierType;
                                tmpFullDossier = _dossierManager.GetFullDossierFromCache(groupSubmission.PrimarySubmission.DossierKey, dossierType, myModuleTypeStatus.ToString());
                                if (tmpFullDossier != null)
                                {
                                    ProcessReferenceLeaf(tmpFullDossier, docSouce, origin, cloneApp, groupSubmission.PrimarySubmission.SequenceNumber);
                                }
                                tmpFullDossier = _dossierManager.GetFullSingleViewDossierFromCache(groupSubmission.PrimarySubmission.DossierKey, dossierType, groupSubmission.PrimarySubmission.SequenceNumber);
                                if (tmpFullDossier != null)
                                {
                                    ProcessReferenceLeaf(tmpFullDossier, docSouce, origin, cloneApp, groupSubmission.PrimarySubmission.SequenceNumber);
                                }
                            }
                            // Once found, the document is not looked for in the remaining
                            // submissions of this page.
                            break;
                        }
                        // Marks the document as not found in this submission; a later submission
                        // or page can still set it to 1.
                        docSouce.ScanStatus = 2;
                    }
                }
            }
            // Paging resets both counters to 0 once every document is found. Otherwise, the last
            // submission page moves on to the next dossier at page 1, and any other page moves to
            // the next page of the same dossier.
            var tmpCompareCount = ListLeafScan.Where(s => s.ScanStatus == 1).ToList().Count;
            if (tmpCompareCount == ListLeafScan?.Count)
            {
                pageDossier = 0;
                pageSubmssionOfDossier = 0;
            }
            else
            {
                pageDossier = submissions.LastOrDefault() == listSubmissionProccess.LastOrDefault() ? pageDossier + 1 : pageDossier;
                pageSubmssionOfDossier = submissions.LastOrDefault() == listSubmissionProccess.LastOrDefault() ? 1 : pageSubmssionOfDossier + 1;
            }

            return ListLeafScan;
        }

        private IEctdRepository GetEctdRepository(string dossierType)
        {
            // The repository is resolved by dossier type name, with the DMS credential as its
            // constructor argument.
            var parameters = new List<object>() { DmsAccessUtil.DmsCredential };
            return DIContainerAccess.Instance.Resolve<IEctdRepository>(dossierType, parameters);
        }

        private Ectd4Leaf GetLeafByReferenceDocumentId(Submission submission, string documentId)
        {
            // Returns the first eCTD4 leaf with the given ReferenceDocumentId, in the dictionary's
            // enumeration order, or null.
            var leafDict = submission.AllNodeContent;
            var listLeaf = leafDict.Values.ToList();
            foreach (var item in listLeaf)
            {
                var leaf = item.FirstOrDefault(content => content is Ectd4Leaf && (content as Ectd4Leaf).ReferenceDocumentId == documentId);
                if (leaf != null)
                    return leaf as Ectd4Leaf;
            }
            return null;
        }
        private Ectd4Leaf GetLeafByDocumentId(Submission submission, string referenceCOULeafId, string couCode)
        {
            var leafDict = submission.AllNodeContent;
            // The CouCode is passed where other calls pass a parent id; null is returned when the
            // content is missing or not an eCTD4 leaf.
            return leafDict.GetLeafContent(referenceCOULeafId, couCode) as Ectd4Leaf;
        }

        /// <summary>
        /// This method parse xpaths to study
        /// </summary>
        /// <param name="xPaths"></param>
        /// <returns></returns>
        private string GetModuleFromXPaths(string[] xPaths)
        {
            // Returns only the last character of the first segment; for example, "x_12" gives "2",
            // and a segment without an underscore gives an empty string.
            if (!xPaths[0].Contains("_"))
                return string.Empty;
            return xPaths[0].Substring(xPaths[0].Length - 1);
        }

        /// <summary>
        /// This method will change originalLeaf to refence
        /// </summary>
        /// <param name="ectdApp"></param>
        /// <param name="docSouce"></param>
        /// <param name="originalLeaf"></param>
        /// <param name="cloneDossier"></param>
        /// <param name="sourceSubmission"></param>
        private void ProcessReferenceLeaf(EctdApplication ectdApp, DocumentReference docSouce, Ectd4Leaf originalLeaf, EctdApplication cloneDossier, string sourceSubmission = "")
        {
            // The leaf is taken from the given sequence number when one is passed (a group
            // partner), otherwise from the source sequence number.
            var cloneLeaf = ectdApp.Submissions[!string.IsNullOrEmpty(sourceSubmission) ? sourceSubmission : docSouce.SourceSequenceNumber].AllNodeContent.GetLeafContent(
                docSouce.SourceLeafId, docSouce.CouCode) as Ectd4Leaf;
            if (cloneLeaf != null && originalLeaf != null)
            {
                cloneLeaf.Title = originalLeaf.Title;
                cloneLeaf.ReferenceDossier = docSouce.ReferenceDossierName;
                cloneLeaf.ReferencesObjects = originalLeaf.ReferencesObjects;
                cloneLeaf.ReferenceSequence = originalLeaf.SequenceNumber;
                cloneLeaf.IntegrityCheck = originalLeaf.IntegrityCheck;
                cloneLeaf.Title = originalLeaf.Title;
                cloneLeaf.ModifiedLeafId = originalLeaf.ModifiedLeafId;
                cloneLeaf.ReferenceDocumentId = originalLeaf.ReferenceDocumentId;
                // Every updated attribute must exist in the original leaf's attributes; the
                // clone's UpdateTextAttributes collection must be non-null.
                if (originalLeaf.UpdateTextAttributes != null)
                    foreach (var att in originalLeaf.UpdateTextAttributes)
                    {
                        cloneLeaf.EctdAttributes[att] = originalLeaf.EctdAttributes[att];
                        cloneLeaf.UpdateTextAttributes.Add(att);
                    }

                // In another dossier the copy is shown as a reference leaf with operation "new".
                if (ectdApp.Name != cloneDossier.Name)
                {
                    cloneLeaf.IsReferenceLeaf = true;
                    cloneLeaf.EctdAttributes["operation"] = "new";
                }
                // Data cached was reset the field xlink:href (has the help to might get displayed on work space browser) because to generate reference node in tree view
                cloneLeaf.EctdAttributes["xlink:href"] = docSouce.ReferenceXlinkHref;
            }
        }
    }
}
