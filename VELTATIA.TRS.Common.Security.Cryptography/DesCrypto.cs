/*
 * Encrypts and decrypts bytes or streams with DES under a text key. EncryptKey turns the key into
 * 8 ASCII bytes and also DES-encrypts those bytes, using them as both key and IV. The ASCII bytes
 * then serve as the DES key and the encrypted result as the IV for the real operation. The stream
 * overloads read the remaining bytes and defer to the byte-array overloads.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace VELTATIA.TRS.Common.Security.Cryptography
{

  [Serializable]
  public sealed class DesCrypto
  {
    #region Other Encryption Decryption - Overloding

    public byte[] EncryptDes(byte[] input, string key)
    {
      byte[] ivarray;
      byte[] ivkey = EncryptKey(key, out ivarray);
      return EncryptDes(input, ivarray, ivkey);
    }

    public byte[] EncryptDes(Stream inputstream, string key)
    {
      // Reads from the current position to the end, so the stream must support Length and
      // Position.
      byte[] readbytes = new byte[inputstream.Length - inputstream.Position];
      int offset = 0;
      int count;
      while (offset < readbytes.Length && (count = inputstream.Read(readbytes, offset, readbytes.Length - offset)) > 0)
        offset += count;
      return EncryptDes(readbytes, key);
    }

    #endregion

    private byte[] encryptKey = Encoding.ASCII.GetBytes("YOUR_KEY");

    private byte[] EncryptKey(string key, out byte[] ivarray)
    {
      // Concatenation treats a null key as empty, so null gives "key-fill" and "ab" gives
      // "abkey-fi". Non-ASCII characters become '?' in the ASCII bytes.
      string strTempKey = key + "key-filler";
      strTempKey = strTempKey.Substring(0, 8);

      ivarray = Encoding.ASCII.GetBytes(strTempKey);
      // The same derivation runs for encryption and decryption, so both sides obtain an identical
      // key and IV from the same text key.
      return EncryptDes(ivarray, Encoding.ASCII.GetBytes(strTempKey), Encoding.ASCII.GetBytes(strTempKey));

    }

    private byte[] EncryptDes(byte[] input, byte[] key, byte[] iv)
    {
      DES desProvider = new DESCryptoServiceProvider();
      //Write the byte array into a memory stream and create a crypto stream on top of it.
      byte[] output;

      using (MemoryStream memoryStream = new MemoryStream())
      using (CryptoStream cryptoStream = new CryptoStream(memoryStream, desProvider.CreateEncryptor(key, iv), CryptoStreamMode.Write))
      {
        cryptoStream.Write(input, 0, input.Length);
        //Flush the crypto stream into the memory stream  
        cryptoStream.FlushFinalBlock();
        // ToArray comes after FlushFinalBlock so the padded last block is included.
        output = memoryStream.ToArray();

        //Close Streams 
        memoryStream.Close();
        cryptoStream.Close();
      }

      return output;
    }

    public byte[] DecryptDes(byte[] input, string key)
    {
      byte[] ivarray;
      byte[] ivkey = EncryptKey(key, out ivarray);
      return DecryptDes(input, ivarray, ivkey);

    }

    public byte[] DecryptDes(Stream inputstream, string key)
    {
      byte[] readbytes;

      // Seekable streams are read directly. Other streams are first copied byte by byte into a
      // MemoryStream, which is seekable, and this method then runs again on the copy from position
      // 0.
      if (inputstream.CanSeek)
      {
        readbytes = new byte[inputstream.Length - inputstream.Position];
        int offset = 0;
        int count;
        while (offset < readbytes.Length && (count = inputstream.Read(readbytes, offset, readbytes.Length - offset)) > 0)
          offset += count;
        return DecryptDes(readbytes, key);
      }
      else
      {
        #region "For cases where the stream cannot return the length eg the case of XmlInclude package content"
        //Storing the contents of the stream
        MemoryStream memoryStream = new MemoryStream();
        while (true)
        {
          int readByte = inputstream.ReadByte();
          if (readByte < 0) break;

          memoryStream.WriteByte(Convert.ToByte(readByte));
        }
        memoryStream.Position = 0;
        return DecryptDes(memoryStream, key);
        #endregion

      }
    }

    private byte[] DecryptDes(byte[] input, byte[] key, byte[] iv)
    {

      DES desProvider = new DESCryptoServiceProvider();
      byte[] output;

      using (CryptoStream cryptoStream = new CryptoStream(new MemoryStream(input), desProvider.CreateDecryptor(key, iv), CryptoStreamMode.Read))
      {
        // The decrypted bytes are read as text and re-encoded as UTF-8, which returns the original
        // bytes when the plaintext was UTF-8 text, as DesEncode supplies.
        output = Encoding.UTF8.GetBytes(new StreamReader(cryptoStream).ReadToEnd());
        cryptoStream.Close();
      }

      return output;
    }

  }
}
