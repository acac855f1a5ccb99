using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <inheritdoc />
    /// <summary>
    /// The history command.
    /// </summary>
    public class HistoryCommand : BaseCommand
    {

        /// <inheritdoc />
        public override string Name => "HistoryCommandService";

        /// <inheritdoc />
        /// <summary>
        /// Runs this instance.
        /// </summary>
        public override async Task<bool> Run()
        {
            // Run does no work and always reports success. Privilege follows BaseCommand.
            return await Task.FromResult(true);
        }
    }
}
