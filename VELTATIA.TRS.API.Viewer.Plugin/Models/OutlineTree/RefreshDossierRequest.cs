using System.Collections.Generic;
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree
{
    /// <summary>
    /// Request that can be used for both Node- and Package- based dossiers.
    /// Preferred SelectedNode (containing DossierKey value) over Dossier (Root Node).
    /// </summary>
    public class RefreshDossierRequest
    {
        /// <summary>
        /// Key of the dossier whose tree is rebuilt; a key carried by SelectedNode is the one to
        /// prefer when both are set.
        /// </summary>
        public long DossierKey { get; set; }
        public string DossierName { get; set; }
        public string SequenceNumber { get; set; }
        public string TreeView { get; set; }
        public string LangCode { get; set; }
        public bool IsOpened { get; set; }
        public bool IsTOC { get; set; }
        /// <summary>
        /// Paging position for the returned tree; read together with PageSize.
        /// </summary>
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        /// <summary>
        /// When set, this node and not the root dossier drives the reload, so node-based and
        /// package-based dossiers share one request.
        /// </summary>
        public VELTATIA.TRS.Viewer.Entity.DossierView.LeafNode SelectedNode { get; set; }
        public List<VELTATIA.TRS.Viewer.Entity.DossierView.LeafNode> SequenceTree { get; set; }
        /// <summary>
        /// Carried as a string, unlike the boolean flags around it, so callers send text here.
        /// </summary>
        public string isChangeAppearance { get; set; }
        public bool isTitle { get; set; }
        public bool IsRefresh { get; set; }
    }
}
