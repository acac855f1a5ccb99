using VELTATIA.DRALEVO.Common.Security.Interface;

namespace VELTATIA.DRALEVO.Common.Security.Cryptography
{
  public abstract class CryptographyFactory
  {
    public abstract IEncodeString Create(string value, bool isEncrypted, string key = "");
  }
}
