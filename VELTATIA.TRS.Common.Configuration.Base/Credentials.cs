/*
 * Wraps a Credential and converts passwords to and from their stored encrypted form with
 * DesEncode. The key is the explicit one given at construction or, failing that, the current user
 * name.
 */
using VELTATIA.TRS.Common.Security.Cryptography;

namespace VELTATIA.TRS.Common.Configuration.Base
{
  public class Credentials
  {
    public Credentials() : this((string)null) { }
    public Credentials(string key) : this(key, new Credential()) { }
    /// <summary>
    /// The given credential is stored by reference and shared with the caller. A null one makes
    /// every property throw.
    /// </summary>
    public Credentials(Credential credential) : this(null, credential) { }

    readonly string _key = null;
    readonly Credential _credential = null;
    Credentials(string key, Credential credential)
    {
      _key = key;
      _credential = credential;
    }

    internal Credential Handle
    {
      get
      {
        return _credential;
      }
    }

    public string Domain
    {
      get
      {
        return Handle.Domain;
      }
      set
      {
        Handle.Domain = value;
      }
    }

    public string UserName
    {
      get
      {
        return Handle.UserName;
      }
      set
      {
        Handle.UserName = value;
      }
    }

    public DesEncode Password
    {
      get
      {
        return new DesEncode(Handle.EncryptedPassword, true, this.Key);
      }
    }

    public string Key
    {
      get
      {
        if (_key != null) return _key;
        // With no explicit key the user name is the key. UserName must therefore be set before
        // DecryptedPassword, and changing it afterwards changes the key that Password decodes
        // with.
        return UserName;
      }
    }

    public string EncryptedPassword
    {
      set
      {
        Handle.EncryptedPassword = value;
      }
    }

    public string DecryptedPassword
    {
      set
      {
        Handle.EncryptedPassword = new DesEncode(value, false, this.Key).EncryptValue;
      }
    }
  }
}
