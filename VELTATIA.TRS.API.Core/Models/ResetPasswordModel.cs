namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// A new password, with the reset token the user received by mail.
    /// </summary>
    public class ResetPasswordModel
    {
        public string Token { get; set; }
        public string NewPassword { get; set; }
    }
}
