using VELTATIA.DRALEVO.Common.Security.Interface;

namespace VELTATIA.DRALEVO.Common.Security.Cryptography
{
  public class NullCryptographySettings : ICryptographySettings
  {
    public virtual void Add(ICryptoProviderData cryptoProviderData) { }

    public virtual void Remove(ICryptoProviderData cryptoProviderData) { }
  }
}
