namespace VELTATIA.TRS.API.Core.Enums {
    /// <summary>
    /// Values available in the web app when requesting an action from MFA.
    /// </summary>
    public enum MFARequestType
    {
        /// <summary>
        /// Used when we just want to verify an MFA code of a user
        /// </summary>
        Verify = 0,
        /// <summary>
        /// What to use the first time a new user log on and need to register an authenticator device
        /// </summary>
        GetInfo = 1,
        /// <summary>
        /// Used when processing a verification code to register an authenticator device
        /// </summary>
        Register = 2,
        /// <summary>
        /// Used to remove the current code for a user
        /// </summary>
        Remove = 3,
        /// <summary>
        /// Used to register a new authenticator key for a user who already has MFA enabled
        /// </summary>
        Reregister = 4,
        /// <summary>
        /// A command to let the user bypass and reset their MFA
        /// </summary>
        GrantBypass = 5

    }

    /// <summary>
    /// Standard results an MFA controller returns back.
    /// </summary>
    public enum MFAResultType
    {
        /// <summary>
        /// Succeeded means the code was accepted, and before login it also means the session was
        /// opened.
        /// </summary>
        Succeeded = 0,
        Failed = 1,
        Unauthorized = 2,
        /// <summary>
        /// The submitted code was rejected; before login this also counts as a failed logon
        /// attempt.
        /// </summary>
        InvalidTOTP = 3,
        /// <summary>
        /// Not produced by MFABusiness itself.
        /// </summary>
        IpBlock = 4,
        Unknown = 5
    }

}
