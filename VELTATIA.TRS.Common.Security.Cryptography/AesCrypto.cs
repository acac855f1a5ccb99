/*
 * Encrypts with AES under a password and protects the result with an HMAC-SHA1 tag. EncryptAes
 * draws fresh random salts and an IV, derives separate AES and HMAC keys from the same password
 * with Rfc2898DeriveBytes, encrypts, and tags the Base64 IV plus the Base64 ciphertext; all five
 * pieces travel in AesSha1EncryptedData. DecryptAes checks the piece sizes, rederives the HMAC key
 * and verifies the tag before it derives the AES key and decrypts. The iteration count is read
 * from configuration once per instance, and encryption and decryption must see the same count.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using VELTATIA.TRS.Common.Configuration.AppSetting;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  public sealed class AesCrypto
  {
    private const int KeySize = 256;
    private const int HmacSize = 256;
    private const int IvSize = 128;
    private const int HmacSha1Length = 20;
    private const int AesBlockSize = 16;
    /// <summary>
    /// Used when the configured count is zero or negative. Changing the effective count changes
    /// both derived keys, so values encrypted under the old count fail verification.
    /// </summary>
    private const int DefaultIteration = 10_000;
    private readonly int iteration;

    public AesCrypto()
    {
      var configIteration = AppSetting.CryptographyIteration;
      iteration = configIteration > 0 ? configIteration : DefaultIteration;
    }

    public AesSha1EncryptedData EncryptAes(byte[] input, string key)
    {
      // Gives a 32-byte key salt, a 32-byte HMAC salt and a 16-byte IV; ValidateEncryptedData
      // insists on exactly these lengths.
      byte[] keySalt = new byte[KeySize / 8];
      byte[] hmacSalt = new byte[HmacSize / 8];
      byte[] iv = new byte[IvSize / 8];

      using (var crypto = RandomNumberGenerator.Create())
      {
        crypto.GetBytes(keySalt);
        crypto.GetBytes(hmacSalt);
        crypto.GetBytes(iv);
      }

      // Separate salts give independent AES and HMAC keys from one password.
      var keyValueBytes = new Rfc2898DeriveBytes(key, keySalt, iteration);
      var aesKey = keyValueBytes.GetBytes(KeySize / 8);

      Rfc2898DeriveBytes hmacKeyBytes = new Rfc2898DeriveBytes(key, hmacSalt, iteration);
      var hmacKey = hmacKeyBytes.GetBytes(HmacSize / 8);

      var encrypted = EncryptAes(input, aesKey, iv);

      HMACSHA1 hmac = new HMACSHA1(hmacKey);
      // The tag covers this text form, not the raw bytes, so VerifyIntegrityOfData must rebuild
      // exactly this string from IvString and DataString.
      string ivDataString = Convert.ToBase64String(iv) + Convert.ToBase64String(encrypted);
      var hmacValue = hmac.ComputeHash(Encoding.UTF8.GetBytes(ivDataString));

      AesSha1EncryptedData aes_encrypted = new AesSha1EncryptedData()
      {
        Data = encrypted,
        Hmac = hmacValue,
        IV = iv,
        HmacSalt = hmacSalt,
        KeySalt = keySalt
      };

      return aes_encrypted;
    }

    public byte[] DecryptAes(AesSha1EncryptedData encryptedData, string key)
    {
      if (!ValidateEncryptedData(encryptedData))
        throw new CryptographicException("The encrypted data is not valid.");

      var hmacKey = new Rfc2898DeriveBytes(key, encryptedData.HmacSalt, iteration)?.GetBytes(HmacSize / 8);

      // The tag is checked before the AES key is derived, so a wrong password or an altered piece
      // throws here instead of producing plaintext.
      if (!VerifyIntegrityOfData(hmacKey, encryptedData))
        throw new CryptographicException("The encrypted data was tampered.");

      Rfc2898DeriveBytes keyValueBytes = new Rfc2898DeriveBytes(key, encryptedData.KeySalt, iteration);
      var aesKey = keyValueBytes.GetBytes(KeySize / 8);
      var decryptedData = DecryptAes(encryptedData.Data, aesKey, encryptedData.IV);

      return decryptedData;
    }

    private byte[] EncryptAes(byte[] input, byte[] key, byte[] iv)
    {
      byte[] encrypted = null;

      using (AesManaged aesAlg = new AesManaged())
      {
        using (MemoryStream msEncrypt = new MemoryStream())
        {
          using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, aesAlg.CreateEncryptor(key, iv), CryptoStreamMode.Write))
          {
            csEncrypt.Write(input, 0, input.Count());
            // FlushFinalBlock writes the last padded block, so reading the MemoryStream before it
            // would drop that block; a 5-byte input yields 16 bytes only after this call.
            csEncrypt.FlushFinalBlock();
            encrypted = msEncrypt.ToArray();
            csEncrypt.Close();
          }
          msEncrypt.Close();
        }
      }

      return encrypted;
    }

    private byte[] DecryptAes(byte[] input, byte[] key, byte[] iv)
    {
      byte[] decrypted = null;

      using (AesManaged aesAlg = new AesManaged())
      {
        using (MemoryStream msDecrypt = new MemoryStream(input))
        {
          using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, aesAlg.CreateDecryptor(key, iv), CryptoStreamMode.Read))
          {
            // The plaintext is read back through a StreamReader and re-encoded as UTF-8, so the
            // bytes match the original when it was UTF-8 text, as AesEncode supplies.
            decrypted = Encoding.UTF8.GetBytes(new StreamReader(csDecrypt).ReadToEnd());
            csDecrypt.Close();
          }
        }
      }

      return decrypted;
    }

    private bool ValidateEncryptedData(AesSha1EncryptedData encryptedData)
    {
      if (encryptedData == null) return false;
      if (encryptedData.Hmac == null || encryptedData.Hmac.Length != HmacSha1Length) return false;
      if (encryptedData.HmacSalt == null || encryptedData.HmacSalt.Length != (HmacSize / 8)) return false;
      if (encryptedData.IV == null || encryptedData.IV.Length != AesBlockSize) return false;
      if (encryptedData.KeySalt == null || encryptedData.KeySalt.Length != (KeySize / 8)) return false;
      // Padded ciphertext is at least one 16-byte block long.
      if (encryptedData.Data == null || encryptedData.Data.Length < AesBlockSize) return false;

      return true;
    }

    private bool VerifyIntegrityOfData(byte[] hmacKey, AesSha1EncryptedData encryptedData)
    {
      if (hmacKey == null)
        return false;

      var ivDataString = encryptedData.IvString + encryptedData.DataString;
      var hmac = new HMACSHA1(hmacKey);

      byte[] hashIvData = hmac.ComputeHash(Encoding.UTF8.GetBytes(ivDataString));
      if (!BytesAreEqual(hashIvData, encryptedData.Hmac)) return false;

      return true;
    }

    private bool BytesAreEqual(byte[] array1, byte[] array2)
    {
      if (array1 == null || array2 == null || array1.Length != array2.Length) return false;
      if (array1.Length == 0) return true;

      for (int i = 0; i < array1.Length; i++)
      {
        if (array1[i] != array2[i]) return false;
      }

      return true;
    }
  }
}
