namespace VELTATIA.TRS.Common.Security.Interface
{
    public interface IEncodeString
    {
        CryptographyAlgorithm Algorithm { get; }

        bool CanDecode { get; }

        string MD5Value { get; }

        string DecryptValue { get; }

        string EncryptValue { get; }
    }
}
