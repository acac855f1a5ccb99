/*
 * Creates AES-backed encodable strings; a null or empty key selects the two-argument AesEncode
 * constructor, which uses the configured public key.
 */
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  public class AESCryptoFactory : CryptographyFactory
  {
    public override IEncodeString Create(string value, bool isEncrypted, string key = "")
    {
      return string.IsNullOrEmpty(key) ? new AesEncode(value, isEncrypted) : new AesEncode(value, isEncrypted, key);
    }
  }
}
