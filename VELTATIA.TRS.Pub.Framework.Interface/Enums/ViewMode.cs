namespace VELTATIA.TRS.Pub.Framework.Interface.Enums
{
    /// <summary>
    /// Define the available view modes.
    /// </summary>
    public enum ViewMode
    {
        /// <summary>
        /// Default view (Hierarchical List).
        /// </summary>
        Default = 0,

        /// <summary>
        /// Flat View (ListView).
        /// </summary>
        FlatView = 1,

        /// <summary>
        /// Documents View (the nodes grouped by their document).
        /// </summary>
        ByDocument = 2,

        /// <summary>
        /// The web browser's modes: editing a publication, administering a template, every node
        /// expanded, the volumes view (its volume nodes have no ID), and none.
        /// </summary>
        EDITOR = 3,
        Admin = 4,
        ExpandAll = 5,
        Restricted = 6,
        None = 7
    }
}
