using VELTATIA.DRALEVO.Common.Security.Interface;

namespace VELTATIA.DRALEVO.Common.Security.Cryptography
{
  public class AESCryptoFactory : CryptographyFactory
  {
    public override IEncodeString Create(string value, bool isEncrypted, string key = "")
    {
      return string.IsNullOrEmpty(key) ? new AesEncode(value, isEncrypted) : new AesEncode(value, isEncrypted, key);
    }
  }
}
