/*
 * Carries one tree node's workflow transition: its identifying keys and location, the status it
 * moves from and to, a comment, tree-view and paging state, and sequence details. treeNodes nests
 * child entries of the same type. It has no behavior of its own.
 */
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus
{
    public class WorkflowAutoTransitionModel
    {
        public string WorkflowTitle { get; set; }
        public string WorkflowKey { get; set; }
        public WorkflowType WorkflowType { get; set; }
        public long DossierKey { get; set; }
        public string DossierName { get; set; }
        public string SubmissionReview { get; set; }
        public string Region { get; set; }
        public string TreeView { get; set; }
        /// <summary>
        /// FromStatus and ToStatus give the two ends of the transition; the model itself never
        /// checks them against each other.
        /// </summary>
        public WorkflowStatusEnum FromStatus { get; set; }
        public WorkflowStatusEnum ToStatus { get; set; }
        public string Comment { get; set; }
        public string NodeType { get; set; }
        public string TemplateNodeId { get; set; }
        public string ParentTemplateNodeId { get; set; }
        public string NodeName { get; set; }
        public string ModuleNumber { get; set; }
        public string FullPath { get; set; }
        public bool isTOCView { get; set; }
        public string langcode { get; set; }
        public bool? isInProgress { get; set; }
        public string cacheKey { get; set; }
        public bool isCompleted { get; set; }
        /// <summary>
        /// Holds child entries of the same type, so one request can describe a whole subtree.
        /// </summary>
        public WorkflowAutoTransitionModel[] treeNodes { get; set; }
        public long TrsLeafNodeId { get; set; }
        public long EctdSubmissionKey { get; set; }
        public bool UserAction { get; set; }
        public int NextPage { get; set; }
        public int NextLeaf { get; set; }
        public string SequenceNumber { get; set; }
        public string SubmissionNumber { get; set; }
        public string DossierType { get; set; }
        public bool IsPreviewOnly { get; set; }
    }
}
