/*
 * Minimal contract that exposes an encrypted value as a read-only string.
 */
namespace VELTATIA.TRS.Common.Security.Interface
{
    public interface IEncryptedString
    {
        string Value { get; }
    }
}
