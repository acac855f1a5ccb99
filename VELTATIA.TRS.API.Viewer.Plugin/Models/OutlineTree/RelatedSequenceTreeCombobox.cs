namespace VELTATIA.TRS.API.Viewer.Plugin.Models.OutlineTree
{
    /// <summary>
    /// RelatedSequenceTreeCombobox
    /// </summary>
    public class RelatedSequenceTreeCombobox
    {
        /// <summary>
        ///  Gets set TreeView type
        /// </summary>
        public string treeViewType { get; set; }
        /// <summary>
        /// Gets set dossier key
        /// </summary>
        public string dossierKey { get; set; }
        /// <summary>
        /// Language code for the labels in the combobox tree.
        /// </summary>
        public string langcode { get; set; }
        /// <summary>
        /// Asks for the combobox tree to be rebuilt instead of reused.
        /// </summary>
        public bool isRefreshComboTree { get; set; }
        /// <summary>
        /// Dossier type sent as text, not as an enum.
        /// </summary>
        public string DossierType { get; set; }
    }
}
