/*
 * Maps every CryptographyAlgorithm member to a factory created by reflection, then passes values
 * to the matching factory's Create. The constructor builds each type name from this namespace, the
 * enum member's name and "CryptoFactory", so AES resolves to AESCryptoFactory. Each member needs a
 * class in this assembly with exactly that name and a public parameterless constructor; otherwise
 * construction throws.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  public class CryptographyProvider
  {
    private readonly Dictionary<CryptographyAlgorithm, CryptographyFactory> _cryptoFactories = null;

    public CryptographyProvider()
    {
      _cryptoFactories = new Dictionary<CryptographyAlgorithm, CryptographyFactory>();

      foreach (var value in Enum.GetValues(typeof(CryptographyAlgorithm)))
      {
        var factory = (CryptographyFactory)Activator.CreateInstance(Type.GetType(typeof(CryptographyProvider).Namespace + "." + Enum.GetName(typeof(CryptographyAlgorithm), value) + "CryptoFactory"));
        _cryptoFactories.Add((CryptographyAlgorithm)value, factory);
      }
    }

    public static CryptographyProvider InitializeFactories()
    {
      return new CryptographyProvider();
    }

    /// <summary>
    /// A stored (encrypted) value, read through DecryptValue.
    /// </summary>
    public IEncodeString ExecuteCreation(CryptographyAlgorithm algo, string value)
    {
      return ExecuteCreation(algo, value, true);
    }

    public IEncodeString ExecuteCreation(CryptographyAlgorithm algo, string value, bool isEncrypted)
    {
      // An algorithm value outside the enum's members throws KeyNotFoundException.
      var camParser = _cryptoFactories[algo];
      return camParser.Create(value, isEncrypted);
    }

    public IEncodeString ExecuteCreation(CryptographyAlgorithm algo, string value, bool isEncrypted, string key)
    {
      var camParser = _cryptoFactories[algo];
      return camParser.Create(value, isEncrypted, key);
    }
  }
}
