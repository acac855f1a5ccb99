namespace VELTATIA.TRS.ISM.Admin.Interface.Enums
{
    /// <summary>
    /// What a user or group holds on one object of the access panels: a region, application or
    /// sequence of the eCTD panel (Inherit, None, Allow, Deny) or a publication of the Publisher
    /// panel (Denied to Owner). The lists offer them by number, -3 standing for "All".
    /// </summary>
    public enum ItemPrivilege
    {
        /// <summary>
        /// No entry of its own: the object follows the object above it.
        /// </summary>
        Inherit = -2,
        /// <summary>
        /// Nothing reaches the object.
        /// </summary>
        None = -1,
        Denied = 0,
        NotSet = 1,
        Browse = 2,
        Modify = 3,
        Allow = 4,
        Deny = 6,
        Create = 7,
        Owner = 8
    }
}
