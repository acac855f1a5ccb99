using System;

namespace VELTATIA.TRS.Viewer.UserManagement.Entity
{
    /// <summary>
    /// ISM administration privileges the viewer checks, stored as bit flags in one long.
    /// </summary>
    [Serializable]
    [Flags]
    public enum VELVOVOAdminPrivileges : long
    {
        None = 0,
        CreateRFM = 1L << 0,
        ViewPasswordSettings = 1L << 1,
    }
}
