/*
 * Declares a credential: a user name, a domain, an encrypted password string and a read-only
 * validity flag.
 */
namespace VELTATIA.TRS.Common.Configuration.Interface
{
    public interface ICredential
    {
        string UserName { get; set; }

        string EncryptedPassword { get; set; }

        string Domain { get; set; }

        bool IsValid { get; }
    }
}
