namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// The names shown to a user who opens a password reset link.
    /// </summary>
    public class ResetPasswordUserInfo
    {
        public string Username { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
    }
}
