/*
 * An encoded value's algorithm, decodability flag, and its MD5 and encrypted string forms.
 */
namespace VELTATIA.TRS.Common.Security.Interface
{
    public interface IEncodeString : ICryptographyData
    {
        CryptographyAlgorithm Algorithm { get; }

        bool CanDecode { get; }

        string MD5Value { get; }

        string EncryptValue { get; }
    }
}
