namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums
{
    /// <summary>
    /// Used to determine if a 
    /// </summary>
    public enum IsOmittedFlags
    {
        /// <summary>
        /// Globally means the entry is omitted across the whole publication, not just in one table.
        /// </summary>
        Globally,
        Yes,
        No,
        NotSet,
        // The table entries' names of the same values: omitted with its children is omitted
        // globally, omitted without them is omitted itself only.
        NotOmitted = No,
        OmittedWithChildren = Globally,
        OmittedWithoutChildren = Yes,
        True = Yes,
        False = No,
        // The web table entry model's names: omitted itself only, and omitted with none of its
        // children left in.
        OmitSelf = OmittedWithoutChildren,
        None = OmittedWithChildren
    }
}
