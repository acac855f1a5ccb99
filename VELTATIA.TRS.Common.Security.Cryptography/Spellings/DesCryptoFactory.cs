namespace VELTATIA.TRS.Common.Security.Cryptography
{
  /// <summary>
  /// The Des spelling of DES; builds the same encoder as DESCryptoFactory.
  /// </summary>
  public class DesCryptoFactory : DESCryptoFactory
  {
  }
}
