/*
 * Builds a RijndaelEncode for a value; a null or empty key selects the constructor that passes the
 * inherited PublicKey.
 */
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  public class RijndaelCryptoFactory : CryptographyFactory
  {
    public override IEncodeString Create(string value, bool isEncrypted, string key = "")
    {
      return string.IsNullOrEmpty(key) ? new RijndaelEncode(value, isEncrypted) : new RijndaelEncode(value, isEncrypted, key);
    }
  }
}
