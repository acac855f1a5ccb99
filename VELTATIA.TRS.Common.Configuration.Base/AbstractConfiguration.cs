/*
 * Base for configuration objects: it holds a name, an enabled flag that starts true and a
 * credential that starts as an empty Credential. The description and ID members are fixed
 * placeholders that ignore writes. Dispose drops the credential, so Credential reads null
 * afterwards.
 */
using System;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Configuration.Base
{
  public abstract class AbstractConfiguration : IConfiguration, INamedObject, IIdObject, IDisposable
  {
    #region IConfiguration implementation

    private
      string _name = null;
    private
      bool _enabled = true;
    private
      ICredential _credential = new Credential ();
    public string Name
    {
      get
      {
        return _name;
      }

      set
      {
        _name = value;
      }
    }

    public bool Enabled
    {
      get
      {
        return _enabled;
      }

      set
      {
        _enabled = value;
      }
    }

    public ICredential Credential
    {
      get
      {
        return _credential;
      }

      set
      {
        _credential = value;
      }
    }


    #endregion //IConfiguration Members

    #region INamedObject implementation

    /// <summary>
    /// Always reads null, and the setter discards whatever it is given.
    /// </summary>
    public string Description
    {
      get
      {
        return null;
      }

      set
      {
      }
    }


    #endregion //INamedObject Members

    #region IIdObject implementation

    /// <summary>
    /// Every instance reports long.MaxValue and the setter discards writes, so the ID never tells
    /// two configurations apart.
    /// </summary>
    public long ID
    {
      get
      {
        return long.MaxValue;
      }

      set
      {
      }
    }


    #endregion //IIdObject Members

    #region IDisposable implementation

    public virtual void Dispose()
    {
      _credential = null;
    }


    #endregion //IDisposable Members
  }
}
