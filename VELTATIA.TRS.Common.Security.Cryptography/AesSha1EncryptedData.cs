/*
 * Holds the byte parts of an encrypted record (two salts, an IV, the data and an HMAC) and gives
 * each part a Base64 string view for storage or transport. Each string property reads and writes
 * the same byte array as its byte property, so setting either form replaces the other.
 */
using System;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  public class AesSha1EncryptedData
  {
    public byte[] KeySalt { get; set; }
    public byte[] HmacSalt { get; set; }
    public byte[] IV { get; set; }
    public byte[] Data { get; set; }
    public byte[] Hmac { get; set; }

    public string KeySaltString
    {
      // A null array reads as string.Empty rather than null; for example, KeySalt {1,2,3} reads as
      // "AQID".
      get { return KeySalt!= null? Convert.ToBase64String(KeySalt) :string.Empty; }
      // Text that IsBase64String rejects sets the array to null instead of throwing, so such a
      // value reads back as an empty string.
      set { KeySalt = value.IsBase64String() ? Convert.FromBase64String(value) : null; }
    }

    public string HmacSaltString
    {
      get { return HmacSalt!= null? Convert.ToBase64String(HmacSalt) :string.Empty; }
      set { HmacSalt = value.IsBase64String() ? Convert.FromBase64String(value) : null; }
    }

    public string IvString
    {
      get { return IV!= null? Convert.ToBase64String(IV) :string.Empty; }
      set { IV = value.IsBase64String() ? Convert.FromBase64String(value) : null; }
    }

    public string DataString
    {
      get { return Data!= null? Convert.ToBase64String(Data) :string.Empty; }
      set { Data = value.IsBase64String() ? Convert.FromBase64String(value) : null; }
    }

    public string HmacString
    {
      get { return Hmac != null? Convert.ToBase64String(Hmac): string.Empty; }
      set { Hmac = value.IsBase64String() ? Convert.FromBase64String(value) : null; }
    }
  }
}
