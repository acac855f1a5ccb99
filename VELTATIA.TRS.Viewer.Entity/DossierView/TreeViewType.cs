namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    public class TreeViewType
    {
        /// <summary>
        /// Single TreeView Structure
        /// </summary>
        public const string SINGLE_VIEW = "Single";
        /// <summary>
        /// Cumulative Tree View
        /// </summary>
        public const string CUMULATIVE_VIEW = "CummulateTreeView";
        /// <summary>
        /// Related Sequence View
        /// </summary>
        public const string RELATED_SEQUENCE_VIEW = "RelatedSequenceView";
        /// <summary>
        /// Like CUMULATIVE_VIEW, these values are matched as exact strings.
        /// </summary>
        public const string RELATED_SEQUENCE_COMBOTREE = "RelatedSequenceCombotree";
        public const string CURRENT_VIEW = "CurrentView";
    }
}
