/*
 * Stores a string as AES ciphertext in one underscore-joined text of five parts: HMAC, HMAC salt,
 * key salt, IV and data. Encrypt builds the parts through AesCrypto. Decrypt splits them back,
 * rebuilds AesSha1EncryptedData and lets AesCrypto verify and decrypt it.
 */
using System;
using System.Text;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  public class AesEncode : AbstractEncodableString, IEncodeString
  {
    public AesEncode(string value, bool isEncrypted)
               : base(value, isEncrypted, PublicKey)
    {
    }

    public AesEncode(string value, bool isEncrypted, string key)
      : base(value, isEncrypted, key)
    {
    }

    public override CryptographyAlgorithm Algorithm => CryptographyAlgorithm.AES;

    protected override string Encrypt(string plainText, string key)
    {
      string data = string.Empty;
      // Null or empty plaintext is stored as an empty string, which Decrypt later turns into null.
      if (string.IsNullOrEmpty(plainText)) return data;

      byte[] input = Encoding.UTF8.GetBytes(plainText);
      var aesCrypto = new AesCrypto();
      var encryptedData = aesCrypto.EncryptAes(input, key);
      if (encryptedData != null)
      {
        data = string.Format("{0}_{1}_{2}_{3}_{4}"
          , encryptedData.HmacString
          , encryptedData.HmacSaltString
          , encryptedData.KeySaltString
          , encryptedData.IvString
          , encryptedData.DataString);
      }

      return data;
    }

    protected override string Decrypt(string message, string key)
    {
      if (string.IsNullOrEmpty(message)) return null;

      string[] part = message.Split('_');
      // An underscore inside any part changes the count, so such text decodes to null. Exceptions
      // that DecryptAes throws for malformed or tampered data are caught by DecryptValue.
      if (part.Length != 5) return null;

      var encryptedData = new AesSha1EncryptedData()
      {
        HmacString = part[0],
        HmacSaltString = part[1],
        KeySaltString = part[2],
        IvString = part[3],
        DataString = part[4]
      };
      var aesCrypto = new AesCrypto();

      return Encoding.UTF8.GetString(aesCrypto.DecryptAes(encryptedData, key));
    }
  }
}
