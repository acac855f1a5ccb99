/*
 * Domain and user name are plain strings, while the password is held as an IEncryptedString.
 */
namespace VELTATIA.TRS.Common.Security.Interface
{
    public interface ISecureCredential
    {
        string Domain { get; set; }

        string UserName { get; set; }

        IEncryptedString Password { get; set; }
    }
}
