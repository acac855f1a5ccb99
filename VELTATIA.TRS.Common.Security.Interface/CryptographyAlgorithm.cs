namespace VELTATIA.TRS.Common.Security.Interface
{
    /// <summary>
    /// Algorithms CryptographyProvider builds encoders for; each name has a "<Name>CryptoFactory"
    /// beside CryptographyProvider. Callers spell some algorithms more than one way (DES, Des,
    /// DESCrypto; TripleDES, TripleDes, tripleDES; AES, AES256, AesCryptographyAlgorithm): each
    /// spelling is its own member with its own factory, and the spellings of one algorithm build
    /// the same encoder.
    /// </summary>
    public enum CryptographyAlgorithm
    {
        AES,
        DES,
        None,
        Des,
        DESCrypto,
        TripleDES,
        TripleDes,
        tripleDES,
        AES256,
        AesCryptographyAlgorithm,
        Rijndael,
        RSA,
        Sha512,
        OriginalHashCrypto,
        DoubleIndirection,
        ENCODEDX
    }
}
