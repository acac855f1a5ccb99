namespace VELTATIA.TRS.Common.Security.Cryptography
{
  /// <summary>
  /// The AesCryptographyAlgorithm spelling of AES; builds the same encoder as AESCryptoFactory.
  /// </summary>
  public class AesCryptographyAlgorithmCryptoFactory : AESCryptoFactory
  {
  }
}
