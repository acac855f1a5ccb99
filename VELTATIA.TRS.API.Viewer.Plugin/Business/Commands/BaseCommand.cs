/*
 * Abstract base for the privilege-gated commands: each subclass supplies a Name and overrides
 * HasPrivilege, using the injected login service to identify the current user.
 */
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using System;
using System.Threading.Tasks;
using Unity;

namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Commands
{
    public abstract class BaseCommand : ICommand
    {
        public abstract string Name { get; }

        /// <summary>
        /// Unity fills this by property injection, and Lazy defers creating the login service until
        /// Value is first read.
        /// </summary>
        [Dependency]
        public Lazy<ILoginService> LoginService { get; set; }

        /// <summary>
        /// Returns false for any subclass that does not override it.
        /// </summary>
        public virtual async Task<bool> HasPrivilege()
        {
            return await Task.FromResult(false);
        }
    }
}
