namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// What the client did with a parameter of a formatted attribute; Deleted parameters are
    /// dropped when the formula is saved.
    /// </summary>
    public enum FormatParameterState
    {
        Unchanged = 0,
        Added = 1,
        Deleted = 2
    }
}
