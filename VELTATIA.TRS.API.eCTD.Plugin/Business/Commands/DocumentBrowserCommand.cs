/*
 * A command with no checks of its own: Run does nothing and reports true, and every other
 * behaviour comes from BaseCommand.
 */
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    // Note: CommandService
    public class DocumentBrowserCommand : BaseCommand
    {
        public override string Name { get { return "DocumentBrowserCommandService"; } }

        public override Task<bool> Run()
        {
            return Task.FromResult(true);
        }
    }
}
