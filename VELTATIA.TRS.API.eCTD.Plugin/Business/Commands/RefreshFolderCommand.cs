using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    public class RefreshFolderCommand : BaseCommand
    {
        public override string Name
        {
            get
            {
                return "RefreshFolderCommandService";
            }
        }

        /// <summary>
        /// Run does no work and always reports success.
        /// </summary>
        public override async Task<bool> Run()
        {
            return await Task.FromResult(true);
        }
    }
}
