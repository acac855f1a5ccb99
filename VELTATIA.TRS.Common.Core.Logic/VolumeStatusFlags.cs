using System;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Bits of a volume's stored status (its IsLocked column).
    /// </summary>
    [Flags]
    public enum VolumeStatusFlags
    {
        IsLocked = 1,
        IsGrouped = 2,
        IsUserCreated = 4
    }
}
