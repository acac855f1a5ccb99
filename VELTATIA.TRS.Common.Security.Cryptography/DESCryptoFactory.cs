/*
 * Builds a DesEncode for a value, using the keyed constructor only when the key is neither null
 * nor empty, and the two-argument one otherwise.
 */
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  public class DESCryptoFactory : CryptographyFactory
  {
    public override IEncodeString Create(string value, bool isEncrypted, string key = "")
    {
      return string.IsNullOrEmpty(key) ? new DesEncode(value, isEncrypted) : new DesEncode(value, isEncrypted, key);
    }
  }
}
