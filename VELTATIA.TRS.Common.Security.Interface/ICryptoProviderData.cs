/*
 * Read-only description of a crypto provider: its name, type name and key bytes.
 */
namespace VELTATIA.TRS.Common.Security.Interface
{
    public interface ICryptoProviderData
    {
        string Name { get; }

        string TypeName { get; }

        byte[] Key { get; }
    }
}
