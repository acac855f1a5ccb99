/*
 * Builds an RsaEncode for a value, choosing the keyed constructor only when the key argument is
 * neither null nor empty.
 */
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  public class RSACryptoFactory : CryptographyFactory
  {
    public override IEncodeString Create(string value, bool isEncrypted, string key = "")
    {
      return string.IsNullOrEmpty(key) ? new RsaEncode(value, isEncrypted) : new RsaEncode(value, isEncrypted, key);
    }
  }
}
