namespace VELTATIA.TRS.Common.Security.Interface
{
    /// <summary>
    /// Algorithms CryptographyProvider builds encoders for; each name has a "<Name>CryptoFactory"
    /// beside CryptographyProvider.
    /// </summary>
    public enum CryptographyAlgorithm
    {
        AES,
        DES
    }
}
