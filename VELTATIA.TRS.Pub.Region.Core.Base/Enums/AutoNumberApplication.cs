namespace VELTATIA.TRS.Pub.Region.Core.Base.Enums
{
    /// <summary>
    /// Enumeration to denote to which nodes to apply the autonumbering
    /// </summary>
    public enum AutoNumberApplication
    {
        EntirePublication,
        /// <summary>
        /// Applies numbering to the selected nodes and all their descendants.
        /// </summary>
        SelectedNodesAndAllChildren,
        /// <summary>
        /// Numbers the selected nodes only, treated as one level.
        /// </summary>
        SelectedNodesOnlyAsOneLevel,
        /// <summary>
        /// Numbers no node.
        /// </summary>
        None,
        /// <summary>
        /// The whole publication, as the API's autonumber model names EntirePublication.
        /// </summary>
        Publication = EntirePublication
    }
}
