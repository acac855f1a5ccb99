namespace VELTATIA.TRS.Common.Core.Logic.Base
{
    /// <summary>
    /// The kind of a row of the user and group table, as its Type column holds it.
    /// </summary>
    public enum UserCategory
    {
        User = 1,
        UserGroup = 2
    }
}
