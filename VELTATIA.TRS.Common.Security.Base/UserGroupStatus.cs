using System;

namespace VELTATIA.TRS.Common.Security.Base
{
    /// <summary>
    /// Bit of the Status column of a user or group row that marks it disabled (deactivated).
    /// </summary>
    [Flags]
    public enum UserGroupStatus
    {
        Disabled = 256
    }
}
