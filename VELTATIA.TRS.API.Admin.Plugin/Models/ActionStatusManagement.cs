namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// meaning action between client and server.
    /// </summary>
    public enum ActionStatusManagement
    {
        NoAction = 0,
        Add = 1,
        Modified = 2,
        Delete = 3

    }

    /// <summary>
    /// meaning how to check right of filter ECTD or AttrType
    /// </summary>
    public enum AdminEctdAccessFilterTypeEnum
    {
        /// <summary>
        /// These values start at 1, so 0 is not a valid filter type.
        /// </summary>
        ApplicationNameFilter = 1,
        RegionFilter = 2,
        StatusFilter = 3,
        PrivilegeFilter = 4
    }
    /// <summary>
    /// Allow action for check privilege status
    /// allowAll = RW
    /// notAllow = R
    /// </summary>
    public enum AllowActionStatusManagementType
    {
        AllowAll = 0, // RW
        NotAllow = 1, // R
        /// <summary>
        /// AllowModified has no read or write note, unlike the two values above it.
        /// </summary>
        AllowModified = 2

    }

}
