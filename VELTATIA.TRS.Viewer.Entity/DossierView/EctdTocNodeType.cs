namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    /// <summary>
    /// Define the ecd node type.
    /// </summary>
    public enum EctdTocNodeType
    {
        /// <summary>
        /// Explicit codes keep stored table-of-contents node kinds stable when members are
        /// reordered.
        /// </summary>
        Elneren = 0,
        Description = 1,
        Label = 2,
        FileTag = 3,
        SiteId = 4,
        SectionTitle = 7,
        SiteTag = 8,
        StudyTitle = 9,
        leaf = 10,
        Leaf = 11
    }
}
