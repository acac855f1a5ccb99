using System;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Authentication.Interface
{
    /// <summary>
    /// An authentication provider for one directory protocol: checks a user's credential against it.
    /// </summary>
    public interface IAuthentication : IDisposable
    {
        bool Authorize(ISecureCredential credential);
    }
}
