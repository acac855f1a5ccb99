/*
 * Describes a request to expand one node of a dossier outline tree. It carries the dossier and
 * sequence, tree view, language, the node itself, the Page and NextLeaf cursors, the cache and
 * sort flags, a workflow status and transition rule, and TreeNodes with updated workflow items.
 * ExpandNodeResultModel has matching NextLeaf and paging fields.
 */
using VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionWorkflow;
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree
{
    public class ViewerExpandNodeModel
    {
        public long DossierKey { get; set; }
        public string SequenceNumber { get; set; }
        public string WorkflowSequenceNumber { get; set; }
        public string LimitSequences { get; set; }
        public string TreeView { get; set; }
        public bool isTOCView { get; set; }
        public VELTATIA.TRS.Viewer.Entity.DossierView.LeafNode CurrentNode { get; set; }
        public string langcode { get; set; }
        public int Page { get; set; }
        public bool useCache { get; set; }
        public int NextLeaf { get; set; }
        public VELTATIA.TRS.Viewer.Entity.DossierView.WorkflowStatusEnum WorkflowStatus { get; set; }
        public VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionWorkflow.TransitionRule TransitionRule { get; set; }
        /// <summary>
        /// IsRefresh is a string here, unlike the bool IsRefresh on DossierRequestModel and
        /// RefreshDossierRequest, so its value arrives as text.
        /// </summary>
        public string IsRefresh { get; set; }
        public string RelatedSequences { get; set; }
        public bool IsOrderDescending { get; set; }
        public string DossierType { get; set; }

        /// <summary>
        /// Gets or sets updated data to change the tree
        /// </summary>
        public VELTATIA.TRS.API.Viewer.Plugin.Models.WorkflowStatus.WorkflowItem[] TreeNodes { get; set; }
    }
}
