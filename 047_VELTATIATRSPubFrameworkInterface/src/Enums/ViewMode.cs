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
        ByDocument = 2
    }
}
