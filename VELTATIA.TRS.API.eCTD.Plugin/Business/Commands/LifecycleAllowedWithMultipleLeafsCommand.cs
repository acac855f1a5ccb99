/*
 * Exposes a configuration flag as a command: its privilege check is simply whether the framework
 * logic allows lifecycle operations on several leaves at once, and Run always reports true.
 */
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// Lifecycle allowed with multiple leafs command.
    /// </summary>
    public class LifecycleAllowedWithMultipleLeafsCommand : LifeCycleCommand
    {
        /// <inheritdoc />
        public override Task<bool> HasPrivilege()
        {
            return Task.FromResult(ICHFrameworkCommonLogic.IsLifecycleAllowedWithMultipleLeafs());
        }

        /// <inheritdoc />
        public override Task<bool> Run()
        {
            return Task.FromResult(true);
        }

        /// <inheritdoc />
        public override string Name { get;} = "LifecycleAllowedWithMultipleLeafsConfig";
    }
}
