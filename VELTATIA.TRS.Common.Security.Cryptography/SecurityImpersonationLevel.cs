/*
 * Lists four impersonation levels, from anonymous up to delegation.
 */
namespace VELTATIA.TRS.Common.Security.Cryptography
{
    public enum SecurityImpersonationLevel
    {
        SecurityAnonymous,
        SecurityIdentification,
        SecurityImpersonation,
        SecurityDelegation
    }
}
