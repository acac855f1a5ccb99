/*
 * Gathers separate helpers: lowercase hex MD5 digests of strings, byte arrays and files; a
 * reversible character scrambler (Encode and Decode) built from DataEncryption, DataDecryption and
 * hex conversion; and DES encryption whose key is derived from a caller key through that same
 * scrambler. Encode reverses the text, bit-reverses the low byte of each character, XORs it with
 * the key and writes two hex digits per character. Decode runs these steps backwards in the
 * opposite order.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  /// <summary>
  /// class for Crypto purpose
  /// </summary>
  [Serializable]
  public class Crypto
  {
    public Crypto()
    {

    }

    /// <summary>
    /// To generae md5 hash value from given input
    /// </summary>
    /// <param name="input"></param>
    /// <returns>One way hashed md5 string</returns>
    public string GetMD5(string input)
    {
      // ASCII encoding turns every non-ASCII character into '?', so strings that differ only in
      // such characters get the same digest.
      byte[] hash = new MD5CryptoServiceProvider().ComputeHash(Encoding.ASCII.GetBytes(input));

      StringBuilder stringBuilder = new StringBuilder(hash.Length);

      for (int i = 0; i < hash.Length; i++)
      {
        // Each byte becomes two lowercase hex digits, giving 32 characters for the 16-byte digest.
        stringBuilder.Append(hash[i].ToString("x2", CultureInfo.InvariantCulture.NumberFormat));
      }
      return stringBuilder.ToString();
    }

    /// <summary>
    /// To generae md5 hash value from given input
    /// </summary>
    /// <param name="input"></param>
    /// <returns>One way hashed md5 string</returns>
    public string GetMD5(byte[] input)
    {
      byte[] hash = new MD5CryptoServiceProvider().ComputeHash(input);

      StringBuilder stringBuilder = new StringBuilder(hash.Length);

      for (int i = 0; i < hash.Length; i++)
      {
        stringBuilder.Append(hash[i].ToString("x2", CultureInfo.InvariantCulture.NumberFormat));
      }
      return stringBuilder.ToString();
    }

    /// <summary>
    /// To generae md5 file store hashing format
    /// </summary>
    /// <param name="file"></param>
    /// <returns></returns>
    public String GetMD5(FileInfo file)
    {
      if (!file.Exists)
        return null;

      // The stream opened here is closed by GetMD5(FileStream), which disposes whatever stream it
      // receives.
      return GetMD5(file.OpenRead());
    }

    /// <summary>
    /// To generae md5 file store hashing format
    /// </summary>
    /// <param name="stream"></param>
    /// <returns></returns>
    public String GetMD5(FileStream stream)
    {
      // Takes ownership of the stream: it is disposed when hashing ends, so callers must not reuse
      // it.
      using (stream)
      {

        byte[] hash = new MD5CryptoServiceProvider().ComputeHash(stream);

        StringBuilder stringBuilder = new StringBuilder(hash.Length);

        for (int i = 0; i < hash.Length; i++)
        {
          stringBuilder.Append(hash[i].ToString("x2", CultureInfo.InvariantCulture.NumberFormat));
        }

        return stringBuilder.ToString();

      }

    }

    /// <summary>
    /// Encody input with key
    /// </summary>
    /// <param name="input"></param>
    /// <param name="key"></param>
    /// <returns>Encrypted Text</returns>
    public String Encode(string input, string key)
    {
      // Example with key "k": "A" is 0x41, which bit-reverses to 0x82, XORs with 'k' (0x6B) to
      // 0xE9, and is written as "E9". Positions past the end of the key are XORed with a space.
      char[] szBin;
      szBin = DataEncryption(input, key);
      return BinaryToHex(szBin).ToString();
    }

    /// <summary>
    /// Decode the input in Hex Format
    /// </summary>
    /// <param name="input"></param>
    /// <param name="key"></param>
    /// <returns>Original String</returns>
    public String Decode(string input, string key)
    {
      // Expects the two-digit-per-character text that Encode produces; the key must match for the
      // XOR step to cancel.
      char[] convert;
      convert = HexToBinary(input);
      return DataDecryption(convert, key);
    }

    /// <summary>
    /// Convert the input string into Bytes
    /// </summary>
    /// <param name="lpszBin">converted string(binary)</param>
    /// <returns>Binary</returns>
    private string BinaryToHex(char[] lpszBin)
    {
      int lnLen;
      int lnI;
      int lnRestore;
      char lnByte;

      lnLen = lpszBin.Length;
      char[] szAscii = new char[lnLen * 2];

      for (lnI = 0; lnI < lnLen; ++lnI)
      {
        // Only the low byte of each character is written: the low nibble goes to the second digit
        // and bits 4 to 7 to the first. Values above 9 map to uppercase letters; for example, 10
        // becomes 10 - 9 + 0x40, which is 'A'.
        lnByte = (char)(lpszBin[lnI] & 0x0F);
        lnRestore = (char)(lpszBin[lnI] >> 4);
        lnRestore = (char)(lnRestore & 0x0F);

        if (lnByte > 9)
          szAscii[lnI * 2 + 1] = (char)(lnByte - 9 + 0x40);
        else
          szAscii[lnI * 2 + 1] = (char)(lnByte + 0x30);

        if (lnRestore > 9)
          szAscii[lnI * 2] = (char)(lnRestore - 9 + 0x40);
        else
          szAscii[lnI * 2] = (char)(lnRestore + 0x30);
      }
      return new string(szAscii);
    }

    /// <summary>
    /// Convert the Hexadecimal format into Binary format
    /// </summary>
    /// <param name="sHex">Converted Hex string</param>
    /// <returns>Binary Value</returns>
    private char[] HexToBinary(string sHex)
    {

      int nLen;
      // An odd trailing character is ignored, both cases of hex letters are accepted, and any
      // non-hex character counts as 0, so "G1" decodes to 0x01.
      nLen = sHex.Length / 2;
      char[] temp = sHex.ToCharArray();
      char[] out_val = new char[nLen];

      char digit;
      for (int nI = 0; nI < nLen; ++nI)
      {
        digit = temp[nI * 2];
        if (digit >= 'A' && digit <= 'F') digit = (char)(digit - 'A' + 10);
        else if (digit >= 'a' && digit <= 'f') digit = (char)(digit - 'a' + 10);
        else if (digit >= '0' && digit <= '9') digit = (char)(digit - '0');
        else digit = (char)0; ;
        char num = (char)(digit << 4);
        digit = temp[nI * 2 + 1];
        if (digit >= 'A' && digit <= 'F') digit = (char)(digit - 'A' + 10);
        else if (digit >= 'a' && digit <= 'f') digit = (char)(digit - 'a' + 10);
        else if (digit >= '0' && digit <= '9') digit = (char)(digit - '0');
        else digit = (char)0;
        num = (char)((int)num | (int)digit);
        out_val[nI] = num;
      }
      return out_val;
    }

    /// <summary>
    /// Encrypt the input with key
    /// </summary>
    /// <param name="data"></param>
    /// <param name="encryptionKey"></param>
    /// <returns>char string</returns>
    private char[] DataEncryption(string data, string encryptionKey)
    {
      if (data == null)
        throw new ArgumentNullException("data");

      if (encryptionKey == null)
        throw new ArgumentNullException("encryptionKey");

      char[] value = data.ToCharArray();

      // The reversal happens first here and last in DataDecryption, which keeps the two methods
      // exact inverses.
      Array.Reverse(value);

      for (int i = 0; i < value.Length; i++)
      {
        int outvalue = 0;
        char z = value[i];

        // Reverses the order of the low 8 bits. Bit 7 is tested each round and then shifted down
        // by the remaining right shifts, so 0x41 (01000001) becomes 0x82 (10000010). Bits above
        // the low byte are dropped.
        for (int j = 0; j < 8; j++)
        {
          if ((z & 0x80) > 0)
            outvalue += 0x80;
          else
            outvalue &= 0x7f;
          if (j < 7)
            outvalue = outvalue >> 1;
          z = (char)(z << 1);
        }
        value[i] = (char)outvalue;
      }

      char[] eOut = new char[value.Length];

      for (int i = 0; i < value.Length; i++)
      {
        char k;

        // Positions past the end of the key are XORed with a space character.
        if (i < encryptionKey.Length)
          k = encryptionKey[i];
        else
          k = ' ';

        eOut[i] = (char)(value[i] ^ k);
      }
      return eOut;

    }

    /// <summary>
    /// To decrypt the encrypted input with Key
    /// </summary>
    /// <param name="data"></param>
    /// <param name="encryptionKey"></param>
    /// <returns></returns>
    private string DataDecryption(char[] data, string encryptionKey)
    {

      if (data == null)
        throw new ArgumentNullException("data");

      if (encryptionKey == null)
        throw new ArgumentNullException("encryptionKey");

      char[] key = encryptionKey.ToCharArray();
      int dataSize = data.Length;
      int keySize = key.Length;
      char[] result = new Char[dataSize];

      for (int i = 0; i < dataSize; i++)
      {
        char k;

        if (i < keySize)
          k = key[i];
        else
          k = ' ';

        // Undoes the XOR first, because DataEncryption applied it last.
        result[i] = (char)(data[i] ^ k);
      }

      for (int i = 0; i < dataSize; i++)
      {
        char z;
        int out_val = 0;

        z = result[i];

        // Bit reversal is its own inverse, so the same loop as in DataEncryption restores each low
        // byte.
        for (int j = 0; j < 8; j++)
        {
          if ((z & 0x80) > 0)
            out_val += 0x80;
          else
            out_val &= 0x7f;
          if (j < 7)
            out_val = out_val >> 1;
          z = (char)(z << 1);
        }
        result[i] = (char)out_val;
      }

      Array.Reverse(result);

      return string.Concat(result);


    }

    /// <summary>
    /// To encrypt stream data with symmetric algorithm des
    /// </summary>
    /// <param name="input"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public byte[] EncryptDes(string input, string key)
    {
      var encryptionAlgorithm = new ASCIIEncoding();
      // The DES key material is the caller's key, lowercased, padded with filler and cut to 8
      // characters: "ab" becomes "abkey-fi", and longer keys keep only their first 8 characters. A
      // null key throws at ToLower.
      string strKey = key.ToLower() + "key-filler";
      strKey = strKey.Substring(0, 8);
      char[] ivArray = DataEncryption(strKey, "YOUR_KEY");

      byte[] ivKey = new byte[8];
      for (int i = 0; i < 8; i++)
      {
        char a = ivArray[i];
        // Convert.ToByte throws OverflowException for any scrambled character above 255.
        ivKey[i] = Convert.ToByte(a);
      }

      DES desProvider = new DESCryptoServiceProvider();
      byte[] inputByteArray = encryptionAlgorithm.GetBytes(input);

      //Write the byte array into a memory stream and create a crypto stream on top of it.
      MemoryStream memoryStream = new MemoryStream();
      // ivKey is passed as the DES key and the 8 ASCII bytes of strKey as the IV, so DecryptDes
      // must derive both values the same way.
      CryptoStream encryptStream = new CryptoStream(memoryStream
                                    , desProvider.CreateEncryptor(ivKey
                                    , encryptionAlgorithm.GetBytes(strKey)), CryptoStreamMode.Write);

      encryptStream.Write(inputByteArray, 0, inputByteArray.Length);
      //Flush the crypto stream into the memory stream  
      encryptStream.FlushFinalBlock();
      byte[] output = memoryStream.ToArray();

      //Close Streams 
      memoryStream.Close();
      encryptStream.Close();

      return output;
    }

    /// <summary>
    /// To decrypt stream data in symmetric algo des
    /// </summary>
    /// <param name="input"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public String DecryptDes(byte[] input, string key)
    {
      var encryptionAlgorithm = new ASCIIEncoding();
      // Uses the same derivation as EncryptDes; the two methods must stay in step or decryption
      // fails.
      string strKey = key.ToLower() + "key-filler";
      strKey = strKey.Substring(0, 8);
      char[] ivArray = DataEncryption(strKey, "YOUR_KEY");

      byte[] ivKey = new byte[8];

      for (int i = 0; i < 8; i++)
      {
        char a = ivArray[i];
        ivKey[i] = Convert.ToByte(a);
      }

      DES desProvider = new DESCryptoServiceProvider();
      MemoryStream memoryStream = new MemoryStream(input);
      byte[] inputByteArray = new byte[memoryStream.Length];
      //Read encrypted value into the stream.
      CryptoStream cryptoStream = new CryptoStream(memoryStream
                                    , desProvider.CreateDecryptor(ivKey
                                    , encryptionAlgorithm.GetBytes(strKey)), CryptoStreamMode.Read);

      int totalRead = 0;
      int bytesRead;
      // Read may return fewer bytes than requested, so the loop continues until the buffer is full
      // or the stream ends.
      while (totalRead < inputByteArray.Length
             && (bytesRead = cryptoStream.Read(inputByteArray, totalRead, inputByteArray.Length - totalRead)) > 0)
      {
        totalRead += bytesRead;
      }

      string output = encryptionAlgorithm.GetString(inputByteArray);

      memoryStream.Close();
      cryptoStream.Close();

      return output;

    }
  }
}
