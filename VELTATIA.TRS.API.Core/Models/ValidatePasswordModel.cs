namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// A password (as the client encrypts it) to check against the password settings for a user.
    /// </summary>
    public class ValidatePasswordModel
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
