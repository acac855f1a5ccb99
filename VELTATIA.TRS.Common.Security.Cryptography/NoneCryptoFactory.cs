/*
 * Builds a NoneEncode for a value; a null or empty key picks the constructor that passes the
 * inherited PublicKey instead.
 */
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  public class NoneCryptoFactory : CryptographyFactory
  {
    public override IEncodeString Create(string value, bool isEncrypted, string key = "")
    {
      return string.IsNullOrEmpty(key) ? new NoneEncode(value, isEncrypted) : new NoneEncode(value, isEncrypted, key);
    }
  }
}
