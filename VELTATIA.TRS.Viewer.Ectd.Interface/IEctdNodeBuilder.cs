using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.Viewer.Ectd.Interface
{
    /// <summary>
    /// Builds the outline tree nodes of a submission under currentNode. The eCTD builders take no
    /// workflow states, the eCTD4 and EAEU builders take them; each form falls back to the other,
    /// so a builder implements the one it needs.
    /// </summary>
    public interface IEctdNodeBuilder
    {
        void BuildNodeForSubmission(Submission submission, string view, bool isTOCView, List<LeafNode> treeNodes, LeafNode currentNode)
        {
            BuildNodeForSubmission(submission, view, isTOCView, treeNodes, currentNode, new Dictionary<string, WorkflowStatus>());
        }

        void BuildNodeForSubmission(Submission submission, string view, bool isTOCView, List<LeafNode> treeNodes, LeafNode currentNode,
            Dictionary<string, WorkflowStatus> wfCacheDict)
        {
            BuildNodeForSubmission(submission, view, isTOCView, treeNodes, currentNode);
        }
    }
}
