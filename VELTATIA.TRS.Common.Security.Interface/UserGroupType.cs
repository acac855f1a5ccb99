namespace VELTATIA.TRS.Common.Security.Interface
{
    /// <summary>
    /// The kind of thing an administration request is about: a user, a user group, or the
    /// configuration settings kept in files or in the database. The NeeS plugin names the user
    /// kind SecuType. Numbered as the Type column of the user and group table (a user is 1, a
    /// group 2), which the administration pages send as adminType.
    /// </summary>
    public enum UserGroupType
    {
        User = 1,
        Group,
        Configurations,
        DatabaseConfigurations,
        SecuType = User
    }
}
