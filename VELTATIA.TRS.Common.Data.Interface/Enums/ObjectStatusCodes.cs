using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    /// <summary>
    /// Bits of the Status column of a user or group row. The password and activation bits have
    /// the values the viewer's SecurityStatus gives them.
    /// </summary>
    [Flags]
    public enum ObjectStatusCodes : long
    {
        None = 0,
        ForceChangePassword = 16,
        PasswordNeverExpires = 32,
        MFARequired = 64,
        MFARegistered = 128,
        Activation = 256
    }
}
