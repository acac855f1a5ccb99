/*
 * Pass-through encoder: Encrypt and Decrypt return their input unchanged, so the key has no effect
 * on the result, whether it was passed in or is the inherited PublicKey.
 */
using System;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  /// <summary>
  /// No encryption: the stored value is the text itself.
  /// </summary>
  [Serializable]
  public class NoneEncode : AbstractEncodableString, IEncodeString
  {
    public NoneEncode(string value, bool isEncrypted)
      : base(value, isEncrypted, PublicKey)
    {
    }

    public NoneEncode(string value, bool isEncrypted, string key)
      : base(value, isEncrypted, key)
    {
    }

    /// <summary>
    /// None tells callers that stored values of this type are the plain text itself.
    /// </summary>
    public override CryptographyAlgorithm Algorithm => CryptographyAlgorithm.None;

    protected override string Encrypt(string src, string key)
    {
      return src;
    }

    protected override string Decrypt(string src, string key)
    {
      return src;
    }
  }
}
