namespace VELTATIA.TRS.Common.Data.Domain
{
    /// <summary>
    /// What a VELVOVO_USERGROUP row is, the number in its Type column: numbered as the security
    /// object types (a user is 1, a group 2).
    /// </summary>
    public enum VelvovoUsergroupType
    {
        User = 1,
        Group = 2
    }
}
