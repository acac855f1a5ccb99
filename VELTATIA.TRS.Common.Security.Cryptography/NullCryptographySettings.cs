/*
 * Settings sink whose Add and Remove accept any provider data and do nothing with it.
 */
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Security.Cryptography
{
  public class NullCryptographySettings : ICryptographySettings
  {
    public virtual void Add(ICryptoProviderData cryptoProviderData) { }

    public virtual void Remove(ICryptoProviderData cryptoProviderData) { }
  }
}
