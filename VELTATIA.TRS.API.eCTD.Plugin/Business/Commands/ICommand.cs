/*
 * Defines a disposable, named command that is set up from string parameters. It is then asked
 * asynchronously whether the user may run it and whether the UI should show it, and finally run.
 */
using System;
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Because of IDisposable, whoever creates a command must dispose of it after use.
    /// </summary>
    public interface ICommand : IDisposable
    {
        /// <summary>
        /// The command name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Command initialization using parameters
        /// </summary>
        void Initialize(params string[] parameters);

        /// <summary>
        /// Determine if command can be executed based on user privileges
        /// </summary>
        /// <returns></returns>
        Task<bool> HasPrivilege();

        /// <summary>
        /// Determine if command can be visible based on user privileges and submission state
        ///  Note: This is determining only visibility from UI.  It should not determine the command execution privileges
        /// </summary>
        /// <returns></returns>
        Task<bool> IsVisible();

        /// <summary>
        /// Execute command logic
        /// </summary>
        /// <returns></returns>
        Task<bool> Run();
    }
}
