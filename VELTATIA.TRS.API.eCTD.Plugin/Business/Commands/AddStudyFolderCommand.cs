/*
 * Supplies a fixed service name and a Run that does no work and always reports success; everything
 * else comes from BaseCommand.
 */
using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    public class AddStudyFolderCommand : BaseCommand
    {
        public override string Name
        {
            get
            {
                return ("AddStudyFolderCommandService");
            }
        }
        public override async Task<bool> Run()
        {
            return await Task.FromResult(true);
        }
    }
}
