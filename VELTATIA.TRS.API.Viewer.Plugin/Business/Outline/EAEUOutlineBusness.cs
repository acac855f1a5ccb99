/*
 * Builds the EAEU regional outline tree for an eCTD dossier on top of the shared eCTD outline
 * logic. Both tree entry points first pick the sequences to show. They then load the dossier's
 * workflow statuses from cache, falling back to the database when the dossier key is missing. Each
 * submission goes to a node builder resolved from the container by region and DTD version, and
 * every builder appends into one shared leaf list. The expand path then links leaves across
 * sequences into lifecycle chains, flags broken chains with error codes and tooltips, and sorts
 * and filters the result.
 */
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.API.Core.Models;
using VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionWorkflow;
using VELTATIA.TRS.Viewer.Ectd.Interface;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using VELTATIA.TRS.Viewer.Plugin;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Outline
{
    public class EAEUOutlineBusness : EctdOutlineBusness
    {
        public EAEUOutlineBusness()
        {
        }
        
        /// <summary>
        /// Delegates to the base lookup but turns any exception into the fresh result created here
        /// with Success false, so callers get a failed result instead of an exception.
        /// </summary>
        public override ApiResult GetUrlRepository(EctdApplication eCTDApp, API.Viewer.Plugin.Models.NodeAttribute.NodeAttributeModel currentNode)
        {
            ApiResult result = new ApiResult();
            try
            {
                result = base.GetUrlRepository(eCTDApp, currentNode);
            }
            catch (System.Exception)
            {
                result.Success = false;
            }
            return result;
        }

        public override List<LeafNode> InitailApplicationTree(EctdApplication eCTDApp, string viewtype, string currentSequence, LeafNode selectedNode, List<LeafNode> sequenceTree, OutlineModel result, string langcode = "", bool isTOC = false)
        {
            List<LeafNode> leafs = new List<LeafNode>();
            List<string> sequenceNumbers;
            // "Single" shows only the requested sequence; every other view type walks all
            // submissions of the application.
            if (viewtype == "Single")
            {
                sequenceNumbers = new List<string> { currentSequence };
            }
            else
            {
                sequenceNumbers = eCTDApp.Submissions.Keys.ToList();
            }
            var dossierManager = GetDossierManager();
            // The cache may lack this dossier; the database lookup fills that entry so the
            // dictionary indexer at the builder call finds it.
            var workflowSattus = dossierManager.GetListWorklowStatusFromDBFromCache(eCTDApp);
            if (!workflowSattus.ContainsKey(eCTDApp.DossierKey))
            {
                workflowSattus[eCTDApp.DossierKey] = dossierManager.GetListWorklowStatusFromDB(eCTDApp, eCTDApp.DossierKey);
            }
            foreach (string sequenceName in sequenceNumbers)
            {
                Submission submission = eCTDApp.Submissions[sequenceName];
                // Submissions without a regional DTD version have no builder key and are left out
                // of the tree.
                if (string.IsNullOrEmpty(submission.RegionInformation?.DTDVersion))
                {
                    continue;
                }
                // The builder is chosen by name, e.g. region "eaeu" with DTD version "1.0"
                // resolves "EAEU1.0EAEUNodeBuilder"; it adds nodes to leafs rather than returning
                // them.
                DIContainerAccess.Instance.Resolve<IEctdNodeBuilder>(eCTDApp.Region.ToUpper() + submission.RegionInformation.DTDVersion + "EAEUNodeBuilder").BuildNodeForSubmission(submission, viewtype, false, leafs, selectedNode, workflowSattus[eCTDApp.DossierKey]);
            }
            if (leafs.Count > 0)
            {
                leafs = leafs.OrderBy(e => e.ModuleNumber).ToList();
            }

            FilterPriviledgeLeafs(eCTDApp, leafs);
            return leafs;
        }

        public override ExpandNodeResultModel ProcessTreeViewNodeExpand(EctdApplication eCTDApp, List<string> sequenceNumbers, string viewtype, LeafNode currentNode, bool isTOCView, ref int nextPage, string langcode = "", 
                                                                        string workflowSequenceNumber = null, WorkflowStatusEnum workflowStatus = WorkflowStatusEnum.DeveloperMode, TransitionRule transitionRule = null, bool isOrderDescending = false, API.Viewer.Plugin.Models.WorkflowStatus.WorkflowItem[] treeNodes = null)
        {
            ExpandNodeResultModel result = new ExpandNodeResultModel();
            List<LeafNode> leafs = new List<LeafNode>();
            List<string> seqNumbers;
            if (viewtype == "Single")
            {
                // In the single view only the first sequence passed in is built.
                seqNumbers = new List<string>() { sequenceNumbers.FirstOrDefault() };
            }
            else
            {
                seqNumbers = sequenceNumbers;
            }
            // Descending order is a plain string sort of the sequence names, e.g. "0002", "0010",
            // "0001" becomes "0010", "0002", "0001".
            seqNumbers = isOrderDescending ? seqNumbers.OrderDescending().ToList() : seqNumbers;
            var dossierManager = GetDossierManager();
            var workflowSattus = dossierManager.GetListWorklowStatusFromDBFromCache(eCTDApp);
            if (!workflowSattus.ContainsKey(eCTDApp.DossierKey))
            {
                workflowSattus[eCTDApp.DossierKey] = dossierManager.GetListWorklowStatusFromDB(eCTDApp, eCTDApp.DossierKey);
            }
            foreach (string sequenceName in seqNumbers)
            {
                Submission submission = eCTDApp.Submissions[sequenceName];
                if (string.IsNullOrEmpty(submission.RegionInformation?.DTDVersion))
                {
                    continue;
                }

                // Unlike the initial tree, the builder here is resolved with the current user as a
                // constructor argument and receives the TOC flag and the node being expanded.
                DIContainerAccess.Instance.Resolve<IEctdNodeBuilder>(eCTDApp.Region.ToUpper() + submission.RegionInformation.DTDVersion + "EAEUNodeBuilder", new List<object>() { CurrentUser })
                                          .BuildNodeForSubmission(submission, viewtype, isTOCView, leafs, currentNode, workflowSattus[eCTDApp.DossierKey]);
            }
            // The related-sequence view keeps the order in which the builders appended nodes.
            if (leafs != null && leafs.Count > 0 && viewtype != "RelatedSequenceView")
            {
                leafs = leafs.OrderBy(node => node.SortOrder).ToList();
            }
            //Build lyficycle
            if (viewtype != "Single")
            {
                // Lifecycle chains link leaves across sequences, so they are only built in views
                // that can hold more than one sequence.
                this.BuildLicycleNodes(eCTDApp, leafs, currentNode, viewtype, isOrderDescending);
            }

            //Filter leaves
            FilterLeavesHaveComment(leafs, eCTDApp);

            //Sort leaves
            SortFolderNodes(leafs, isTOCView);

            //Filter priviledge
            FilterPriviledgeLeafs(eCTDApp, leafs);

            // Only LeafNodes is set on the result.
            result.LeafNodes = leafs;
            return result;
        }

        /// <summary>
        /// Groups leaves into lifecycle chains, each starting at a root and following leaves whose
        /// ModifiedLeafId and ModifiedSequence point at the previous link; e.g. A (new, seq 0000),
        /// B (modifies A in 0000) and C (modifies B in 0001) form the chain A, B, C keyed by A's
        /// Id. Afterwards the chains are sorted and privilege-filtered within leafs, and the method
        /// recurses into each non-module node with children.
        /// </summary>
        private void BuildLicycleNodes(EctdApplication dossier, List<LeafNode> leafs, LeafNode currentNode, string viewMode, bool isOrderDescending = false)
        {
            // Keeps leaf nodes with a lifecycle status, dropping "new" leaves that no leaf in
            // another submission modifies, since a lone new document forms no chain.
            var newLifeCycleLeafs = leafs.Where(l => (l.IsLeaf || l.NodeType == EctdTocNodeType.Leaf.ToString()) && !string.IsNullOrEmpty(l.LifeCycleStatus) &&
                                                     ((l.LifeCycleStatus == "new" && leafs.Any(r => r.Submission != l.Submission && r.ModifiedLeafId == l.LeafId)) || l.LifeCycleStatus != "new"))
                               .ToList();
            // For a descending view the candidates are visited in ascending submission order.
            newLifeCycleLeafs = isOrderDescending ? newLifeCycleLeafs.OrderBy(e => e.Submission).ToList() : newLifeCycleLeafs;
            var newLifes = new Dictionary<string, List<LeafNode>>();
            // A root is a "new" leaf, a leaf with no ModifiedFile, or a leaf whose predecessor
            // (ModifiedLeafId in ModifiedSequence) is not among the candidates.
            foreach (var modifiedLeaf in newLifeCycleLeafs.Where(l => l.LifeCycleStatus == "new" || string.IsNullOrEmpty(l.ModifiedFile)
                                                                  || newLifeCycleLeafs.FirstOrDefault(n => l.ModifiedLeafId == n.LeafId && l.ModifiedSequence == n.Submission) == null))
            {
                // Skips roots already placed in a chain, so one leaf does not start a second
                // chain.
                if (CheckDuplicateLeafNew(newLifes, modifiedLeaf))
                {
                    continue;
                }
                List<LeafNode> nodes = new List<LeafNode>();
                LeafNode priodLeaf = modifiedLeaf;
                LeafNode[] nextNodes = GetNextLeafOfLifeCycle(newLifeCycleLeafs, priodLeaf);
                nodes.Add(modifiedLeaf);
                newLifes[modifiedLeaf.Id] = nodes;
                // A non-"new" root means the chain lacks its starting document; an existing error
                // code is kept, and the tooltip tells whether the modified leaf id is empty or the
                // target document is missing.
                if (modifiedLeaf.LifeCycleStatus != "new" && modifiedLeaf.ErrorCode == DocumentErrorCode.Default)
                {
                    modifiedLeaf.ErrorCode = DocumentErrorCode.LifeCycleInvalid;
                    modifiedLeaf.ToolTip = string.IsNullOrEmpty(modifiedLeaf.ModifiedLeafId) ? string.Format(Resources["Invalid.LifeCycle.EmptyModifiedId"]) : Resources["Invalid.LifeCycle.Document"];
                }

                while (nextNodes.Any())
                {
                    var nextNode = nextNodes[0];
                    // Only the first delete in a chain is followed; another delete candidate is
                    // dropped and the walk tries the next candidate.
                    bool isDuplicataDelete = nextNode.LifeCycleStatus == "delete" && nodes.Any(l => l.LifeCycleStatus == "delete");
                    if (isDuplicataDelete || nextNode.ModifiedSequence != priodLeaf.Submission)
                    {
                        nextNodes = nextNodes.Skip(1).ToArray(); continue;
                    }
                    nodes.Add(nextNode);

                    // The first accepted successor continues the chain; every later candidate for
                    // the same predecessor is flagged as a competing modification.
                    for (int i = 1; i < nextNodes.Length; i++)
                    {
                        nextNodes[i].ErrorCode = DocumentErrorCode.LifeCycleInvalid;
                        nextNodes[i].ToolTip = !string.IsNullOrEmpty(nextNodes[i].ModifiedLeafId) ? string.Format(Resources["Invalid.LifeCycle.Multiple"]) : Resources["Invalid.LifeCycle.Document"];
                    }

                    priodLeaf = nextNode;
                    // The walk ends when no candidate modifies the last added link.
                    nextNodes = GetNextLeafOfLifeCycle(newLifeCycleLeafs, priodLeaf);
                } 
            }

            SortLifeCycleLeafs(newLifes, leafs, isOrderDescending);
            FilterPriviledgeForLifeCycleLeafs(dossier, leafs, newLifes, currentNode, viewMode);
            // Module nodes are skipped here; other nodes with children get chains built from their
            // own child list.
            foreach (var item in leafs.Where(l => l.NodeType != NodeType.Module.ToString() && l.HasChildren))
            {
                if (item.Children.Any())
                {
                    BuildLicycleNodes(dossier, item.Children, item, viewMode, isOrderDescending);
                }
            }
        }

        /// <summary>
        /// Returns true when a chain is already keyed by the leaf's LeafId or any chain already
        /// holds a node with the same LeafId and Submission.
        /// </summary>
        private bool CheckDuplicateLeafNew(Dictionary<string, List<LeafNode>> leafs, LeafNode leaf)
        {
            if (leafs.ContainsKey(leaf.LeafId))
            {
                return true;
            }
            foreach (var key in leafs.Keys)
            {
                if (leafs[key].Any(l => l.LeafId == leaf.LeafId && l.Submission == leaf.Submission))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Gets the next leaf of life cycle.
        /// </summary>
        /// <param name="newLifeCycleLeafs">The leafs.</param>
        /// <param name="priodLeaf">The prior leaf of the life cycle.</param>
        /// <returns></returns>
        private LeafNode[] GetNextLeafOfLifeCycle(List<LeafNode> newLifeCycleLeafs, LeafNode priodLeaf)
        {
            // Successors must be non-"new" and name the prior leaf by both LeafId and sequence;
            // string.Compare returning 0 also treats two null sequences as equal.
            return newLifeCycleLeafs.Where(l => l.LifeCycleStatus != "new" && l.ModifiedLeafId == priodLeaf.LeafId && string.Compare(l.ModifiedSequence, priodLeaf.Submission) == 0).ToArray();
        }
    }
}
