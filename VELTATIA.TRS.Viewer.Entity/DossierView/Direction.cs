namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    /// <summary>
    /// Define the direction of document.
    /// </summary>
    public enum Direction
    {
        /// <summary>
        /// Previous document in section
        /// </summary>
        Pre = 0,

        /// <summary>
        /// Next document in section
        /// </summary>
        Next = 1
    }
}
