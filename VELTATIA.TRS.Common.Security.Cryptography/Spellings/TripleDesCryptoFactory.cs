namespace VELTATIA.TRS.Common.Security.Cryptography
{
  /// <summary>
  /// The TripleDes spelling of Triple DES; builds the same encoder as TripleDESCryptoFactory.
  /// </summary>
  public class TripleDesCryptoFactory : TripleDESCryptoFactory
  {
  }
}
