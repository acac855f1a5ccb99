namespace VELTATIA.TRS.Common.Security.Cryptography
{
  /// <summary>
  /// The tripleDES spelling of Triple DES; builds the same encoder as TripleDESCryptoFactory.
  /// </summary>
  public class tripleDESCryptoFactory : TripleDESCryptoFactory
  {
  }
}
