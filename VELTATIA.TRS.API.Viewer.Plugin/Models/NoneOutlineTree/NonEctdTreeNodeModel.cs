using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.NoneOutlineTree
{
    /// <summary>
    /// Model to produce tree node for non ectd dossier
    /// </summary>
    public class NonEctdTreeNodeModel
    {
        /// <summary>
        /// Leaves of the non-eCTD tree for the requested node.
        /// </summary>
        public List<NonEctdLeaf> NonEctdLeafs { get; set; }
        /// <summary>
        /// When true, nodes show titles rather than content names.
        /// </summary>
        public bool IsTitle { get; set; }
        public string DmsObjectId { get; set; }
    }
}
