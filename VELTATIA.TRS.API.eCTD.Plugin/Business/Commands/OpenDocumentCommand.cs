using System.Threading.Tasks;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business.Commands
{
    /// <summary>
    /// This command will be served from Ext pluigin which would eventually call into 
    /// VELTATIA.TRS.API.eCTD.Integration.AppExplorer
    /// VELTATIA.TRS.API.eCTD.Plugin.Business.Commands.OpenDocumentCommand.
    /// 
    /// However, we need this here to hook this so that the command show up in UI.
    /// </summary>
    public class OpenDocumentCommand : BaseCommand
    {

        public override string Name => "OpenDocumentCommandService";

        /// <summary>
        /// Always succeeds without work. Privilege and visibility are left to the base class.
        /// </summary>
        public override async Task<bool> Run()
        {
            return await Task.FromResult(true);
        }
    }

}
