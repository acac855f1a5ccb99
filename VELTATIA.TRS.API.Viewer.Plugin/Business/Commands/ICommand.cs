/*
 * Contract for a command that has a name and an asynchronous privilege check.
 */
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Commands
{
    interface ICommand
    {
        string Name { get; }
        Task<bool> HasPrivilege();
    }
}
