namespace VELTATIA.TRS.Common.Security.Cryptography
{
  /// <summary>
  /// The AES256 spelling of AES; builds the same encoder as AESCryptoFactory.
  /// </summary>
  public class AES256CryptoFactory : AESCryptoFactory
  {
  }
}
