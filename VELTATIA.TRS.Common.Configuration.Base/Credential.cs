/*
 * Holds a user name, domain and encrypted password. Null and empty names are stored alike as empty
 * strings and read back as null, and only the name and domain decide equality.
 */
using System;
using VELTATIA.TRS.Common.Configuration.Interface;

namespace VELTATIA.TRS.Common.Configuration.Base
{
  public class Credential : ICredential
  {
    private
      string _userName = string.Empty;
    private
      string _domain = string.Empty;

    public string UserName
    {
      get
      {
        return _userName == string.Empty ? null : _userName;
      }

      set
      {
        // Null is stored as empty, so the field is never null and IsValid, Equals and GetHashCode
        // can use it without a null check.
        _userName = value ?? string.Empty;
      }
    }

    public string EncryptedPassword
    {
      get;set;
    }

    public string Domain
    {
      get
      {
        return _domain == string.Empty ? null : _domain;
      }

      set
      {
        _domain = value ?? string.Empty;
      }
    }

    public bool IsValid
    {
      get => _userName.Length > 0;
    }

    public override bool Equals(object obj)
    {
      if (base.Equals(obj))
        return true;

      if (!(obj is Credential))
        return false;

      Credential credential = (Credential)obj;
      return _userName == credential._userName &&
        _domain == credential._domain;
    }

    public override int GetHashCode()
    {
      return _userName.GetHashCode() ^ _domain.GetHashCode();
    }
  }
}
