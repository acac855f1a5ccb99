namespace VELTATIA.TRS.Common.Security.Cryptography
{
  /// <summary>
  /// The DESCrypto spelling of DES; builds the same encoder as DESCryptoFactory.
  /// </summary>
  public class DESCryptoCryptoFactory : DESCryptoFactory
  {
  }
}
