using System;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  /// <summary>
  /// DoubleIndirection is the product's own scheme, whose workings are not known here; asking for it fails
  /// rather than returning text that was not encrypted that way.
  /// </summary>
  public class DoubleIndirectionCryptoFactory : CryptographyFactory
  {
    public override IEncodeString Create(string value, bool isEncrypted, string key = "")
    {
      throw new NotSupportedException("The DoubleIndirection cryptography algorithm is not available.");
    }
  }
}
