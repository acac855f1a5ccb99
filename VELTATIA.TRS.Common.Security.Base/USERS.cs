using System;

namespace VELTATIA.TRS.Common.Security.Base
{
    /// <summary>
    /// Bits of the Status column of a user row that sign-in reads and sets; the same bits as
    /// ObjectStatusCodes ForceChangePassword, PasswordNeverExpires and Activation.
    /// </summary>
    [Flags]
    public enum USERS : long
    {
        ChangeOnLogon = 16,
        Exempt = 32,
        Disabled = 256
    }
}
