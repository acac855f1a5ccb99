/*
 * Holds a user's name, user key, first name and email, all set through the only constructor; the
 * setters stay public.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class ForgotPasswordUserModel
    {
        public ForgotPasswordUserModel(string Username, long UserKey, string Firstname, string Email)
        {
            this.Username = Username;
            this.UserKey = UserKey;
            this.Firstname = Firstname;
            this.Email = Email;
        }

        public string Username { get; set; }

        public long UserKey { get; set; }

        public string Firstname { get; set; }

        public string Email { get; set; }
    }
}
