/*
 * Abstract factory that turns a value into an IEncodeString for one algorithm.
 */
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  public abstract class CryptographyFactory
  {
    public abstract IEncodeString Create(string value, bool isEncrypted, string key = "");
  }
}
