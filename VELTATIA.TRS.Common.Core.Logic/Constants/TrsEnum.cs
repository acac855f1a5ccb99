namespace VELTATIA.TRS.Common.Core.Logic.Constants
{
    /// <summary>
    /// Whom a notification is addressed to (its AccessType): nobody in particular, one user, or
    /// every member of a user group.
    /// </summary>
    public enum TrsEnum : long
    {
        None = 0,
        User = 1,
        UserGroup = 2
    }
}
