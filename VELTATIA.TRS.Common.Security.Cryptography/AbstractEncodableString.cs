/*
 * Keeps a value only in encrypted form and decrypts it on demand with the key captured at
 * construction, giving null when Decrypt throws. Subclasses supply Encrypt, Decrypt and Algorithm.
 * Plain input is encrypted once in the constructor, while already-encrypted input is stored as
 * given. PublicKey uses the configured key unless that setting is null or empty.
 */
using System;
using VELTATIA.TRS.Common.Configuration.AppSetting;
using VELTATIA.TRS.Common.Security.Interface;


namespace VELTATIA.TRS.Common.Security.Cryptography
{
  [Serializable]
  public abstract class AbstractEncodableString : IEncodeString
  {
    private const string DefaultPublickKey = "YOUR_DEFAULT_PUBLIC_KEY";

    protected string encryptedValue;
    protected string key;


    public abstract CryptographyAlgorithm Algorithm
    {
      get;
    }

    protected abstract string Decrypt(string src, string key);
    protected abstract string Encrypt(string src, string key);

    protected static string PublicKey
    {
      get
      {
        return string.IsNullOrEmpty(AppSetting.CryptographyPublicKey) ? DefaultPublickKey : AppSetting.CryptographyPublicKey;
      }
    }

    /// <summary>
    /// Encrypt is called here from the base constructor, so an override runs before the derived
    /// constructor body and must depend only on its arguments.
    /// </summary>
    public AbstractEncodableString(string value, bool isEncrypted, string key)
    {
      this.key = key;

      if (isEncrypted)
      {
        encryptedValue = value;
      }
      else
      {
        encryptedValue = Encrypt(value, key);
      }
    }

    public virtual bool CanDecode
    {
      get
      {
        return true;
      }
    }

    public virtual string MD5Value
    {
      get
      {
        return new Crypto().GetMD5(this.DecryptValue);
      }
    }

    public string DecryptValue
    {
      get
      {
        try
        {
          return Decrypt(encryptedValue, key);
        }
        catch
        {
          return null;
        }
      }
    }

    public string EncryptValue
    {
      get
      {
        return encryptedValue;
      }
    }
  }
}
