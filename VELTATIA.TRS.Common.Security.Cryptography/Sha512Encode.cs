using System;
using System.Security.Cryptography;
using System.Text;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  /// <summary>
  /// A one-way HMAC-SHA512 of the text under the key, as Base64. It cannot be decoded: two values
  /// are compared by their encrypted forms.
  /// </summary>
  [Serializable]
  public class Sha512Encode : AbstractEncodableString, IEncodeString
  {
    public Sha512Encode(string value, bool isEncrypted)
      : base(value, isEncrypted, PublicKey)
    {
    }

    public Sha512Encode(string value, bool isEncrypted, string key)
      : base(value, isEncrypted, key)
    {
    }

    public override CryptographyAlgorithm Algorithm => CryptographyAlgorithm.Sha512;

    public override bool CanDecode => false;

    protected override string Encrypt(string src, string key)
    {
      if (src == null) return null;

      using (var hmac = new HMACSHA512(Encoding.UTF8.GetBytes(key ?? string.Empty)))
      {
        return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(src)));
      }
    }

    protected override string Decrypt(string src, string key)
    {
      throw new NotSupportedException("A SHA-512 hash cannot be decoded.");
    }
  }
}
