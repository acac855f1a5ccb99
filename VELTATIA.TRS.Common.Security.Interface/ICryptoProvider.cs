/*
 * Contract that pairs Encrypt and Decrypt for both byte arrays and strings.
 */
namespace VELTATIA.TRS.Common.Security.Interface
{
    public interface ICryptoProvider
    {
        byte[] Encrypt(byte[] plaintext);

        byte[] Decrypt(byte[] ciphertext);

        string Encrypt(string plaintext);

        string Decrypt(string ciphertext);
    }
}
