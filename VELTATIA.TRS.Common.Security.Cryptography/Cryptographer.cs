/*
 * Offers two separate groups of operations. EncryptPlainString and DecryptEncodedString run
 * Rijndael in CBC mode with a fixed IV and a key that PasswordDeriveBytes derives from the fixed
 * passPhrase, exchanging ciphertext as Base64. The instance-based Encrypt, Decrypt, Add and Remove
 * go through NullCryptoProvider and NullCryptographySettings, so they return their input unchanged
 * or keep nothing, and the instance name is not consulted.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  public class Cryptographer
  {
    /// <summary>
    /// Public constant: other code can read it, and changing it leaves every string encrypted
    /// before the change unreadable by DecryptEncodedString.
    /// </summary>
    public const string passPhrase = "YOUR_PASS_PHRASE";

    public Cryptographer()
    {
    }
    private const string initVector = "YOUR_INIT_VECTOR";
	private const int keysize = 256;

  public string DecryptEncodedString(string cipherText)
    {
      // The IV must encode to the cipher's 16-byte default block size, or CreateDecryptor throws.
      byte[] initVectorBytes = Encoding.UTF8.GetBytes(initVector);
      byte[] cipherTextBytes = Convert.FromBase64String(cipherText);
      // No salt is used, so the same passphrase always yields the same 32-byte key, which both
      // methods rely on to match.
      PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, null);
      byte[] keyBytes = password.GetBytes(keysize / 8);
      RijndaelManaged symmetricKey = new RijndaelManaged();
      symmetricKey.Mode = CipherMode.CBC;
      ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);
      MemoryStream memoryStream = new MemoryStream(cipherTextBytes);
      CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
      // Plaintext is never longer than its padded ciphertext, so a buffer of the ciphertext's
      // length is large enough; only decryptedByteCount bytes are decoded.
      byte[] plainTextBytes = new byte[cipherTextBytes.Length];
      int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
      memoryStream.Close();
      cryptoStream.Close();
      return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
    }

    public string EncryptPlainString(string plainText)
    {
      byte[] initVectorBytes = Encoding.UTF8.GetBytes(initVector);
      byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
      PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, null);
      byte[] keyBytes = password.GetBytes(keysize / 8);
      RijndaelManaged symmetricKey = new RijndaelManaged();
      symmetricKey.Mode = CipherMode.CBC;
      ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);
      MemoryStream memoryStream = new MemoryStream();
      CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
      cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
      // FlushFinalBlock must run before ToArray, or the final padded block is missing from the
      // result.
      cryptoStream.FlushFinalBlock();
      byte[] cipherTextBytes = memoryStream.ToArray();
      memoryStream.Close();
      cryptoStream.Close();
      return Convert.ToBase64String(cipherTextBytes);
    }



    public void Add(CryptoProviderData cryptoProviderData)
    {
      if (cryptoProviderData == null)
      {
        return;
      }
      // A new settings object is created on each call, so nothing added here is kept.
      ICryptographySettings settings = new NullCryptographySettings();
      settings.Add(cryptoProviderData);
    }

    public void Remove(CryptoProviderData cryptoProviderData)
    {
      if (cryptoProviderData == null)
      {
        return;
      }
      ICryptographySettings settings = new NullCryptographySettings();
      settings.Remove(cryptoProviderData);
    }

    public string Encrypt(string instance, string plaintext)
    {
      ICryptoProvider cryptoProvider = GetCryptoProvider(instance);
      return cryptoProvider.Encrypt(plaintext);
    }

    public byte[] Encrypt(string instance, byte[] plaintext)
    {
      ICryptoProvider cryptoProvider = GetCryptoProvider(instance);
      return cryptoProvider.Encrypt(plaintext);
    }

    public byte[] Decrypt(string instance, byte[] ciphertext)
    {
      ICryptoProvider cryptoProvider = GetCryptoProvider(instance);
      return cryptoProvider.Decrypt(ciphertext);
    }

    public string Decrypt(string instance, string ciphertextBase64)
    {
      ICryptoProvider cryptoProvider = GetCryptoProvider(instance);
      return cryptoProvider.Decrypt(ciphertextBase64);
    }

    private ICryptoProvider GetCryptoProvider(string instance)
    {
      return new NullCryptoProvider();
    }
  }
}
