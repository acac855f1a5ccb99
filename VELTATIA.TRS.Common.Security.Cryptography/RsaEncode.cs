using System;
using System.Security.Cryptography;
using System.Text;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  /// <summary>
  /// RSA with PKCS#1 v1.5 padding. The key is an RSA key as XML (RSAKeyValue) or PEM; encrypting
  /// needs its public part, decrypting its private part. The cipher text is Base64.
  /// </summary>
  [Serializable]
  public class RsaEncode : AbstractEncodableString, IEncodeString
  {
    public RsaEncode(string value, bool isEncrypted)
      : base(value, isEncrypted, PublicKey)
    {
    }

    public RsaEncode(string value, bool isEncrypted, string key)
      : base(value, isEncrypted, key)
    {
    }

    public override CryptographyAlgorithm Algorithm => CryptographyAlgorithm.RSA;

    protected override string Encrypt(string src, string key)
    {
      if (string.IsNullOrEmpty(src)) return null;

      using (var rsa = CreateRsa(key))
      {
        return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(src), RSAEncryptionPadding.Pkcs1));
      }
    }

    protected override string Decrypt(string src, string key)
    {
      if (string.IsNullOrEmpty(src)) return null;

      using (var rsa = CreateRsa(key))
      {
        return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(src), RSAEncryptionPadding.Pkcs1));
      }
    }

    private static RSA CreateRsa(string key)
    {
      var rsa = RSA.Create();
      string trimmed = key?.Trim() ?? string.Empty;
      if (trimmed.StartsWith("<"))
      {
        rsa.FromXmlString(trimmed);
      }
      else
      {
        rsa.ImportFromPem(trimmed);
      }
      return rsa;
    }
  }
}
