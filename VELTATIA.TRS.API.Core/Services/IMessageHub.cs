using Microsoft.AspNetCore.SignalR;

namespace VELTATIA.TRS.API.Core.Services
{
    /// <summary>
    /// Returns the caller's hub connection id.
    /// </summary>
    public interface IMessageHub // do not change any method signature here by using the Rename refactoring feature of Visual Studio, because it affects a generated file for TypeScript clients
    {
        string GetConnectionId();
    }
}
