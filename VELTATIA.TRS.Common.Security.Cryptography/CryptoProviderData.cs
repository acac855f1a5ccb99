/*
 * Immutable record of a crypto provider's name, type name and key, with ToString returning the
 * name. The key array is stored and returned as the same reference, so any change a caller makes
 * to it shows in every later read.
 */
using System;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  [Serializable]
  public class CryptoProviderData : ICryptoProviderData
  {
    private readonly string _name = null;
    private readonly string _typeName = null;
    private readonly byte[] _key = null;

    public CryptoProviderData(string name, string typeName, byte[] key)
    {
      _name = name;
      _typeName = typeName;
      _key = key;
    }

    public virtual string Name
    {
      get { return _name; }
    }

    public virtual string TypeName
    {
      get { return _typeName; }
    }

    public virtual byte[] Key
    {
      get { return _key; }
    }

    public override string ToString()
    {
      return Name;
    }
  }
}
