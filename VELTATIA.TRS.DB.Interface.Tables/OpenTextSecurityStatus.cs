namespace VELTATIA.TRS.DB.Interface.Tables
{
    /// <summary> Status of a user row (velvovo_usergroup.Status) as the ACL queries read it. </summary>
    public enum OpenTextSecurityStatus : long
    {
        /// <summary> Disabled: the activation bit (ObjectStatusCodes.Activation) alone.</summary>
        UserDisabled = 256
    }
}
