using System;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.Val.Plugin.Business.Commands
{
    public interface ICommand : IDisposable
    {
        /// <summary>
        /// The name of command.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Initialize command.
        /// </summary>
        /// <param name="parameters">The parameters of command.</param>
        void Initialize(params string[] parameters);

        /// <summary>
        /// Has privilege to run command.
        /// </summary>
        Task<bool> HasPrivilege();

        /// <summary>
        /// The command is visiable or not.
        /// </summary>
        Task<bool> IsVisible();

        /// <summary>
        /// Start to run command.
        /// </summary>
        Task<bool> Run();
    }
}
