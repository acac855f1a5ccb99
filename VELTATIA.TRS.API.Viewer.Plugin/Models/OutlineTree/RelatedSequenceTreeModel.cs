using System.Collections.Generic;
namespace VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree
{
    /// <summary>
    /// RelatedSequenceTreeModel
    /// </summary>
    public class RelatedSequenceTreeModel
    {
        /// <summary>
        /// Gets or sets ErrorMessage value
        /// </summary>
        public string ErrorMessage { get; set; } = string.Empty;
        /// <summary>
        /// Gets or sets ComboboxTree value
        /// </summary>
        public List<VELTATIA.TRS.Viewer.Entity.DossierView.LeafNode> ComboboxTree { get; set; } = new List<VELTATIA.TRS.Viewer.Entity.DossierView.LeafNode>();
    }
}
