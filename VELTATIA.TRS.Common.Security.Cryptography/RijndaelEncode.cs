/*
 * Encrypts and decrypts values with AES through SymmetricEncryption, which derives the real key
 * from the password. Both directions build their cipher with CreateRijndael, so the key and block
 * sizes always match between them.
 */
using System;
using System.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  /// <summary>
  /// Rijndael with a 256-bit key and 128-bit blocks (AES), keyed by the given password.
  /// </summary>
  [Serializable]
  public class RijndaelEncode : AbstractEncodableString, IEncodeString
  {
    public RijndaelEncode(string value, bool isEncrypted)
      : base(value, isEncrypted, PublicKey)
    {
    }

    public RijndaelEncode(string value, bool isEncrypted, string key)
      : base(value, isEncrypted, key)
    {
    }

    public override CryptographyAlgorithm Algorithm => CryptographyAlgorithm.Rijndael;

    protected override string Encrypt(string src, string key)
    {
      return SymmetricEncryption.Encrypt(() => CreateRijndael(), src, key);
    }

    protected override string Decrypt(string src, string key)
    {
      return SymmetricEncryption.Decrypt(() => CreateRijndael(), src, key);
    }

    private static SymmetricAlgorithm CreateRijndael()
    {
      var aes = Aes.Create();
      // With KeySize 256, SymmetricEncryption derives a 32-byte key (256 / 8). Decrypt takes its
      // key length from this setting, so changing it stops earlier values from decrypting.
      aes.KeySize = 256;
      return aes;
    }
  }
}
