namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Object types of the extended access entries kept per submission in the ACL bitmap table.
    /// </summary>
    public enum ExtendedPermissionEnum
    {
        Private,
        Managed
    }
}
