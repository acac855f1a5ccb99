/*
 * Encrypts and decrypts values with TripleDES through SymmetricEncryption, keyed by the given
 * password or the inherited PublicKey. TripleDES.Create keeps its default 192-bit key and 64-bit
 * block, so the derived key is 24 bytes and the IV is 8 bytes.
 */
using System;
using System.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  /// <summary>
  /// Triple DES (168-bit key), keyed by the given password.
  /// </summary>
  [Serializable]
  public class TripleDesEncode : AbstractEncodableString, IEncodeString
  {
    public TripleDesEncode(string value, bool isEncrypted)
      : base(value, isEncrypted, PublicKey)
    {
    }

    public TripleDesEncode(string value, bool isEncrypted, string key)
      : base(value, isEncrypted, key)
    {
    }

    public override CryptographyAlgorithm Algorithm => CryptographyAlgorithm.TripleDES;

    protected override string Encrypt(string src, string key)
    {
      return SymmetricEncryption.Encrypt(() => TripleDES.Create(), src, key);
    }

    protected override string Decrypt(string src, string key)
    {
      return SymmetricEncryption.Decrypt(() => TripleDES.Create(), src, key);
    }
  }
}
