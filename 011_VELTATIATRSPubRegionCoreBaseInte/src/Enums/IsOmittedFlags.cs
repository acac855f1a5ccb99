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
        NotSet
    }
}
