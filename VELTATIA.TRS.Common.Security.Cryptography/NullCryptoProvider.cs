/*
 * Pass-through provider: every Encrypt and Decrypt returns the same array or string it received,
 * so ciphertext equals plaintext.
 */
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  public class NullCryptoProvider : ICryptoProvider
  {
    public virtual byte[] Encrypt(byte[] plaintext)
    {
      return plaintext;
    }

    public virtual byte[] Decrypt(byte[] ciphertext)
    {
      return ciphertext;
    }

    public virtual string Encrypt(string plaintext)
    {
      return plaintext;
    }

    public virtual string Decrypt(string ciphertext)
    {
      return ciphertext;
    }
  }
}
