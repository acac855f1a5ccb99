/*
 * Stores a string as Base64 DES ciphertext produced by DesCrypto, using either a supplied key or
 * the shared PublicKey. Encrypt turns null or empty text into a null stored value. Decrypt returns
 * null for input rejected by IsBase64String, so that input never reaches Convert.FromBase64String.
 */
using System;
using System.Text;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  [Serializable]
  public class DesEncode : AbstractEncodableString, IEncodeString
  {
    public DesEncode(string value, bool isEncrypted)
               : base(value, isEncrypted, PublicKey)
    {
    }

    public DesEncode(string value, bool isEncrypted, string key)
      : base(value, isEncrypted, key)
    {
    }

    public override CryptographyAlgorithm Algorithm => CryptographyAlgorithm.DES;

    protected override string Decrypt(string src, string key)
    {
      if (!src.IsBase64String()) return null;

      byte[] decoded = Convert.FromBase64String(src);
      // Must decode with UTF-8 to match the encoding used in Encrypt.
      return System.Text.Encoding.UTF8.GetString(new DesCrypto().DecryptDes(decoded, key));
    }

    protected override string Encrypt(string src, string key)
    {
      if (string.IsNullOrEmpty(src)) return null;

      var userEncrypt = new DesCrypto().EncryptDes(System.Text.Encoding.UTF8.GetBytes(src), key);
      return Convert.ToBase64String(userEncrypt);
    }
  }
}
