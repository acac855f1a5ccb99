/*
 * Contract that adds and removes ICryptoProviderData entries.
 */
namespace VELTATIA.TRS.Common.Security.Interface
{
    public interface ICryptographySettings
    {
        void Add(ICryptoProviderData cryptoProviderData);

        void Remove(ICryptoProviderData cryptoProviderData);
    }
}
