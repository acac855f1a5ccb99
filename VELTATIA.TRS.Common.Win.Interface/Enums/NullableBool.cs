namespace VELTATIA.TRS.Common.Win.Interface.Enums
{
    /// <summary>
    /// A three-state flag for settings read once: not yet known, true or false.
    /// </summary>
    public enum NullableBool
    {
        Unknown = 0,
        True = 1,
        False = 2,
        NULL = Unknown,
        TRUE = True,
        FALSE = False
    }
}
