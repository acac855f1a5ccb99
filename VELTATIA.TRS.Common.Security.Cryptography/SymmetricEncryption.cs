/*
 * Encrypts UTF-8 text under a password with a block cipher supplied by the caller, and reverses
 * it. Encrypt and Decrypt share one byte layout and one DeriveKey call. The salt size, iteration
 * count, hash, key size and block size must therefore be the same on both sides, or stored values
 * no longer decrypt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  /// <summary>
  /// Password-based encryption with a block cipher: the key is derived from the password with a
  /// random salt (PBKDF2), a random IV is used, and the result is Base64 of salt, IV and cipher
  /// text in that order.
  /// </summary>
  internal static class SymmetricEncryption
  {
    private const int SaltSize = 16;
    private const int Iterations = 10_000;

    public static string Encrypt(Func<SymmetricAlgorithm> createAlgorithm, string plainText, string password)
    {
      // Null or empty input yields null, not an encrypted empty string.
      if (string.IsNullOrEmpty(plainText)) return null;

      byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
      using (var algorithm = createAlgorithm())
      {
        // KeySize / 8 turns bits into bytes: 32 for 256-bit AES, 24 for the default 192-bit
        // TripleDES key. A fresh random salt makes the output differ on every call.
        algorithm.Key = DeriveKey(password, salt, algorithm.KeySize / 8);
        algorithm.GenerateIV();
        using (var output = new MemoryStream())
        {
          output.Write(salt, 0, salt.Length);
          output.Write(algorithm.IV, 0, algorithm.IV.Length);
          using (var cryptoStream = new CryptoStream(output, algorithm.CreateEncryptor(), CryptoStreamMode.Write))
          {
            byte[] input = Encoding.UTF8.GetBytes(plainText);
            cryptoStream.Write(input, 0, input.Length);
          }
          // ToArray runs only after the CryptoStream is disposed, because disposal writes the
          // final padded block. For example, 3 bytes under AES give 16 salt + 16 IV + 16 cipher
          // bytes = 48 bytes, which is 64 Base64 characters.
          return Convert.ToBase64String(output.ToArray());
        }
      }
    }

    public static string Decrypt(Func<SymmetricAlgorithm> createAlgorithm, string cipherText, string password)
    {
      if (string.IsNullOrEmpty(cipherText)) return null;

      byte[] data = Convert.FromBase64String(cipherText);
      using (var algorithm = createAlgorithm())
      {
        int ivSize = algorithm.BlockSize / 8;
        // The IV length comes from BlockSize, matching what Encrypt wrote. Data no longer than
        // salt plus IV (32 bytes with AES) holds no cipher text.
        if (data.Length <= SaltSize + ivSize) throw new CryptographicException("The encrypted data is too short.");

        byte[] salt = new byte[SaltSize];
        byte[] iv = new byte[ivSize];
        Buffer.BlockCopy(data, 0, salt, 0, SaltSize);
        Buffer.BlockCopy(data, SaltSize, iv, 0, ivSize);
        // The salt at the front rebuilds the key Encrypt used. A different password gives a
        // different key, and the padding check in TransformFinalBlock then normally throws.
        algorithm.Key = DeriveKey(password, salt, algorithm.KeySize / 8);
        algorithm.IV = iv;
        using (var decryptor = algorithm.CreateDecryptor())
        {
          byte[] plain = decryptor.TransformFinalBlock(data, SaltSize + ivSize, data.Length - SaltSize - ivSize);
          return Encoding.UTF8.GetString(plain);
        }
      }
    }

    private static byte[] DeriveKey(string password, byte[] salt, int size)
    {
      return Rfc2898DeriveBytes.Pbkdf2(password ?? string.Empty, salt, Iterations, HashAlgorithmName.SHA256, size);
    }
  }
}
