/*
 * Contract for a named, disposable command that can be initialized, checked for privilege and
 * visibility, and run.
 */
using System;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Admin.Plugin.Business.Commands
{
    public interface ICommand : IDisposable
    {
        string Name { get; }
        Task<bool> HasPrivilege();
        void Initialize(params string[] parameters);
        Task<bool> IsVisible();
        Task<bool> Run();
    }
}
