using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree
{
    /// <summary>
    /// RelatedSequenceView
    /// </summary>
    public class RelatedSequenceView
    {
        /// <summary>
        /// Gets set dossier name
        /// </summary>
        public string dossierName { get; set; }
        /// <summary>
        /// Gets set tree view
        /// </summary>
        public string treeView { get; set; }
        /// <summary>
        /// Gets set sequence number
        /// </summary>
        public string sequenceNumber { get; set; }
        /// <summary>
        /// Gets set dossier key
        /// </summary>
        public string dossierKey { get; set; }
        /// <summary>
        /// Gets set selected node values
        /// </summary>
        public LeafNode selectedNode { get; set; }
        /// <summary>
        /// Gets set sequence tree collection
        /// </summary>
        public List<VELTATIA.TRS.Viewer.Entity.DossierView.LeafNode> sequenceTree { get; set; }
        /// <summary>
        /// Gets set lang code
        /// </summary>
        public string langcode { get; set; }
        /// <summary>
        /// Gets set is opened require confirmation
        /// </summary>
        public bool isOpened { get; set; }
        /// <summary>
        /// Dossier type as text; it has no doc comment, unlike the other members of this view.
        /// </summary>
        public string dossierType { get; set; }
    }
}
