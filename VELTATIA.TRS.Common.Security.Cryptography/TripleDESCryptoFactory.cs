/*
 * Builds a TripleDesEncode for a value, passing the key on only when it is non-empty and otherwise
 * using the keyless constructor.
 */
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  public class TripleDESCryptoFactory : CryptographyFactory
  {
    public override IEncodeString Create(string value, bool isEncrypted, string key = "")
    {
      return string.IsNullOrEmpty(key) ? new TripleDesEncode(value, isEncrypted) : new TripleDesEncode(value, isEncrypted, key);
    }
  }
}
