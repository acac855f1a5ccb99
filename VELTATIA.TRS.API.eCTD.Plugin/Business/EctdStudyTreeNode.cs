/*
 * Study-level eCTD tree node carrying an ELNEREN node type, study and document-content leaves, a
 * file tag, a site ID and a child-leaf table.
 */
namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    public class EctdStudyTreeNode : EctdTreeNode
    {
        #region Property
        /// <summary>
        /// Untyped Hashtable, so reads need casts; it starts empty, not null.
        /// </summary>
        public System.Collections.Hashtable ChildLeafTable { get; set; } = new System.Collections.Hashtable();
        public string FileTag { get; set; } = string.Empty;
        public VELTATIA.TRS.Common.Core.Interface.ILeafObject DocContentLeaf { get; set; }
        public VELTATIA.TRS.Common.Data.Interface.Enums.ELNERENNodeType ElnerenNodeType { get; set; }
        public VELTATIA.TRS.Common.Core.Interface.ILeafObject StudyLeaf { get; set; }
        public string SiteID { get; set; } = string.Empty;
        #endregion

        /// <summary>
        /// Only the ELNEREN node type is set here; the leaf properties stay null until assigned.
        /// </summary>
        public EctdStudyTreeNode(VELTATIA.TRS.Common.Data.Interface.Enums.ELNERENNodeType elnerenNodeType) => ElnerenNodeType = elnerenNodeType;

        /// <summary>
        /// Unity calls this after construction when it builds the node through its container; the
        /// body does nothing.
        /// </summary>
        [global::Unity.InjectionMethod]
        public void InitializeData()
        {
        }

        #region Public Methods
        /// <summary>
        /// Adds no cleanup of its own and only delegates to the base disposal.
        /// </summary>
        public override void Dispose() => base.Dispose();
        #endregion

    }
}
