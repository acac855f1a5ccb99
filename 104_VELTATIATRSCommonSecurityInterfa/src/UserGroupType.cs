namespace VELTATIA.TRS.Common.Security.Interface
{
    /// <summary>
    /// The kind of thing an administration request is about: a user, a user group, or the
    /// configuration settings kept in files or in the database. The NeeS plugin names the user
    /// kind SecuType.
    /// </summary>
    public enum UserGroupType
    {
        User,
        Group,
        Configurations,
        DatabaseConfigurations,
        SecuType
    }
}
