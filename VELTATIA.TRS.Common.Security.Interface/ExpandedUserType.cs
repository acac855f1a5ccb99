namespace VELTATIA.TRS.Common.Security.Interface
{
    /// <summary>
    /// Type column of a user/group row; numbered as the user and group object types.
    /// </summary>
    public enum ExpandedUserType
    {
        USER = 1,
        GROUP = 2
    }
}
