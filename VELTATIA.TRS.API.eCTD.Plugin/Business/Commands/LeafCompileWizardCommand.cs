/*
 * Same shape as the express variant: the wizard leaf-compile command only supplies its service
 * name, and Run reports true without doing work.
 */
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <inheritdoc />
    public class LeafCompileWizardCommand : BaseCommand
    {
        /// <inheritdoc />
        public override string Name => "LeafCompileWizardCommandService";

        /// <inheritdoc />
        /// <summary>
        /// The run.
        /// </summary>
        public override async Task<bool> Run()
        {
            return await Task.FromResult(true);
        }
    }
}
