/*
 * Builds a Sha512Encode for a value; only a non-empty key reaches the three-argument constructor,
 * otherwise the two-argument one is used.
 */
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  public class Sha512CryptoFactory : CryptographyFactory
  {
    public override IEncodeString Create(string value, bool isEncrypted, string key = "")
    {
      return string.IsNullOrEmpty(key) ? new Sha512Encode(value, isEncrypted) : new Sha512Encode(value, isEncrypted, key);
    }
  }
}
